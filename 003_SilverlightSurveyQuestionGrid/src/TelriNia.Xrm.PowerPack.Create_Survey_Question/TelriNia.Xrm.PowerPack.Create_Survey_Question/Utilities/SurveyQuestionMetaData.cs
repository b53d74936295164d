/*
 * Pairs an integer type code with a type name.
 */
using System;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public class SurveyQuestionMetaData
    {
        public int TypeCode { get; set; }
        public string TypeName { get; set; }
    }
}
