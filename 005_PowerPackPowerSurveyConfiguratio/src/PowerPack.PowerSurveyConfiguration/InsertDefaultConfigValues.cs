/*
 * Ensures that a configuration record named "powersurvey" exists. It queries the configuration set
 * by name; when the query succeeds with no results, it creates the record with an empty value. The
 * query callback arrives through the dispatcher, and the create runs synchronously inside that
 * callback.
 */
using System;
using System.Json;
using System.Windows.Browser;

using TelriNia.Xrm.PowerPack;

namespace TelriNia.Xrm.PowerPack.PowerSurveyConfiguration
{
    /// <summary>
    /// Creates the poa_config record named by the PowerPack code, in which the registration keeps its key,
    /// when there is none.
    /// </summary>
    public class InsertDefaultConfigValues
    {
        private const string POWERPACK_CODE = "powersurvey";

        public void CheckForExistingRecord()
        {
            var query = String.Format("$filter=poa_name eq '{0}'", POWERPACK_CODE);
            CrmODataService.RetrieveMultiple(query, new CrmODataService.RestQueryCallback(OnCheckForExistingRecord));
        }

        private void OnCheckForExistingRecord(ScriptObject result)
        {
            // A failed query returns without creating anything, and no message is shown.
            if (!(bool)result.GetProperty("Success"))
                return;

            // The OData endpoint wraps the matching records as {"d": {"results": [...]}}.
            JsonArray records = (JsonArray)JsonValue.Parse((string)result.GetProperty("Result"))["d"]["results"];
            if (records.Count == 0)
            {
                var value = new JsonObject();

                value["poa_name"] = POWERPACK_CODE;
                value["poa_value"] = "";

                CrmODataService.CreateSync("poa_config", value.ToString());
            }
        }
    }
}
