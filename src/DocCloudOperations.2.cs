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
            public static bool DownloadFile(string filePath, string fileID, string downloadToken)
            {
                // Forces TLS 1.2 for every connection in the process, not just this request; it
                // runs before each call so the setting holds even if other code changed it.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;               
                // Without a discovered download base URI no request is made and the method reports
                // failure.
                if (BHbaseURIs.download != null)
                {
                    RestClient client = new RestClient(BHbaseURIs.download);
                    RestRequest request = new RestRequest("/assets/" + fileID + "/ftpdf");
                    request.AddHeader("Authorization", "Download " + downloadToken);                    
                    IRestResponse response = client.Execute(request);

                    // The file is written only on 200 OK; any other status leaves the local path
                    // untouched and returns false.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        File.WriteAllBytes(filePath, response.RawBytes); // Writes a file to local disk                               
                    }

                    return response.StatusCode == HttpStatusCode.OK;
                }
                return false;
            }

            /// <summary>
            /// Returns the new asset's id, or null when the upload base URI is unknown, the status
            /// is not 201 Created, or the response has no "id".
            /// </summary>
            public static string UploadFile(string filePath, string folderID, string accessToken)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string fileName = Path.GetFileName(filePath);
                string extn = Path.GetExtension(filePath);
                string mimeType = DocCloudOperations.GetMimeType(fileName);
                BinaryReader reader = null;                
                // The file is opened with FileShare.ReadWrite so it can be read while another
                // program still holds it open for writing.
                System.IO.FileStream fileStream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                long length = new System.IO.FileInfo(filePath).Length;
                byte[] bytes = new byte[length];
                using (reader = new BinaryReader(fileStream))
                {
                    // ReadBytes takes an int, so the cast limits one upload to files under 2 GB.
                    bytes = reader.ReadBytes((int)length);
                }

                if (BHbaseURIs.upload != null)
                {
                    RestClient client = new RestClient(BHbaseURIs.upload);                   
                    RestRequest request = new RestRequest("/assets", Method.POST);
                    request.AddHeader("Accept","application/vnd.adobe.dex+json;version=1");                                     
                    request.AddHeader("Authorization", "Bearer " + accessToken);
                    request.AddHeader("Content-Type", "multipart/mixed");
                    request.AddFileBytes("file", bytes, fileName, "application/octet-stream");                   
                    Dictionary<string, object> body = new Dictionary<string, object>();
                    // Asks the service to rename on a name clash instead of rejecting the upload.
                    body.Add("on_dup_name", "auto_rename");
                    body.Add("parent_id", folderID);
                    body.Add("name", fileName);     
                    request.AddParameter("metadata", JsonConvert.SerializeObject(body), "application/json", ParameterType.GetOrPost);
                    request.AddParameter("file", bytes, ParameterType.GetOrPost);
                    IRestResponse response = client.Execute(request);
                    SharePointOnlineConnector.Logger.WriteStringLog("UploadFileAsync:Response" + response.Content);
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
        }

        public partial class DCAPI
        {         
            /// <summary>
            /// Returns the discovery document as a dynamic ExpandoObject so callers read endpoint
            /// properties by name; returns null on any status other than 200 OK.
            /// </summary>
            public static dynamic GetBaseURIs(string accessToken)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                RestClient client = new RestClient(Globals.DCAPI.Prod.Endpoint);
                RestRequest request;
                IRestResponse response;
                Env env = DocCloudOperations.env;
                client = new RestClient(Globals.DCAPI.Prod.Endpoint);
                request = new RestRequest("/discovery");
                request.AddHeader("Accept", "application/vnd.adobe.dc+json;profile=\"https://dc-api-dev.adobe.io/schemas/discovery_v1.json\"");
                request.AddHeader("Authorization", $"Bearer {accessToken}");
                response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var converter = new ExpandoObjectConverter();
                    // ExpandoObjectConverter turns nested JSON objects into ExpandoObjects too, so
                    // nested members stay reachable through dynamic access.
                    return JsonConvert.DeserializeObject<ExpandoObject>(response.Content, converter);
                }
                return null;
            }           
        }
    }
}
