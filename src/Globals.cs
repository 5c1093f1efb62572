/*
 * Exposes each service setting as a property that reads appSettings on every access, grouped by
 * service with Prod as the only environment level. Nothing is cached, so a change to the
 * configuration seen by the current AppDomain shows on the next read, and a missing key gives
 * null.
 */
using System.Configuration;

namespace PDFReview
{
    /// <summary>
    /// Service endpoints and client credentials, read from the calling program's appSettings.
    /// </summary>
    public static class Globals
    {
        public static class IMS
        {
            public static class Prod
            {
                /// <summary>
                /// Values come from the configuration file of the AppDomain doing the read, which
                /// is how the tests give a second domain a different ClientSecret.
                /// </summary>
                public static string AuthorizationEndpoint => ConfigurationManager.AppSettings["IMS.AuthorizationEndpoint"];
                public static string TokenEndpoint => ConfigurationManager.AppSettings["IMS.TokenEndpoint"];
                public static string LogoutEndpoint => ConfigurationManager.AppSettings["IMS.LogoutEndpoint"];
                public static string ClientId => ConfigurationManager.AppSettings["IMS.ClientId"];
                public static string ClientSecret => ConfigurationManager.AppSettings["IMS.ClientSecret"];
            }
        }

        public static class DCAPI
        {
            public static class Prod
            {
                public static string Endpoint => ConfigurationManager.AppSettings["DCAPI.Endpoint"];
            }
        }

        public static class BHAPI
        {
            public static class Prod
            {
                public static string Endpoint => ConfigurationManager.AppSettings["BHAPI.Endpoint"];
            }
        }

        public static class Sites
        {
            public static class Prod
            {
                public static string Endpoint => ConfigurationManager.AppSettings["Sites.Endpoint"];
            }
        }
    }
}
