// Stand-in for the Dynamics CRM 2011 server: an in-memory organization service holding
// the records the plug-ins read and write. Only the calls the plug-ins make are served;
// every other member throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmHost
{
    public class OrganizationService : IOrganizationService
    {
        private readonly Dictionary<string, Dictionary<Guid, Entity>> _records = new Dictionary<string, Dictionary<Guid, Entity>>();

        public OrganizationService()
        {
            Log = TextWriter.Null;
        }

        /// <summary>
        /// Where each call the service takes is printed.
        /// </summary>
        public TextWriter Log { get; set; }

        #region IOrganizationService Members

        public Guid Create(Entity entity)
        {
            Entity record = Copy(entity, new ColumnSet(true));
            if (record.Id == Guid.Empty)
                record.Id = record.Contains(PrimaryKey(record.LogicalName)) ? (Guid)record[PrimaryKey(record.LogicalName)] : Guid.NewGuid();
            record[PrimaryKey(record.LogicalName)] = record.Id;
            Table(record.LogicalName).Add(record.Id, record);
            Print("Create", record);
            return record.Id;
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            return Copy(Find(entityName, id), columnSet);
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            QueryExpression expression = query as QueryExpression;
            if (expression == null)
                throw new NotSupportedException("Only a QueryExpression is served.");

            // Only the criteria pick rows here: link entities on the query are ignored, and
            // conditions take only NotNull, Equal and In, while CRM joins linked entities and
            // serves many more operators.
            IEnumerable<Entity> found = Table(expression.EntityName).Values.Where(e => Matches(e, expression.Criteria));
            IOrderedEnumerable<Entity> ordered = null;
            foreach (OrderExpression order in expression.Orders)
            {
                string name = order.AttributeName;
                if (order.OrderType == OrderType.Ascending)
                    ordered = ordered == null ? found.OrderBy(e => SortKey(e, name)) : ordered.ThenBy(e => SortKey(e, name));
                else
                    ordered = ordered == null ? found.OrderByDescending(e => SortKey(e, name)) : ordered.ThenByDescending(e => SortKey(e, name));
            }

            EntityCollection result = new EntityCollection();
            result.EntityName = expression.EntityName;
            // Every match is returned at once, while CRM pages the results and by default caps a
            // page at 5000 records.
            result.Entities.AddRange((ordered ?? found).Select(e => Copy(e, expression.ColumnSet)));
            return result;
        }

        public void Update(Entity entity)
        {
            Entity record = Find(entity.LogicalName, entity.Id);
            foreach (KeyValuePair<string, object> attribute in entity.Attributes)
                record[attribute.Key] = attribute.Value;
            Print("Update", entity);
        }

        public void Delete(string entityName, Guid id)
        {
            Find(entityName, id);
            Table(entityName).Remove(id);
            Log.WriteLine("Delete {0} {1}", entityName, id);
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            SendEmailRequest sendEmail = request as SendEmailRequest;
            if (sendEmail == null)
                throw new NotSupportedException("Only SendEmail is served.");

            // SendEmail here delivers nothing and only sets the stored email's statecode to 1,
            // while CRM also sends or queues the mail and sets its status reason.
            Entity email = Find("email", sendEmail.EmailId);
            email["statecode"] = new OptionSetValue(1);
            Log.WriteLine("Execute SendEmail {0}: sent", sendEmail.EmailId);

            SendEmailResponse response = new SendEmailResponse();
            response.Results["Subject"] = email.GetAttributeValue<string>("subject");
            return response;
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            // Relationships are not kept in this stub, so Associate and Disassociate always throw,
            // where CRM links or unlinks the records.
            throw new NotSupportedException();
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Store

        private static string PrimaryKey(string entityName)
        {
            // Here the key attribute is always the logical name plus id, while CRM reads it from
            // metadata; activities such as email use activityid, so here their key is stored under
            // another name.
            return entityName + "id";
        }

        private Dictionary<Guid, Entity> Table(string entityName)
        {
            Dictionary<Guid, Entity> table;
            if (!_records.TryGetValue(entityName, out table))
            {
                table = new Dictionary<Guid, Entity>();
                _records.Add(entityName, table);
            }
            return table;
        }

        private Entity Find(string entityName, Guid id)
        {
            Entity record;
            if (!Table(entityName).TryGetValue(id, out record))
            {
                string message = string.Format("{0} With Id = {1} Does Not Exist", entityName, id);
                throw new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = message }, new FaultReason(message));
            }
            return record;
        }

        private static Entity Copy(Entity entity, ColumnSet columnSet)
        {
            Entity copy = new Entity(entity.LogicalName, entity.Id);
            foreach (KeyValuePair<string, object> attribute in entity.Attributes)
            {
                if (columnSet.AllColumns || columnSet.Columns.Contains(attribute.Key))
                    copy[attribute.Key] = attribute.Value;
            }
            return copy;
        }

        #endregion

        #region Query

        private static bool Matches(Entity record, FilterExpression filter)
        {
            IEnumerable<bool> results = filter.Conditions.Select(c => Matches(record, c))
                .Concat(filter.Filters.Select(f => Matches(record, f)));
            return filter.FilterOperator == LogicalOperator.Or ? results.Any(r => r) : results.All(r => r);
        }

        private static bool Matches(Entity record, ConditionExpression condition)
        {
            object value = record.Contains(condition.AttributeName) ? record[condition.AttributeName] : null;
            switch (condition.Operator)
            {
                case ConditionOperator.NotNull:
                    return value != null;
                case ConditionOperator.Equal:
                case ConditionOperator.In:
                    return value != null && condition.Values.Any(v => string.Equals(AsText(value), AsText(v), StringComparison.OrdinalIgnoreCase));
                default:
                    throw new NotSupportedException("Condition operator " + condition.Operator + " is not served.");
            }
        }

        /// <summary>
        /// A value as CRM compares it with a condition: a reference by its id, an option by its value.
        /// </summary>
        private static string AsText(object value)
        {
            if (value is EntityReference)
                return ((EntityReference)value).Id.ToString();
            if (value is OptionSetValue)
                return ((OptionSetValue)value).Value.ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object SortKey(Entity record, string attributeName)
        {
            object value = record.Contains(attributeName) ? record[attributeName] : null;
            if (value is EntityReference)
                return ((EntityReference)value).Name;
            if (value is OptionSetValue)
                return ((OptionSetValue)value).Value;
            return value;
        }

        #endregion

        /// <summary>
        /// Prints a call the service took: operation, entity and attributes.
        /// </summary>
        private void Print(string operation, Entity entity)
        {
            Log.WriteLine("{0} {1} {2}", operation, entity.LogicalName, entity.Id);
            foreach (KeyValuePair<string, object> attribute in entity.Attributes)
                Log.WriteLine("    {0} = {1}", attribute.Key, Format(attribute.Value));
        }

        public static string Format(object value)
        {
            if (value is EntityReference)
            {
                EntityReference reference = (EntityReference)value;
                return string.Format("{0}({1}) {2}", reference.LogicalName, reference.Id, reference.Name);
            }
            if (value is OptionSetValue)
                return ((OptionSetValue)value).Value.ToString(CultureInfo.InvariantCulture);
            if (value is EntityCollection)
            {
                return "[" + string.Join("; ", ((EntityCollection)value).Entities.Select(e =>
                    e.LogicalName + " {" + string.Join(", ", e.Attributes.Select(a => a.Key + " = " + Format(a.Value))) + "}")) + "]";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
