using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Net;
using RestSharp;
using AuthModule;
using PDFReview.Beans;
using System.Windows.Forms;

namespace PDFReview
{
    public partial class DocCloudOperations
    {
        private static ApiProvider apiProvider;
        private static Env env;
        // Discovery documents that InitBaseURIs stores, read by member name.
        private static dynamic DCbaseURIs;
        private static dynamic BHbaseURIs;

        private static readonly Dictionary<string, string> _mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".pdf", "application/pdf" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".txt", "text/plain" },
            { ".rtf", "application/rtf" },
            { ".csv", "text/csv" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".xml", "application/xml" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".tif", "image/tiff" },
            { ".tiff", "image/tiff" },
            { ".zip", "application/zip" }
        };

         /// <summary>
         /// Provider and environment are static and shared by all callers; set them before
         /// GetAccessToken, Logout or SendForReview.
         /// </summary>
         public static void SetApiProvider(ApiProvider provider)
        {
            apiProvider = provider;
        }
        public static ApiProvider GetApiProvider()
        {
            return apiProvider;
        }


        public static void SetEnvironment(Env environment)
        {
            env = environment;
        }

        public static Env GetEnvironment()
        {
            return env;
        }

        /// <summary>
        /// This method provides Access token.
        /// </summary>
        /// <param name="login"></param> Flag to login.
        /// <param name="token"></param> auth token
        /// <returns></returns> Access token after login. 
        public static string  GetAccessToken(bool login,string token)
        {
            string accessToken;
            try
            {
                string tokenSiteRoot = Globals.IMS.Prod.AuthorizationEndpoint;
                Uri siteRoot = new Uri(tokenSiteRoot);
                string host = siteRoot.DnsSafeHost;
                string path = siteRoot.LocalPath;
                SharePointOnlineConnector.Logger.WriteStringLog("tokenSiteRoot:Complete Path " + path);
                // Login asks the auth client for fresh OAuth tokens and returns null when no
                // access token comes back; the other branch only validates the site with an
                // existing token.
                if (login)
                {
                     Controllers.AuthClient authClient = new Controllers.AuthClient(env);
                     Dictionary<OauthTokenDataE, Object> tokenDataMap = authClient.GetOauthTokens(null);
                    if (tokenDataMap.ContainsKey(OauthTokenDataE.ACCESS_TOKEN))
                    {
                        accessToken = tokenDataMap[OauthTokenDataE.ACCESS_TOKEN].ToString();
                    }
                    else accessToken = null;
                }
                else
                {
                    SharePointOnlineConnector.Logger.WriteStringLog("SiteRoot:");
                    // Builds "/sites/{host}:{path}" from the authorization endpoint, e.g. host
                    // example.com and path /a/b give "/sites/example.com:/a/b".
                    string requestPath = String.Format("/sites/{0}:{1}", host, path);
                    RestRequest request = new RestRequest(requestPath, Method.GET);
                    request = DocCloudContextUser.AddHeaderValus(request, token);
                    SharePointOnlineConnector.Logger.WriteStringLog("Request:" + requestPath + request.Method + " ");
                    var client = DocCloudContextUser.Login(token);
                    IRestResponse response = client.Execute(request);
                    var content = response.Content; // raw content as string
                    // The + binds before ??, so a null Content is logged as "response:" and then
                    // Contains below throws; the catch then returns "".
                    SharePointOnlineConnector.Logger.WriteStringLog("response:" + content ?? "");
                    // Any body holding the text "error" counts as an invalid site and yields "",
                    // not null, so callers see "" for both failure and exception.
                    if (content.Contains("error"))
                    {
                        SharePointOnlineConnector.Logger.WriteStringLog("response:Invalid site");
                        return "";
                    }
                    SharePointOnlineConnector.Logger.WriteStringLog("response:valid site");
                    var siteResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SiteRoot>(content);
                    // In this branch the returned "access token" is the site id from the response,
                    // not a token; the passed-in token is only used to authorize the request.
                    accessToken = siteResponse.id;
                }
                return accessToken;
            }
            catch(Exception e)
            {
                // Every exception is logged and turned into "", so callers cannot tell a failed
                // login from an invalid site.
                SharePointOnlineConnector.Logger.ErrorRoutine(e, false);
                Console.Out.WriteLine(e.Message);
            }
            return "";
        }
        
        public static HttpStatusCode Logout(string accessToken)
        {
            Controllers.AuthClient authClient = new Controllers.AuthClient(env);
            return authClient.Logout(accessToken);
        }

        /// <summary>
        /// Both base URI sets are fetched with the same token; call this after login and before
        /// metadata or review calls that rely on them.
        /// </summary>
        public static void InitBaseURIs(string accessToken)
        {
            DCbaseURIs = DCAPI.GetBaseURIs(accessToken);
            BHbaseURIs = BHAPI.GetBaseURIs(accessToken);
        }

        /// <summary>
        /// Uploads single file for PDFReview and sets the user to as PDFReviewer
        /// </summary>
        /// <param name="fileID"></param> The file being sent for review
        /// <param name="emailID"></param> Email ID of the reviewer
        /// <param name="emailSubject"></param> Subject of the mail to the reviewer.
        /// <param name="emailMessage"></param> Message to sent.
        /// <param name="accessToken"></param> Auth token
        /// <param name="expiration"></param> Currently not used to set the expiration for link, can be used later.
        /// <returns></returns>
        public static string SendForReview(string fileID, string emailID, string emailSubject, string emailMessage, string accessToken, string expiration)
        {
            string[] fileIDs = { fileID };
            string[] emailIDs = { emailID };
            return SendForReview(fileIDs, emailIDs, emailSubject, emailMessage, accessToken, expiration);
        }

        /// <summary>
        /// Uploads array of files for PDFReview and sets the user to as PDFReviewer
        /// </summary>
        /// <param name="fileIDs"></param> The array of files being sent for review
        /// <param name="emailID"></param> Email ID of the reviewer
        /// <param name="emailSubject"></param> Subject of the mail to the reviewer.
        /// <param name="emailMessage"></param> Message to sent.
        /// <param name="accessToken"></param> Auth token
        /// <param name="expiration"></param> Currently not used to set the expiration for link, can be used later.
        /// <returns></returns> Returns DC API Item Summaries
        public static string SendForReview(string[] fileIDs, string emailID, string emailSubject, string emailMessage, string accessToken, string expiration)
        {
            string[] emailIDs = { emailID };

            return SendForReview(fileIDs, emailIDs, emailSubject, emailMessage, accessToken, expiration);
        }

        public static string SendForReview(string fileID, string[] emailIDs, string emailSubject, string emailMessage, string accessToken, string expiration)
        {
            return SendForReview(new string[] { fileID }, emailIDs, emailSubject, emailMessage, accessToken, expiration);
        }

        /// <summary>
        /// Collects metadata for every file first, then sends one share request for all of them. If
        /// any file's metadata lookup returns null, nothing is sent and null is returned.
        /// </summary>
        public static string SendForReview(string[] fileIDs, string[] emailIDs, string emailSubject, string emailMessage, string accessToken, string expiration)
        {
            Dictionary<string, Object>[] fileMetaDataDict = new Dictionary<string, Object>[fileIDs.Length];
            Dictionary<string, Object> responseMap = null;
            string itemResponse = null;
            bool isInvalidFile = false;

            // creating metadata array file info. Since each file contains different metadata
            for (int fileIndex = 0; fileIndex < fileIDs.Length; fileIndex++)
            {
                // Each slot gets its own dictionary even when the lookup fails, so the array never
                // holds null entries.
                fileMetaDataDict[fileIndex] = new Dictionary<string, object>();

                // Any provider value other than BHAPI falls through to DCAPI.
                switch (apiProvider)
                {
                    case ApiProvider.BHAPI:
                        responseMap = BHAPI.GetFileMetadata(fileIDs[fileIndex], accessToken);
                        if (responseMap != null)
                        {
                            // BHAPI keeps the caller's file id, while DCAPI uses the asset_id from
                            // its response, so the ids sent on may differ from those passed in.
                            // Both fill the same four keys that SnTAPI.SendForReview receives.
                            fileMetaDataDict[fileIndex].Add("id", fileIDs[fileIndex]);
                            fileMetaDataDict[fileIndex].Add("name", responseMap["name"]);
                            fileMetaDataDict[fileIndex].Add("content_type", responseMap["content_type"]);
                            fileMetaDataDict[fileIndex].Add("size", responseMap["size"]);
                        }
                        else
                            isInvalidFile = true;

                        break;

                    case ApiProvider.DCAPI:
                    default:
                        responseMap = DCAPI.GetFileMetadata(fileIDs[fileIndex], accessToken);
                        if (responseMap != null)
                        {
                            fileMetaDataDict[fileIndex].Add("id", responseMap["asset_id"]);
                            fileMetaDataDict[fileIndex].Add("name", responseMap["name"]);
                            fileMetaDataDict[fileIndex].Add("content_type", responseMap["type"]);
                            fileMetaDataDict[fileIndex].Add("size", responseMap["size"]);
                        }
                        else
                            isInvalidFile = true;

                        break;

                }
            }
            // creates PDFReview
            if (!isInvalidFile)
                itemResponse = SnTAPI.SendForReview(fileMetaDataDict, emailIDs, emailSubject, emailMessage, accessToken, expiration);

            return itemResponse;

        }

        /// <summary>
        /// Path.GetExtension returns "" for a name without an extension, which GetMimeTypeS then
        /// maps to the fallback type.
        /// </summary>
        private static string GetMimeType(string fileName)
        {
            SharePointOnlineConnector.Logger.WriteStringLog("GetMimeType:fileName" + fileName);
            // Get extension from file name...
            string extension = Path.GetExtension(fileName);
            SharePointOnlineConnector.Logger.WriteStringLog("GetMimeType:GetMimeType" + extension);
            // Build and return the Mime type matching this extension
            return GetMimeTypeS(extension);
        }

        /// <summary>
        /// Gets a Mime type from an extension.
        /// </summary>
        /// <param name="extension">The extension to get a Mime type for.</param>
        /// <returns>The Mime type.</returns>
        public static string GetMimeTypeS(string extension)
        {
            // Null is rejected, but an empty extension becomes "." and falls back to the default
            // type.
            if (extension == null)
                throw new ArgumentNullException("extension");

            // Sanitize the input
            SharePointOnlineConnector.Logger.WriteStringLog("GetMimeTypeS:extension before"+extension);
            // Keys are looked up with a leading dot, so "pdf" and ".pdf" resolve to the same
            // entry.
            if (!extension.StartsWith("."))
                extension = "." + extension;
            SharePointOnlineConnector.Logger.WriteStringLog("GetMimeTypeS:extension" + extension);
            // Lookup the MimeType, falling back to the known type...
            string mime;
            // Unknown extensions map to "application/octet-stream". Whether case matters depends
            // on the comparer _mappings was built with.
            mime = _mappings.TryGetValue(extension, out mime) ? mime : "application/octet-stream";
            SharePointOnlineConnector.Logger.WriteStringLog("GetMimeTypeS:mime" + mime);
            return mime;
        }
    }
}
