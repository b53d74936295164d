// Stand-in for the Dynamics CRM 2011 server: the service provider it hands a plug-in,
// with the organization service factory and a tracing service that writes to the console.
using System;
using System.IO;
using Microsoft.Xrm.Sdk;

namespace CrmHost
{
    public class ServiceProvider : IServiceProvider, IOrganizationServiceFactory, ITracingService
    {
        private readonly IPluginExecutionContext _context;
        private readonly IOrganizationService _service;
        private readonly TextWriter _log;

        public ServiceProvider(IPluginExecutionContext context, IOrganizationService service, TextWriter log)
        {
            _context = context;
            _service = service;
            _log = log;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPluginExecutionContext))
                return _context;
            if (serviceType == typeof(IOrganizationServiceFactory))
                return this;
            if (serviceType == typeof(ITracingService))
                return this;
            return null;
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return _service;
        }

        public void Trace(string format, params object[] args)
        {
            _log.WriteLine("Trace: " + string.Format(format, args));
        }
    }
}
