/*
 * Holds eight settable strings, grouped by name into configuration-lookup and logging settings,
 * with no logic, validation or defaults of its own.
 */
namespace TelriNia.Xrm.Common
{
    public class PluginLoggerConfig
    {

        /// <summary>
        /// Each property stays null until a caller assigns it.
        /// </summary>
        public string ConfigEntityName { get; set; }
        public string ConfigPrimaryAttributeName { get; set; }
        public string ConfigValueAttributeName { get; set; }

        public string LogPluginName { get; set; }
        public string LogEntityName { get; set; }
        public string LogPrimaryAttributeName { get; set; }
        public string LogLevelAttributeName { get; set; }
        public string LogMessageAttributeName { get; set; }
    }
}
