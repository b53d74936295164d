using System;
using System.ComponentModel;
using System.Json;
using System.Net;
using System.Windows;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack.Service
{
    /// <summary>
    /// The PowerPack licence check. The registration key is kept in the configuration record named by the
    /// PowerPack code; the licence server, whose address is the LicenceServerUrl init parameter, validates,
    /// registers or unsubscribes it. Only the licence server's answer makes a PowerPack registered or a trial.
    /// </summary>
    public class PowerPackRegistration : INotifyPropertyChanged
    {
        private const string LicenceServerSetting = "LicenceServerUrl";

        private IRegistration _registration;
        private string _text = string.Empty;
        private string _keyRecordId;
        private string _key = string.Empty;

        public PowerPackRegistration(IRegistration registration)
        {
            _registration = registration;
            Status = RegistrationStatus.Unregistered;
        }

        #region Properties

        /// <summary>
        /// When true, requests to the licence server carry the CRM user id.
        /// </summary>
        public bool CrmLoginRequired { get; set; }

        public RegistrationStatus Status { get; private set; }

        public bool Trial { get; private set; }

        public bool ActionIsBuy { get; private set; }

        /// <summary>
        /// The last message of the registration.
        /// </summary>
        public string Text
        {
            get { return _text; }
            private set
            {
                _text = value;
                _registration.RegistrationMessage(value);
                RaisePropertyChanged("Text");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asks the licence server to validate the stored key.
        /// </summary>
        public void Retrieve()
        {
            ReadKey("validate");
        }

        /// <summary>
        /// Asks the licence server to register this organisation and keeps the key it gives.
        /// </summary>
        public void Submit()
        {
            ReadKey("register");
        }

        /// <summary>
        /// Asks the licence server to unsubscribe the stored key and clears it.
        /// </summary>
        public void Unsubscribe()
        {
            ReadKey("unsubscribe");
        }

        #endregion

        #region Key

        /// <summary>
        /// Reads the key from its configuration record, then sends the action to the licence server.
        /// </summary>
        private void ReadKey(string action)
        {
            Text = "Reading the registration...";
            ConfigurationEntity config = _registration.ConfigKey;
            string query = String.Format("$filter={0} eq '{1}'", config.POName, _registration.PowerPackCode);

            CrmODataService.RetrieveMultiple(query, delegate(ScriptObject result)
            {
                if (!(bool)result.GetProperty("Success"))
                {
                    Refused((string)result.GetProperty("Message"));
                    return;
                }

                JsonArray records = (JsonArray)JsonValue.Parse((string)result.GetProperty("Result"))["d"]["results"];
                if (records.Count > 0)
                {
                    _keyRecordId = (string)records[0][config.PrimaryKey];
                    _key = records[0][config.POValue] != null ? (string)records[0][config.POValue] : string.Empty;
                }
                SendToLicenceServer(action);
            });
        }

        private void WriteKey(string key)
        {
            ConfigurationEntity config = _registration.ConfigKey;
            JsonObject value = new JsonObject();
            value[config.POValue] = key;

            ScriptObject result;
            if (_keyRecordId == null)
            {
                value[config.POName] = _registration.PowerPackCode;
                result = CrmODataService.CreateSync(config.EntityName, value.ToString());
                if ((bool)result.GetProperty("Success"))
                    _keyRecordId = (string)JsonValue.Parse((string)result.GetProperty("Result"))["d"][config.PrimaryKey];
            }
            else
            {
                result = CrmODataService.UpdateSync(_keyRecordId, config.EntityName, value.ToString());
            }
            if ((bool)result.GetProperty("Success"))
                _key = key;
        }

        #endregion

        #region Licence Server

        private void SendToLicenceServer(string action)
        {
            object serverUrl = Application.Current.Resources.Contains(LicenceServerSetting) ? Application.Current.Resources[LicenceServerSetting] : null;
            if (serverUrl == null)
            {
                Refused("No licence server is set.");
                return;
            }

            OrganizationData organization = ServerUtility.GetOrganizationData(false);
            JsonObject request = new JsonObject();
            request["Action"] = action;
            request["PowerPackCode"] = _registration.PowerPackCode;
            request["Key"] = _key;
            request["OrganizationId"] = organization.Id.ToString();
            request["OrganizationName"] = organization.Name;
            if (CrmLoginRequired)
                request["UserId"] = (string)ServerUtility.GetXrmContext().Invoke("getUserId");

            Text = "Contacting the licence server...";
            WebClient client = new WebClient();
            client.Headers["Content-Type"] = "application/json";
            client.UploadStringCompleted += delegate(object sender, UploadStringCompletedEventArgs e) { OnLicenceServerResponse(action, e); };
            client.UploadStringAsync(new Uri((string)serverUrl), "POST", request.ToString());
        }

        /// <summary>
        /// The licence server answers {"Success", "Status", "Trial", "ActionIsBuy", "Key", "Message"}.
        /// </summary>
        private void OnLicenceServerResponse(string action, UploadStringCompletedEventArgs e)
        {
            string message, key, status;
            bool trial, actionIsBuy;
            try
            {
                if (e.Error != null)
                    throw e.Error;

                JsonValue response = JsonValue.Parse(e.Result);
                message = (string)response["Message"];
                if (!(bool)response["Success"])
                {
                    Refused(message);
                    return;
                }
                key = response.ContainsKey("Key") ? (string)response["Key"] : string.Empty;
                status = (string)response["Status"];
                trial = (bool)response["Trial"];
                actionIsBuy = (bool)response["ActionIsBuy"];
            }
            catch (Exception ex)
            {
                Refused("The licence server did not answer: " + ex.Message);
                return;
            }

            if (action == "register")
                WriteKey(key);
            else if (action == "unsubscribe")
                WriteKey(string.Empty);

            Status = status == RegistrationStatus.Registered.ToString() ? RegistrationStatus.Registered : RegistrationStatus.Unregistered;
            Trial = trial;
            ActionIsBuy = actionIsBuy;
            Text = message;
            _registration.RegistrationResponse(true, message);
        }

        /// <summary>
        /// A request refused or unanswered: unregistered, no trial.
        /// </summary>
        private void Refused(string message)
        {
            Status = RegistrationStatus.Unregistered;
            Trial = false;
            Text = message;
            _registration.RegistrationResponse(false, message);
        }

        #endregion
    }
}
