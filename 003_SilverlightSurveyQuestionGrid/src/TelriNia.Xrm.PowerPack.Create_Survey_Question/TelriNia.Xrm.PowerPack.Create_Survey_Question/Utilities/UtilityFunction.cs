/*
 * Static helpers that turn a CRM attribute value into a display string or an EntityReference.
 * GetAttributeValue prefers the server-formatted value and otherwise converts by type.
 */
using System.Collections.Generic;
using System.Linq;
using TelriNia.Xrm.OrganizationService;
using TelriNia.Xrm.PowerPack.Create_Survey_Question.UserControls;
using System;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public class UtilityFunction
    {
        #region "Methods"

        /// <summary>
        /// Returns null for a null value. Otherwise it first looks for a formatted value under the
        /// same attribute name, since that text already matches what CRM displays.
        /// </summary>
        public static string GetAttributeValue(object pobjAttributeValue, string pstrAttributeName, Entity pobjEntity)
        {
            string strAttributeValue = null;

            if (pobjAttributeValue != null)
            {
                FormattedValueCollection fvcAttributeCollection = pobjEntity.FormattedValues;
                OrganizationService.KeyValuePair<string, string> kvpAttributeValue = fvcAttributeCollection.Where(t => t.Key == pstrAttributeName).FirstOrDefault();

                if (kvpAttributeValue != null)
                {
                    strAttributeValue = kvpAttributeValue.Value;
                }
                if (strAttributeValue == null)
                {
                    // Primitive values such as numbers, strings and dates have a type code other
                    // than Object, so Convert.ToString covers them.
                    if (Convert.GetTypeCode(pobjAttributeValue) != TypeCode.Object)
                    {
                        strAttributeValue = Convert.ToString(pobjAttributeValue);
                    }
                    else
                    {
                        Type type = pobjAttributeValue.GetType();

                        // Exact type matches only, so a subclass falls through to ToString. For
                        // example, an OptionSetValue of 3 with no formatted value gives "3", and
                        // an EntityReference gives its Name.
                        if (type == typeof(EntityReference))
                            strAttributeValue = ((EntityReference)pobjAttributeValue).Name;
                        else if (type == typeof(Money))
                            strAttributeValue = Convert.ToString(((Money)pobjAttributeValue).Value);
                        else if (type == typeof(OptionSetValue))
                            strAttributeValue = Convert.ToString(((OptionSetValue)pobjAttributeValue).Value);
                        else if (type == typeof(AliasedValue))
                            strAttributeValue = ((AliasedValue)pobjAttributeValue).Value.ToString();
                        else
                            strAttributeValue = pobjAttributeValue.ToString();
                    }
                }
            }
            return strAttributeValue;
        }

        /// <summary>
        /// Returns the value itself only when it is exactly an EntityReference, and null for any
        /// other type. The name and entity arguments are not read. A null value throws on GetType.
        /// </summary>
        public static EntityReference GetEntityReferenceValue(object pobjAttributeValue, string pstrAttributeName, Entity pobjEntity)
        {
            Type type = pobjAttributeValue.GetType();
            if (type == typeof(EntityReference))
                return (EntityReference)pobjAttributeValue;
            else
                return null;
        }

        #endregion
    }
}
