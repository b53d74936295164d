/*
 * A selectable list entry that pairs a primary id and a related id with a display name and an
 * optional index. Every assignment to IsChecked raises CheckChanged with null arguments, even when
 * the value does not change.
 */
using System;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public class OptionSetPair
    {
        private bool isChecked;

        public Guid PrimaryId { get; set; }

        public Guid Related_Entity_Id { get; set; }

        public string DisplayName { get; set; }

        public int? ItemIndex { get; set; }

        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                if (CheckChanged != null) CheckChanged(this, null);
            }
        }

        public event EventHandler<EventArgs> CheckChanged;
    }
}
