using System;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// A configuration record shown for editing: Value as edited, OValue as last saved.
    /// </summary>
    public class PropertyItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string OValue { get; set; }
    }
}
