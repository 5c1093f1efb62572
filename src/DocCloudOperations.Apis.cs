/*
 * Wraps the REST calls of three remote document services. BH handles discovery, upload, download
 * and metadata, DC handles discovery and metadata, and SnT posts a review of several files. Most
 * calls take their base address from the shared BHbaseURIs or DCbaseURIs fields, so those must
 * hold the discovered URIs before the calls run; only the two GetBaseURIs methods use fixed
 * endpoints. Every request first forces TLS 1.2 for the whole process. Non-success statuses come
 * back as false or null rather than as exceptions, and the plain GET lookups share the generic
 * GetJson helper.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;

namespace PDFReview
{
    public partial class DocCloudOperations
    {
        public partial class BHAPI
        {
            /// <summary>
            /// Returns true only when the service answers 200 OK, and writes the file only in that
            /// case. When BHbaseURIs.download is null, no request is made and the result is false.
            /// </summary>
            public static bool DownloadFile(string filePath, string fileID, string downloadToken)
            {
                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to every later connection made by the application.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;               
                if (BHbaseURIs.download != null)
                {
                    RestClient client = new RestClient(BHbaseURIs.download);
                    RestRequest request = new RestRequest("/assets/" + fileID + "/ftpdf");
                    // This call uses the "Download" authorization scheme with a download token,
                    // unlike the other calls here, which send a Bearer access token.
                    request.AddHeader("Authorization", "Download " + downloadToken);                    
                    IRestResponse response = client.Execute(request);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // WriteAllBytes creates the file at filePath or overwrites an existing one
                        // with the response body.
                        File.WriteAllBytes(filePath, response.RawBytes); // Writes a file to local disk                               
                    }

                    // The status is checked again so the result is true exactly when the file
                    // above was written.
                    return response.StatusCode == HttpStatusCode.OK;
                }
                return false;
            }

            /// <summary>
            /// Returns the id of the newly created asset, or null. The local file is read in full
            /// before BHbaseURIs.upload is checked, so a missing or locked file throws even when no
            /// upload URI is set.
            /// </summary>
            public static string UploadFile(string filePath, string folderID, string accessToken)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string fileName = Path.GetFileName(filePath);
                string mimeType = DocCloudOperations.GetMimeType(fileName);
                // FileShare.ReadWrite lets the read succeed while another process holds the file
                // open for writing. Disposing the BinaryReader below also closes this stream.
                System.IO.FileStream fileStream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                long length = new System.IO.FileInfo(filePath).Length;
                byte[] bytes;
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    bytes = reader.ReadBytes((int)length);
                }

                if (BHbaseURIs.upload != null)
                {
                    RestClient client = new RestClient(BHbaseURIs.upload);                   
                    RestRequest request = new RestRequest("/assets", Method.POST);
                    request.AddHeader("Accept","application/vnd.adobe.dex+json;version=1");                                     
                    request.AddHeader("Authorization", "Bearer " + accessToken);
                    request.AddHeader("Content-Type", "multipart/mixed");
                    // The request is multipart: a "file" part with the raw bytes, and a "metadata"
                    // part built below.
                    request.AddFileBytes("file", bytes, fileName, mimeType);                   
                    Dictionary<string, object> body = new Dictionary<string, object>();
                    body.Add("on_dup_name", "auto_rename");
                    body.Add("parent_id", folderID);
                    body.Add("name", fileName);     
                    // The parent folder, file name and duplicate-name policy travel as a single
                    // JSON string in the "metadata" part.
                    request.AddParameter("metadata", JsonConvert.SerializeObject(body), "application/json", ParameterType.GetOrPost);
                    IRestResponse response = client.Execute(request);
                    // The whole response body is logged whatever the status, including error
                    // bodies.
                    SharePointOnlineConnector.Logger.WriteStringLog("UploadFileAsync:Response" + response.Content);
                    // Only 201 Created is accepted, so even a 200 OK gives null. For example, a
                    // body of {"id":"a1","name":"x.pdf"} returns "a1", while a 201 body with no
                    // "id" key returns null.
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        var serializer = new JavaScriptSerializer();
                        var dictionary = serializer.Deserialize<Dictionary<string, object>>(response.Content);
                        if (dictionary != null && dictionary.ContainsKey("id"))
                        {
                            return dictionary["id"].ToString();
                        }
                    }
                }
                return null;  
            }

            /// <summary>
            /// Returns BH's discovery document (download, upload, metadata) as an ExpandoObject, or
            /// null on any status other than 200 OK.
            /// </summary>
            public static dynamic GetBaseURIs(string accessToken)
            {
                // This uses the fixed production endpoint because this call is what yields the
                // upload, download and metadata URIs.
                return GetJson<ExpandoObject>(Globals.BHAPI.Prod.Endpoint, "/discovery", "application/vnd.adobe.dex+json;version=1", accessToken);
            }

            /// <summary>
            /// Returns the asset's name, content_type and size, or null on any status other than 200 OK.
            /// </summary>
            public static Dictionary<string, Object> GetFileMetadata(string fileID, string accessToken)
            {
                return GetJson<Dictionary<string, Object>>(BHbaseURIs.metadata, "/assets/" + fileID + "/metadata", "application/vnd.adobe.dex+json;version=1", accessToken);
            }
        }

        public partial class DCAPI
        {         
            /// <summary>
            /// Does the same as GetJson&lt;ExpandoObject&gt;, but asks for a profile-qualified
            /// Accept type. Returns a dynamic object, or null on any status other than 200 OK.
            /// </summary>
            public static dynamic GetBaseURIs(string accessToken)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                RestClient client = new RestClient(Globals.DCAPI.Prod.Endpoint);
                RestRequest request;
                IRestResponse response;
                request = new RestRequest("/discovery");
                request.AddHeader("Accept", "application/vnd.adobe.dc+json;profile=\"https://dc-api-dev.adobe.io/schemas/discovery_v1.json\"");
                request.AddHeader("Authorization", $"Bearer {accessToken}");
                response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // ExpandoObjectConverter turns nested JSON objects into ExpandoObjects, so
                    // callers can read the discovery entries as dynamic members.
                    var converter = new ExpandoObjectConverter();
                    return JsonConvert.DeserializeObject<ExpandoObject>(response.Content, converter);
                }
                return null;
            }           

            /// <summary>
            /// Returns the asset's asset_id, name, type and size, or null on any status other than 200 OK.
            /// </summary>
            public static Dictionary<string, Object> GetFileMetadata(string fileID, string accessToken)
            {
                // The Accept type here has no version parameter, unlike the BH requests.
                return GetJson<Dictionary<string, Object>>(DCbaseURIs.metadata, "/assets/" + fileID + "/metadata", "application/vnd.adobe.dc+json", accessToken);
            }
        }

        public partial class SnTAPI
        {
            /// <summary>
            /// Posts one review of all the files for all the reviewers to the review URI of DC's
            /// discovery document. Returns the item summaries, or null when the service does not
            /// answer 201 Created. Expiration is not sent yet.
            /// </summary>
            public static string SendForReview(Dictionary<string, Object>[] files, string[] emailIDs, string emailSubject, string emailMessage, string accessToken, string expiration)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // The base address comes from DCbaseURIs.review, so DC discovery results must be
                // in place first.
                RestClient client = new RestClient(DCbaseURIs.review);
                RestRequest request = new RestRequest("/reviews", Method.POST);
                request.AddHeader("Authorization", "Bearer " + accessToken);
                Dictionary<string, object> body = new Dictionary<string, object>();
                body.Add("files", files);
                body.Add("reviewers", emailIDs);
                body.Add("subject", emailSubject);
                body.Add("message", emailMessage);
                // Using "application/json" as the parameter name with ParameterType.RequestBody
                // sends the serialized dictionary as the raw JSON body. The files array and the
                // reviewers array become JSON arrays.
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                SharePointOnlineConnector.Logger.WriteStringLog("SendForReview:Response" + response.Content);
                // The body is returned as an unparsed JSON string, and callers must deserialize it
                // themselves.
                return response.StatusCode == HttpStatusCode.Created ? response.Content : null;
            }
        }

        /// <summary>
        /// GETs resource under baseUri with the Bearer token and returns the JSON answer as T, or
        /// null on any status other than 200 OK.
        /// </summary>
        private static T GetJson<T>(string baseUri, string resource, string accept, string accessToken) where T : class
        {
            // Sets TLS 1.2 for the process, matching the other request methods.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            RestClient client = new RestClient(baseUri);
            RestRequest request = new RestRequest(resource);
            request.AddHeader("Accept", accept);
            request.AddHeader("Authorization", $"Bearer {accessToken}");
            IRestResponse response = client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
                return JsonConvert.DeserializeObject<T>(response.Content, new ExpandoObjectConverter());
            return null;
        }
    }
}
