using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.Common
{
    /// <summary>
    /// Logs the messages of a plug-in into a CRM log entity and the tracing service,
    /// at the level read from a CRM config entity.
    /// </summary>
    public class PluginLogger
    {
        private const string InfoLevel = "Info";
        private const int NameLength = 100;

        private PluginLoggerConfig _config;
        private IOrganizationService _service;
        private ITracingService _tracer;
        private string _level;

        private PluginLogger(PluginLoggerConfig config, IOrganizationService service, ITracingService tracer, string level)
        {
            _config = config;
            _service = service;
            _tracer = tracer;
            _level = level;
        }

        /// <summary>
        /// Creates a logger whose level is the config value of the record named by LogPluginName,
        /// or of the first config record when no plug-in name is set. No record: logging is off.
        /// </summary>
        public static PluginLogger CreateInstance(PluginLoggerConfig config, IOrganizationService service, ITracingService tracer)
        {
            QueryExpression query = new QueryExpression(config.ConfigEntityName);
            query.ColumnSet = new ColumnSet(config.ConfigValueAttributeName);
            if (!string.IsNullOrEmpty(config.LogPluginName))
                query.Criteria.AddCondition(config.ConfigPrimaryAttributeName, ConditionOperator.Equal, config.LogPluginName);

            EntityCollection configs = service.RetrieveMultiple(query);
            string level = configs.Entities.Count > 0 ? configs.Entities[0].GetAttributeValue<string>(config.ConfigValueAttributeName) : null;

            return new PluginLogger(config, service, tracer, level);
        }

        public bool IsInfoEnabled
        {
            get { return string.Equals(_level, InfoLevel, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Traces the message and writes it into the log entity when Info is enabled.
        /// </summary>
        public void Info(string message)
        {
            if (!IsInfoEnabled)
                return;

            _tracer.Trace("{0}", message);

            Entity logEntry = new Entity(_config.LogEntityName);
            logEntry[_config.LogPrimaryAttributeName] = message.Length > NameLength ? message.Substring(0, NameLength) : message;
            logEntry[_config.LogLevelAttributeName] = InfoLevel;
            logEntry[_config.LogMessageAttributeName] = message;
            _service.Create(logEntry);
        }
    }
}
