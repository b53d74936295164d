using System;
using System.Windows;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// Calls the CRM 2011 OData endpoint through the browser's XMLHttpRequest, so that CRM's own session is used.
    /// Each call gives a result object with Success, Result (the response text) and Message (the error text).
    /// </summary>
    public static class CrmODataService
    {
        private const string ODataPath = "/XRMServices/2011/OrganizationData.svc/";
        private const string ConfigurationSet = "poa_configSet";

        public delegate void RestQueryCallback(ScriptObject result);

        /// <summary>
        /// The first record of the entity's set.
        /// </summary>
        public static ScriptObject RetrieveMultipleSync(string entityName)
        {
            ScriptObject result = Send("GET", entityName + "Set", null, null);
            if (!(bool)result.GetProperty("Success"))
                throw new InvalidOperationException((string)result.GetProperty("Message"));

            ScriptObject json = (ScriptObject)HtmlPage.Window.GetProperty("JSON");
            ScriptObject data = (ScriptObject)((ScriptObject)json.Invoke("parse", result.GetProperty("Result"))).GetProperty("d");
            return (ScriptObject)((ScriptObject)data.GetProperty("results")).GetProperty(0);
        }

        /// <summary>
        /// Runs an OData query ($filter=...) on the PowerPack configuration set and calls back on the UI thread.
        /// </summary>
        public static void RetrieveMultiple(string query, RestQueryCallback callback)
        {
            ScriptObject result = Send("GET", ConfigurationSet + "?" + query, null, null);
            Deployment.Current.Dispatcher.BeginInvoke(() => callback(result));
        }

        /// <summary>
        /// Creates a record; Result holds the created {"d": {...}} record.
        /// </summary>
        public static ScriptObject CreateSync(string entityName, string json)
        {
            return Send("POST", entityName + "Set", json, null);
        }

        /// <summary>
        /// Updates (MERGE) the record with the given id.
        /// </summary>
        public static ScriptObject UpdateSync(string id, string entityName, string json)
        {
            return Send("POST", entityName + "Set(guid'" + id + "')", json, "MERGE");
        }

        private static ScriptObject Send(string method, string path, string json, string httpMethod)
        {
            ScriptObject request = HtmlPage.Window.CreateInstance("XMLHttpRequest");
            request.Invoke("open", method, ServerUtility.GetServerUrl() + ODataPath + path, false);
            request.Invoke("setRequestHeader", "Accept", "application/json");
            request.Invoke("setRequestHeader", "Content-Type", "application/json; charset=utf-8");
            if (httpMethod != null)
                request.Invoke("setRequestHeader", "X-HTTP-Method", httpMethod);
            request.Invoke("send", json);

            // Internet Explorer reports the 204 of a MERGE as 1223.
            int status = Convert.ToInt32(request.GetProperty("status"));
            bool success = (status >= 200 && status < 300) || status == 1223;

            ScriptObject result = HtmlPage.Window.CreateInstance("Object");
            result.SetProperty("Success", success);
            result.SetProperty("Result", (string)request.GetProperty("responseText"));
            result.SetProperty("Message", success ? "" : status + " " + request.GetProperty("statusText"));
            return result;
        }
    }
}
