/*
 * Hand-written data contracts that let DataContractSerializer read and write the CRM 2011 SOAP
 * messages. Entities, requests and responses keep their values in key/value lists, and string
 * indexers find entries by linear search. Entity and OrganizationRequest create their collections
 * in their constructors. The serializer does not run constructors, so OrganizationResponse.Results
 * and EntityCollection.Entities hold only what the incoming message fills. QueryBase declares
 * FetchExpression as a known type, so a fetch query can be sent where a QueryBase is expected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace TelriNia.Xrm.OrganizationService
{
    /// <summary>
    /// The XML namespaces of the CRM 2011 SDK contracts.
    /// </summary>
    public static class XrmNamespaces
    {
        /// <summary>
        /// The serializer matches elements by name and namespace, so these strings must equal the
        /// service's own namespaces exactly.
        /// </summary>
        public const string Contracts = "http://schemas.microsoft.com/xrm/2011/Contracts";
        public const string Services = "http://schemas.microsoft.com/xrm/2011/Contracts/Services";
        public const string Metadata = "http://schemas.microsoft.com/xrm/2011/Metadata";
        public const string Generic = "http://schemas.datacontract.org/2004/07/System.Collections.Generic";
    }

    /// <summary>
    /// The serializer replaces {0}{1} with the contract names of the type arguments, so
    /// KeyValuePair&lt;string, object&gt; serializes as KeyValuePairOfstringanyType, the ItemName
    /// used by the collections below.
    /// </summary>
    [DataContract(Name = "KeyValuePairOf{0}{1}", Namespace = XrmNamespaces.Generic)]
    public class KeyValuePair<TKey, TValue>
    {
        [DataMember(Name = "key")]
        public TKey Key { get; set; }

        [DataMember(Name = "value")]
        public TValue Value { get; set; }
    }

    /// <summary>
    /// A list rather than a dictionary keeps the wire shape of repeated key/value elements; the
    /// price is that every lookup scans the list.
    /// </summary>
    [CollectionDataContract(Name = "AttributeCollection", Namespace = XrmNamespaces.Contracts, ItemName = "KeyValuePairOfstringanyType")]
    public class AttributeCollection : List<KeyValuePair<string, object>>
    {
        public object this[string key]
        {
            get
            {
                // String == is ordinal and case-sensitive, and FirstOrDefault stops at the first
                // match, so with duplicate keys only the first entry is read.
                KeyValuePair<string, object> item = this.FirstOrDefault(k => k.Key == key);
                // A missing key and a key stored with a null value both give null.
                return item != null ? item.Value : null;
            }
            set
            {
                KeyValuePair<string, object> item = this.FirstOrDefault(k => k.Key == key);
                // A missing key is appended, even when the value is null; an existing entry has
                // its value replaced in place, so the order of entries is kept.
                if (item == null)
                    this.Add(new KeyValuePair<string, object> { Key = key, Value = value });
                else
                    item.Value = value;
            }
        }
    }

    /// <summary>
    /// Inherits the string indexer; only the contract name differs from AttributeCollection.
    /// </summary>
    [CollectionDataContract(Name = "ParameterCollection", Namespace = XrmNamespaces.Contracts, ItemName = "KeyValuePairOfstringanyType")]
    public class ParameterCollection : AttributeCollection
    {
    }

    /// <summary>
    /// Holds the display strings of attributes; it has no indexer, so reading one means searching
    /// the list.
    /// </summary>
    [CollectionDataContract(Name = "FormattedValueCollection", Namespace = XrmNamespaces.Contracts, ItemName = "KeyValuePairOfstringstring")]
    public class FormattedValueCollection : List<KeyValuePair<string, string>>
    {
    }

    [DataContract(Name = "Entity", Namespace = XrmNamespaces.Contracts)]
    public class Entity
    {
        /// <summary>
        /// Runs only when code builds an Entity; a deserialized entity gets whatever collections
        /// the message carries.
        /// </summary>
        public Entity()
        {
            Attributes = new AttributeCollection();
            FormattedValues = new FormattedValueCollection();
        }

        [DataMember]
        public AttributeCollection Attributes { get; set; }

        [DataMember]
        public FormattedValueCollection FormattedValues { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string LogicalName { get; set; }

        public object this[string attributeName]
        {
            get { return Attributes[attributeName]; }
            set { Attributes[attributeName] = value; }
        }

        /// <summary>
        /// The attribute's value, or the type's default when the entity does not hold it.
        /// </summary>
        public T GetAttributeValue<T>(string attributeName)
        {
            // The cast unboxes or casts directly without converting, so a stored value of another
            // type throws InvalidCastException; for example, an OptionSetValue read with T = int
            // throws, while a missing attribute read as int gives 0.
            object value = Attributes[attributeName];
            return value == null ? default(T) : (T)value;
        }
    }

    /// <summary>
    /// Entities is not initialized, so it stays null unless a message fills it.
    /// </summary>
    [DataContract(Name = "EntityCollection", Namespace = XrmNamespaces.Contracts)]
    public class EntityCollection
    {
        [DataMember]
        public ObservableCollection<Entity> Entities { get; set; }
    }

    [DataContract(Name = "EntityReference", Namespace = XrmNamespaces.Contracts)]
    public class EntityReference
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string LogicalName { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// Option set values travel as this wrapper, not as a bare int; read .Value for the number.
    /// </summary>
    [DataContract(Name = "OptionSetValue", Namespace = XrmNamespaces.Contracts)]
    public class OptionSetValue
    {
        [DataMember]
        public int Value { get; set; }
    }

    [DataContract(Name = "Money", Namespace = XrmNamespaces.Contracts)]
    public class Money
    {
        [DataMember]
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Value is typed object; its runtime type depends on what the server sent.
    /// </summary>
    [DataContract(Name = "AliasedValue", Namespace = XrmNamespaces.Contracts)]
    public class AliasedValue
    {
        [DataMember]
        public object Value { get; set; }
    }

    /// <summary>
    /// Without KnownType, sending a FetchExpression in a QueryBase slot fails to serialize.
    /// </summary>
    [DataContract(Name = "QueryBase", Namespace = XrmNamespaces.Contracts)]
    [KnownType(typeof(FetchExpression))]
    public class QueryBase
    {
    }

    [DataContract(Name = "FetchExpression", Namespace = XrmNamespaces.Contracts)]
    public class FetchExpression : QueryBase
    {
        [DataMember]
        public string Query { get; set; }
    }

    [DataContract(Name = "OrganizationRequest", Namespace = XrmNamespaces.Contracts)]
    public class OrganizationRequest
    {
        /// <summary>
        /// Parameters is created here so that callers can fill request values through the indexer
        /// straight away.
        /// </summary>
        public OrganizationRequest()
        {
            Parameters = new ParameterCollection();
        }

        [DataMember]
        public ParameterCollection Parameters { get; set; }

        [DataMember]
        public Guid? RequestId { get; set; }

        [DataMember]
        public string RequestName { get; set; }

        public object this[string parameterName]
        {
            get { return Parameters[parameterName]; }
            set { Parameters[parameterName] = value; }
        }
    }

    [DataContract(Name = "OrganizationResponse", Namespace = XrmNamespaces.Contracts)]
    public class OrganizationResponse
    {
        [DataMember]
        public string ResponseName { get; set; }

        [DataMember]
        public ParameterCollection Results { get; set; }

        /// <summary>
        /// Read-only, and it needs Results: when a response carries no Results element, the
        /// property stays null and this indexer throws NullReferenceException.
        /// </summary>
        public object this[string resultName]
        {
            get { return Results[resultName]; }
        }
    }

    [DataContract(Name = "RetrieveEntityResponse", Namespace = XrmNamespaces.Contracts)]
    public class RetrieveEntityResponse : OrganizationResponse
    {
    }

    /// <summary>
    /// EntityMetadata uses the Metadata namespace, while its Label uses Contracts; the serializer
    /// needs each type's own namespace.
    /// </summary>
    [DataContract(Name = "EntityMetadata", Namespace = XrmNamespaces.Metadata)]
    public class EntityMetadata
    {
        [DataMember]
        public Label DisplayName { get; set; }

        [DataMember]
        public string IconSmallName { get; set; }

        [DataMember]
        public bool? IsCustomEntity { get; set; }

        [DataMember]
        public int? ObjectTypeCode { get; set; }
    }

    [DataContract(Name = "Label", Namespace = XrmNamespaces.Contracts)]
    public class Label
    {
        [DataMember]
        public LocalizedLabel UserLocalizedLabel { get; set; }
    }

    [DataContract(Name = "LocalizedLabel", Namespace = XrmNamespaces.Contracts)]
    public class LocalizedLabel
    {
        [DataMember]
        public string Label { get; set; }
    }

    /// <summary>
    /// EnumMember makes Entity serialize by its name; Flags allows combining values, although only
    /// Entity = 1 is defined here.
    /// </summary>
    [Flags]
    [DataContract(Name = "EntityFilters", Namespace = XrmNamespaces.Metadata)]
    public enum EntityFilters
    {
        [EnumMember]
        Entity = 1
    }
}
