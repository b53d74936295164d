namespace TelriNia.Xrm.PowerPack.Service
{
    /// <summary>
    /// The CRM entity and attributes of a PowerPack's configuration records.
    /// </summary>
    public class ConfigurationEntity
    {
        public string EntityName { get; set; }
        public string PrimaryKey { get; set; }
        public string POName { get; set; }
        public string PONameValue { get; set; }
        public string POValue { get; set; }
        public string POValueValue { get; set; }
    }
}
