/*
 * Builds a channel to the Organization service's /web endpoint on the server URL that
 * ServerUtility reports. It picks transport security from the URL scheme and lifts the message
 * size limits.
 */
using System;
using System.ServiceModel;
using TelriNia.Xrm.OrganizationService;
using TelriNia.Xrm.PowerPack;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public static class ServiceUtility
    {
        private const string OrganizationServicePath = "/XRMServices/2011/Organization.svc/web";

        /// <summary>
        /// A client of the CRM 2011 Organization service of the server named by the page's Xrm context.
        /// </summary>
        public static IOrganizationService GetSoapService()
        {
            Uri serviceUrl = new Uri(ServerUtility.GetServerUrl() + OrganizationServicePath);

            // Transport security only when the URL is https; for any other scheme, messages go
            // unsecured.
            BasicHttpBinding binding = new BasicHttpBinding(serviceUrl.Scheme == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // The default MaxReceivedMessageSize is 65536 bytes. In buffered mode, MaxBufferSize
            // must equal MaxReceivedMessageSize, so both are raised together.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;

            // Each call builds a new factory and channel; nothing is cached between calls.
            return new ChannelFactory<IOrganizationService>(binding, new EndpointAddress(serviceUrl)).CreateChannel();
        }
    }
}
