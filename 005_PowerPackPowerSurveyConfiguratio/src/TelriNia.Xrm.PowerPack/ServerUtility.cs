using System;
using System.Windows.Browser;

namespace TelriNia.Xrm.PowerPack
{
    /// <summary>
    /// Reads the CRM server and organisation that host the PowerPack web resource.
    /// </summary>
    public static class ServerUtility
    {
        private static OrganizationData _organizationData;

        /// <summary>
        /// The CRM server URL from the hosting page's Xrm context; without one (a local test page),
        /// the hosting page's own URL.
        /// </summary>
        public static string GetServerUrl()
        {
            ScriptObject context = GetXrmContext();
            if (context == null)
                return HtmlPage.Document.DocumentUri.ToString();

            return ((string)context.Invoke("getServerUrl")).TrimEnd('/');
        }

        /// <summary>
        /// The organisation's id and name, read from the OData OrganizationSet on the first call;
        /// outside CRM (no context), an empty id and name.
        /// </summary>
        public static OrganizationData GetOrganizationData(bool refresh)
        {
            if (GetXrmContext() == null)
                return new OrganizationData { Id = Guid.Empty, Name = string.Empty };

            if (_organizationData == null || refresh)
            {
                ScriptObject organization = CrmODataService.RetrieveMultipleSync("Organization");

                _organizationData = new OrganizationData
                {
                    Id = new Guid((string)organization.GetProperty("OrganizationId")),
                    Name = (string)organization.GetProperty("Name")
                };
            }
            return _organizationData;
        }

        /// <summary>
        /// Xrm.Page.context of the page or of its parent, else the context that GetGlobalContext()
        /// (ClientGlobalContext.js.aspx) gives a page outside a form, or null when there is none.
        /// </summary>
        internal static ScriptObject GetXrmContext()
        {
            foreach (ScriptObject window in new ScriptObject[] { HtmlPage.Window, (ScriptObject)HtmlPage.Window.GetProperty("parent") })
            {
                ScriptObject xrm = window != null ? (ScriptObject)window.GetProperty("Xrm") : null;
                if (xrm != null)
                    return (ScriptObject)((ScriptObject)xrm.GetProperty("Page")).GetProperty("context");
            }
            if (HtmlPage.Window.GetProperty("GetGlobalContext") != null)
                return (ScriptObject)HtmlPage.Window.Invoke("GetGlobalContext");
            return null;
        }
    }

    public class OrganizationData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
