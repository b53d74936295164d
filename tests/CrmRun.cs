using System.IO;
using CrmHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.PowerPack.Tests
{
    /// <summary>
    /// Calls a plug-in as the CRM server does, on the in-memory organization of the CRM host stand-in.
    /// </summary>
    public class CrmRun
    {
        public OrganizationService Service = new OrganizationService();
        public PluginExecutionContext Context = new PluginExecutionContext { MessageName = "Update", Stage = 40 };

        public CrmRun(Entity target)
        {
            Context.InputParameters["Target"] = target;
        }

        public Entity Target
        {
            get { return (Entity)Context.InputParameters["Target"]; }
        }

        public void Execute(IPlugin plugin)
        {
            plugin.Execute(new ServiceProvider(Context, Service, TextWriter.Null));
        }

        public DataCollection<Entity> Records(string entityName)
        {
            return Service.RetrieveMultiple(new QueryExpression(entityName) { ColumnSet = new ColumnSet(true) }).Entities;
        }
    }
}
