/*
 * A plain data holder for one listed record, with its id, type, status, name, audit fields and
 * URL. ModifiedOn and CreatedOn sit on public fields that start as empty strings, so they read as
 * "" rather than null until they are set.
 */
using System;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question
{
    public class ResultItem
    {
        public string _modifiedOn = String.Empty;
        public string _createdOn = String.Empty;

        public Guid ID { get; set; }

        public String Type { get; set; }

        public String Extension { get; set; }

        public int TypeCode { get; set; }

        public int StatusCode { get; set; }

        public string DocumentName { get; set; }

        public string ModifiedOn
        {
            get { return _modifiedOn; }
            set { _modifiedOn = value; }
        }

        public string ModifiedBy { get; set; }

        public string CreatedOn
        {
            get { return _createdOn; }
            set { _createdOn = value; }
        }

        public string CreatedBy { get; set; }

        public string DocumentURL { get; set; }
    }
}
