using System.IO;
using System.Threading;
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
        /// <summary>
        /// Defaults to a post-operation Update. Tests change MessageName and Stage for the other
        /// steps.
        /// </summary>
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
            // The null trace discards every line, so a plain run never pauses.
            plugin.Execute(new ServiceProvider(Context, Service, TextWriter.Null));
        }

        /// <summary>
        /// Runs the plug-in on another thread, held at its first trace line while the other run takes
        /// place on the same plug-in instance: two updates at once on a CRM server.
        /// </summary>
        public void ExecuteAround(IPlugin plugin, CrmRun other)
        {
            PausingWriter trace = new PausingWriter();
            Thread thread = new Thread(() => plugin.Execute(new ServiceProvider(Context, Service, trace)));

            thread.Start();
            // Blocks until this run writes its first trace line, so a plug-in that never traces
            // hangs here.
            trace.Reached.WaitOne();
            // Runs synchronously while this run is held, so both use the plug-in instance at once.
            other.Execute(plugin);
            trace.Release.Set();
            thread.Join();
        }

        public DataCollection<Entity> Records(string entityName)
        {
            return Service.RetrieveMultiple(new QueryExpression(entityName) { ColumnSet = new ColumnSet(true) }).Entities;
        }
    }
}
