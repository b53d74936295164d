/*
 * This is the view model for the PowerSurvey configuration screen. The constructor wires up a
 * PowerPackRegistration with this object as its IRegistration host, checks for the default
 * configuration record, and then starts an asynchronous OData query for the "setup_" rows, with
 * OnRetrieveSetup as the callback. The rows are held as PropertyItem entries in SetupProperties.
 * SaveSetup writes back only the entries whose Value differs from OValue, using synchronous
 * updates. Service failures go through MessageResult or OnCrmServiceResponseFailed to
 * DisplayError, which clears IsBusy and shows a message box on the UI dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Json;
using System.Text;

using TelriNia.Xrm.PowerPack;
using TelriNia.Xrm.PowerPack.Service;

namespace TelriNia.Xrm.PowerPack.PowerSurveyConfiguration
{
    public partial class PowerSurveyConfigurationViewModel : INotifyPropertyChanged, IRegistration
    {
        /// <summary>
        /// Each created configuration row's name starts with this prefix, and RetrieveSetup also
        /// uses it as the lower bound of its filter.
        /// </summary>
        private const string CONFIGURATION_NAME_PREFIX = "setup_";
        private PowerPackRegistration _registration;

        private string _organizationGuid = string.Empty;
        private string _organizationName = string.Empty;
        private string _organizationServerUrl = string.Empty;

        public PowerSurveyConfigurationViewModel(string OrganizationGuid, string OrganizationName, string OrganizationServerURL)
        {


            // The registration is given this instance, so it can reach PowerPackCode, ConfigKey
            // and the registration callbacks that this class implements.
            _registration = new PowerPackRegistration(this);
            _registration.CrmLoginRequired = true;

            // Forwards registration changes to the view as a RegistrationStatus notification.
            _registration.PropertyChanged += OnRegistrationPropertyChanged;

            _organizationGuid = OrganizationGuid;
            _organizationName = OrganizationName;
            _organizationServerUrl = OrganizationServerURL;

            InsertDefaultConfigValues insert = new InsertDefaultConfigValues();
            insert.CheckForExistingRecord();

            // RetrieveSetup sets IsBusy to true and only starts the query. Within the code here,
            // only SaveSetup and DisplayError set IsBusy back to false.
            RetrieveSetup();
        }

        #region UI Properties

        private string _progress = "";
        public string Progress
        {
            get { return _progress; }
            set { _progress = value; RaisePropertyChanged("Progress"); }
        }

       
        public PowerPackRegistration Registration
        {
            get { return _registration; }
        }

        public bool ShowPaymentSection
        {
            get
            {
        
                // Registered or trial users see the payment section only when ActionIsBuy is true.
                // Everyone else always sees it, for example an unregistered non-trial user.
                return (_registration.Status == RegistrationStatus.Registered || _registration.Trial) ? _registration.ActionIsBuy : true;
            }
        }

        /// <summary>
        /// This is computed on every read. It refreshes when RegistrationResponse raises a change
        /// with an empty name.
        /// </summary>
        public string Status
        { get { return "Status: " + _registration.Status; } }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("IsBusy"); }
        }


        private ObservableCollection<PropertyItem> _setupProperties = new ObservableCollection<PropertyItem>();
        public ObservableCollection<PropertyItem> SetupProperties
        {
            get { return _setupProperties; }
            // Replacing the collection raises a notification here. Adding items relies on
            // ObservableCollection's own change events.
            set { _setupProperties = value; RaisePropertyChanged("SetupProperties"); }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // The check avoids invoking the event when the view has not subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string PowerPackCode
        {
            get
            {
                return "powersurvey";
            }
        }

        /// <summary>
        /// A new instance is built on every get. It maps the poa_config entity and its name and
        /// value columns for the registration.
        /// </summary>
        public ConfigurationEntity ConfigKey
        {
            get
            {
                return new ConfigurationEntity
                {
                    EntityName = "poa_config",
                    PrimaryKey = "poa_configid",
                    POName = "poa_name",
                    PONameValue = "poa_namevalue",
                    POValue = "poa_value",
                    POValueValue = ""
                };
            }
        }

        public void RegistrationMessage(string message)
        {
            Progress = message;
        }

        public void RegistrationResponse(bool success, string message)
        {
            // An empty property name tells bindings that every property may have changed, so
            // Status and ShowPaymentSection are re-read.
            RaisePropertyChanged("");
            if (!success) { MessageBox.Show(message); }
            else { }
        }

        public void RetrieveRegistration()
        {
            _registration.Retrieve();
        }

        public void Submit()
        {
            _registration.Submit();
        }

        public void Unsubscribe()
        {
            _registration.Unsubscribe();
        }

        public void RetrieveSetup()
        {
            try
            {
                IsBusy = true;

                // The ge filter is a lexical comparison. It selects every name that sorts at or
                // after "setup_", for example "setup_userId".
                var query = String.Format(
@"$filter=poa_name/Value ge '{0}'", CONFIGURATION_NAME_PREFIX);

                CrmODataService.RestQueryCallback callback = new CrmODataService.RestQueryCallback(OnRetrieveSetup);
                CrmODataService.RetrieveMultiple(query, callback);       

            }
            catch (Exception ex)
            {
                OnCrmServiceResponseFailed(ex);
            }
        }

        public void SaveSetup()
        {
            try
            {
                IsBusy = true;

                foreach (var item in _setupProperties)
                {
                    // Only entries whose current Value differs from the OValue baseline are sent.
                    // A null Value would throw here, and the exception is handled by the catch
                    // below.
                    if (!item.Value.Equals(item.OValue))
                    {
                        var value = new JsonObject();

                        value["poa_value"] = item.Value;

                        string updateJson = value.ToString();

                        // The call blocks until the service returns a script object that exposes
                        // Result, Message and Success.
                        ScriptObject sc = CrmODataService.UpdateSync(item.Id.ToString(), "poa_config", updateJson);

                        string result = (string)sc.GetProperty("Result");
                        string errorMsg = (string)sc.GetProperty("Message");
                        bool success = (bool)sc.GetProperty("Success");

                        if (!success)
                        {
                            // A failed update does not stop the loop. The entry keeps its old
                            // OValue, so it is sent again on the next save.
                            MessageResult(result, errorMsg);
                        }
                        else
                        {
                            // The saved value becomes the new baseline, so an unchanged entry is
                            // skipped next time.
                            item.OValue = item.Value;
                        }
                      
                    }
                }
                // This is reached only when no exception occurs. On the exception path,
                // DisplayError clears IsBusy instead.
                IsBusy = false;
                
            }
            catch (Exception ex)
            {
                OnCrmServiceResponseFailed(ex);
            }
        }

        private void OnRegistrationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text" || e.PropertyName == "") { RaisePropertyChanged("RegistrationStatus"); }


        }

        #region Create Configuration Request

        /// <summary>
        /// This creates seven prefixed rows. Only organizationServerUrl gets a non-empty value,
        /// taken from the constructor argument.
        /// </summary>
        private void CreateSetupRequests()
        {
            CreateSetupRequest("organizationId", "");
            CreateSetupRequest("organizationName", "");
            CreateSetupRequest("organizationVersion", "");
            CreateSetupRequest("userId", "");
            CreateSetupRequest("userName", "");
            CreateSetupRequest("userAccessLevel", "");
            CreateSetupRequest("organizationServerUrl", _organizationServerUrl);
        }

        private void CreateSetupRequest(string Name, string Value)
        {
            var value = new JsonObject();

            // For example, the Name "userName" is stored as "setup_userName".
            value["poa_name"] = CONFIGURATION_NAME_PREFIX + Name;
            value["poa_value"] = Value;

            string updateJson = value.ToString();

            ScriptObject sc = CrmODataService.CreateSync("poa_config", updateJson);

            string result = (string)sc.GetProperty("Result");
            string errorMsg = (string)sc.GetProperty("Message");
            bool success = (bool)sc.GetProperty("Success");

            if (!success)
            {
                MessageResult(result, errorMsg);
            }
            else
            {
                // The created record comes back in OData form, with its new id under
                // d.poa_configid.
                var json = JsonValue.Parse(result);

                // The userAccessLevel row is created but not added to SetupProperties, so
                // SaveSetup never updates it.
                if (Name != "userAccessLevel")
                {
                    var id = new Guid((string)json["d"]["poa_configid"]);

                    SetupProperties.Add(new PropertyItem
                    {
                        Id = id,
                        Name = Name,
                        Value = Value
                    });
                }
              
            }

        }

        #endregion

        /// <summary>
        /// Converts a JSON value to display text. Arrays become the literal "Array" and numbers use
        /// their JSON text. For objects, two specific ErrorCode values recurse into EntityKeyValue
        /// or UpdatedFields, and any other code yields an empty string, as does null.
        /// </summary>
        private string ReadResult(JsonValue result)
        {
            string value = "";

            if (result != null)
            {
                switch (result.JsonType)
                {
                    case JsonType.Array:
                        value = "Array";
                        break;
                    case JsonType.Number:
                        value = result.ToString();
                        break;
                    case JsonType.String:
                    case JsonType.Boolean:
                        value = (string)result;
                        break;
                    case JsonType.Object:
                        if ((string)result["Result"]["ErrorCode"] == "-2147220970")
                        {
                            value = ReadResult(result["EntityKeyValue"]);
                        }
                        else if ((string)result["Result"]["ErrorCode"] == "-2147186967")
                        {
                            value = ReadResult(result["UpdatedFields"]);
                        }
                        break;
                }

            }

            return value;
        }

        /// <summary>
        /// Adds Result.Message.EntityKeyValue to the error text when it is present. For example, a
        /// message "Failed" becomes "Failed; EntityKeyValue : X".
        /// </summary>
        private void MessageResult(string result, string errorMsg)
        {
            try
            {
                JsonObject items = (JsonObject)JsonValue.Parse(result);
                items = (JsonObject)items["Result"];
                if (items != null)
                {
                    items = (JsonObject)items["Message"];
                    if (items != null)
                    {
                        JsonValue fieldText = items["EntityKeyValue"];
                        if (fieldText != null)
                        {
                            errorMsg += "; EntityKeyValue : " + (string)fieldText;
                        }
                    }
                }

            }
            catch
            {
                // This is reached when result is not parseable JSON or a nested value is not an
                // object. The raw result text is appended instead.
                errorMsg += "; Result : " + result;
            }
            DisplayError(errorMsg);
        }

        void OnCrmServiceResponseFailed(Exception ex)
        {
            string errorMsg = "";

            StringBuilder sb = new StringBuilder();

            // Walks the InnerException chain. The first exception has no prefix and each inner one
            // is prefixed with "Inner Exception: ", so an exception with one inner exception
            // produces two message-and-stack blocks.
            while (null != ex)
            {
                sb.Append(errorMsg);
                sb.AppendLine(ex.Message);
                sb.AppendLine(ex.StackTrace);
                errorMsg = "Inner Exception: ";
                ex = ex.InnerException;
            }
            DisplayError(sb.ToString());
        }

        void DisplayError(string errorMsg)
        {
            // The work is queued on the UI dispatcher, so this can be called from a service
            // callback and still update IsBusy and show the box on the UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                IsBusy = false;
                MessageBox.Show(errorMsg, "PowerSurvey", MessageBoxButton.OK);
            });
        }
    }
}
