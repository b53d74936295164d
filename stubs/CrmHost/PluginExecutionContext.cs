// Stand-in for the Dynamics CRM 2011 server: the execution context it hands a plug-in.
// It carries what the plug-ins read; every other member throws NotSupportedException.
using System;
using Microsoft.Xrm.Sdk;

namespace CrmHost
{
    public class PluginExecutionContext : IPluginExecutionContext
    {
        private readonly ParameterCollection _inputParameters = new ParameterCollection();
        private readonly EntityImageCollection _preEntityImages = new EntityImageCollection();
        private readonly EntityImageCollection _postEntityImages = new EntityImageCollection();

        public string MessageName { get; set; }
        public int Stage { get; set; }
        public Guid UserId { get; set; }

        public ParameterCollection InputParameters
        {
            get { return _inputParameters; }
        }

        public EntityImageCollection PreEntityImages
        {
            get { return _preEntityImages; }
        }

        public EntityImageCollection PostEntityImages
        {
            get { return _postEntityImages; }
        }

        #region Not served

        /// <summary>
        /// Each member below throws in this stub, while CRM fills them all, so a plug-in that reads
        /// Depth, PrimaryEntityId or SharedVariables fails here.
        /// </summary>
        public IPluginExecutionContext ParentContext { get { throw new NotSupportedException(); } }
        public int Mode { get { throw new NotSupportedException(); } }
        public int IsolationMode { get { throw new NotSupportedException(); } }
        public int Depth { get { throw new NotSupportedException(); } }
        public string PrimaryEntityName { get { throw new NotSupportedException(); } }
        public Guid? RequestId { get { throw new NotSupportedException(); } }
        public string SecondaryEntityName { get { throw new NotSupportedException(); } }
        public ParameterCollection OutputParameters { get { throw new NotSupportedException(); } }
        public ParameterCollection SharedVariables { get { throw new NotSupportedException(); } }
        public Guid InitiatingUserId { get { throw new NotSupportedException(); } }
        public Guid BusinessUnitId { get { throw new NotSupportedException(); } }
        public Guid OrganizationId { get { throw new NotSupportedException(); } }
        public string OrganizationName { get { throw new NotSupportedException(); } }
        public Guid PrimaryEntityId { get { throw new NotSupportedException(); } }
        public EntityReference OwningExtension { get { throw new NotSupportedException(); } }
        public Guid CorrelationId { get { throw new NotSupportedException(); } }
        public bool IsExecutingOffline { get { throw new NotSupportedException(); } }
        public bool IsOfflinePlayback { get { throw new NotSupportedException(); } }
        public bool IsInTransaction { get { throw new NotSupportedException(); } }
        public Guid OperationId { get { throw new NotSupportedException(); } }
        public DateTime OperationCreatedOn { get { throw new NotSupportedException(); } }

        #endregion
    }
}
