/*
 * Callback that turns the configuration query result into SetupProperties. Failures go to
 * MessageResult or OnCrmServiceResponseFailed, and an empty result calls CreateSetupRequests.
 */
using System;
using System.Json;
using System.Windows.Browser;

using TelriNia.Xrm.PowerPack;

namespace TelriNia.Xrm.PowerPack.PowerSurveyConfiguration
{
    public partial class PowerSurveyConfigurationViewModel
    {
        /// <summary>
        /// Callback of RetrieveSetup: one PropertyItem per setup_ record, or the setup records created when there are none.
        /// </summary>
        private void OnRetrieveSetup(ScriptObject result)
        {
            // Any parse or cast error below, such as a missing "d" or a malformed id, is passed to
            // OnCrmServiceResponseFailed.
            try
            {
                string response = (string)result.GetProperty("Result");
                // On failure this returns before the clear, so the previously loaded properties
                // stay in place, and IsBusy is not reset here.
                if (!(bool)result.GetProperty("Success"))
                {
                    MessageResult(response, (string)result.GetProperty("Message"));
                    return;
                }

                // The list is cleared first, so a repeated retrieve replaces the items instead of
                // adding duplicates.
                SetupProperties.Clear();
                foreach (JsonValue record in (JsonArray)JsonValue.Parse(response)["d"]["results"])
                {
                    JsonValue name = record["poa_name"];
                    // The prefix is cut from the shown name, so a record named with the prefix
                    // plus "Colour" appears as "Colour"; records without a name or without the
                    // prefix are skipped.
                    if (name == null || !((string)name).StartsWith(CONFIGURATION_NAME_PREFIX))
                        continue;

                    // Value and OValue start equal, so a freshly loaded item counts as unedited.
                    string value = ReadResult(record["poa_value"]);
                    SetupProperties.Add(new PropertyItem
                    {
                        Id = new Guid((string)record["poa_configid"]),
                        Name = ((string)name).Substring(CONFIGURATION_NAME_PREFIX.Length),
                        Value = value,
                        OValue = value
                    });
                }

                // Runs only when no prefixed records were found; other configuration records do
                // not count.
                if (SetupProperties.Count == 0)
                {
                    CreateSetupRequests();
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                OnCrmServiceResponseFailed(ex);
            }
        }
    }
}
