/*
 * Asynchronous WCF client contract for the Organization service. Each operation is a Begin/End
 * pair: OperationContract with AsyncPattern = true sits on the Begin method, and WCF pairs it with
 * the End method of the same name. A caller invokes Begin with a callback and then calls End with
 * the IAsyncResult to get the result or the fault. The ServiceKnownType list names the concrete
 * types that may appear in object-typed slots, such as attribute values and request parameters.
 */
using System;
using System.ServiceModel;

namespace TelriNia.Xrm.OrganizationService
{
    /// <summary>
    /// The asynchronous client contract of the CRM 2011 Organization service (Organization.svc/web),
    /// with the operations this web resource calls.
    /// </summary>
    [ServiceContract(Name = "IOrganizationService", Namespace = XrmNamespaces.Services)]
    [ServiceKnownType(typeof(AliasedValue))]
    [ServiceKnownType(typeof(Entity))]
    [ServiceKnownType(typeof(EntityCollection))]
    [ServiceKnownType(typeof(EntityFilters))]
    [ServiceKnownType(typeof(EntityMetadata))]
    [ServiceKnownType(typeof(EntityReference))]
    [ServiceKnownType(typeof(FetchExpression))]
    [ServiceKnownType(typeof(Money))]
    [ServiceKnownType(typeof(OptionSetValue))]
    [ServiceKnownType(typeof(RetrieveEntityResponse))]
    public interface IOrganizationService
    {
        /// <summary>
        /// EndCreate returns the id the server gave the new record.
        /// </summary>
        [OperationContract(AsyncPattern = true, Action = XrmNamespaces.Services + "/IOrganizationService/Create", ReplyAction = XrmNamespaces.Services + "/IOrganizationService/CreateResponse")]
        IAsyncResult BeginCreate(Entity entity, AsyncCallback callback, object asyncState);

        Guid EndCreate(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = XrmNamespaces.Services + "/IOrganizationService/Update", ReplyAction = XrmNamespaces.Services + "/IOrganizationService/UpdateResponse")]
        IAsyncResult BeginUpdate(Entity entity, AsyncCallback callback, object asyncState);

        void EndUpdate(IAsyncResult result);

        /// <summary>
        /// Delete identifies the record by its logical name and id, not by an Entity.
        /// </summary>
        [OperationContract(AsyncPattern = true, Action = XrmNamespaces.Services + "/IOrganizationService/Delete", ReplyAction = XrmNamespaces.Services + "/IOrganizationService/DeleteResponse")]
        IAsyncResult BeginDelete(string entityName, Guid id, AsyncCallback callback, object asyncState);

        void EndDelete(IAsyncResult result);

        /// <summary>
        /// The request's name and Parameters select the message. RetrieveEntityResponse is a known
        /// type so that this specific response can be deserialized where an OrganizationResponse is
        /// declared.
        /// </summary>
        [OperationContract(AsyncPattern = true, Action = XrmNamespaces.Services + "/IOrganizationService/Execute", ReplyAction = XrmNamespaces.Services + "/IOrganizationService/ExecuteResponse")]
        IAsyncResult BeginExecute(OrganizationRequest request, AsyncCallback callback, object asyncState);

        OrganizationResponse EndExecute(IAsyncResult result);

        /// <summary>
        /// Takes any QueryBase; FetchExpression is the only subtype shown.
        /// </summary>
        [OperationContract(AsyncPattern = true, Action = XrmNamespaces.Services + "/IOrganizationService/RetrieveMultiple", ReplyAction = XrmNamespaces.Services + "/IOrganizationService/RetrieveMultipleResponse")]
        IAsyncResult BeginRetrieveMultiple(QueryBase query, AsyncCallback callback, object asyncState);

        EntityCollection EndRetrieveMultiple(IAsyncResult result);
    }
}
