// A stand-in server for the services PDFReview calls: IMS (sign-in), the site service, the BH API,
// the DC API and the SnT (review) API. It keeps its state in memory and answers only the requests
// the library makes. Run: mono DocCloudStub.exe http://127.0.0.1:5080/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DocCloudStub
{
    public static class Program
    {
        // The one client the sign-in stand-in knows.
        const string ClientId = "pdfreview-client";
        const string ClientSecret = "pdfreview-secret";

        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        static readonly HashSet<string> tokens = new HashSet<string>();
        static readonly Dictionary<string, Asset> assets = new Dictionary<string, Asset>();
        static readonly List<JObject> reviews = new List<JObject>();

        class Asset
        {
            public string Name, Type;
            public byte[] Bytes;
        }

        static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("DocCloudStub listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try { Handle(context); }
                    catch (Exception e) { Reply(context, 500, new { error = e.Message }); }
                }
            }) { IsBackground = true }.Start();
        }

        static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            string root = request.Url.GetLeftPart(UriPartial.Authority);
            string authorization = request.Headers["Authorization"] ?? "";
            string token = authorization.Substring(authorization.IndexOf(' ') + 1);
            byte[] body;
            using (MemoryStream stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }
            Match match;

            if (route == "POST /ims/token")
            {
                var form = Encoding.UTF8.GetString(body).Split('&').Select(field => field.Split('='))
                    .ToDictionary(field => field[0], field => Uri.UnescapeDataString(field[1].Replace('+', ' ')));
                if (form["client_id"] != ClientId || form["client_secret"] != ClientSecret)
                {
                    Reply(context, 400, new { error = "invalid_client" });
                    return;
                }
                token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                Reply(context, 200, new { access_token = token, token_type = "bearer" });
            }
            else if (!tokens.Contains(token))
                Reply(context, 401, new { error = "invalid_token" });
            else if (route == "POST /ims/logout")
            {
                tokens.Remove(token);
                Reply(context, 200, new { });
            }
            else if ((match = Regex.Match(route, "^GET /site/sites/([^:/]+):(.*)$")).Success)
                Reply(context, 200, new { id = match.Groups[1].Value + "," + match.Groups[2].Value });
            else if (route == "GET /bh/discovery")
                Reply(context, 200, new { upload = root + "/bh", download = root + "/bh", metadata = root + "/bh" });
            else if (route == "GET /dc/discovery")
                Reply(context, 200, new { metadata = root + "/dc", review = root + "/snt" });
            else if (route == "POST /bh/assets")
            {
                string id = Guid.NewGuid().ToString("N");
                Asset asset = ReadUpload(request.ContentType, body);
                if (asset == null)
                    Reply(context, 400, new { error = "a form part is sent twice" });
                else
                {
                    assets[id] = asset;
                    Reply(context, 201, new { id });
                }
            }
            else if ((match = Regex.Match(route, "^GET /(bh|dc)/assets/([^/]+)/(ftpdf|metadata)$")).Success)
            {
                Asset asset;
                if (!assets.TryGetValue(match.Groups[2].Value, out asset))
                    Reply(context, 404, new { error = "unknown asset" });
                else if (match.Groups[3].Value == "ftpdf")
                    Reply(context, 200, asset.Bytes);
                else if (match.Groups[1].Value == "bh")
                    Reply(context, 200, new { name = asset.Name, content_type = asset.Type, size = asset.Bytes.Length });
                else
                    Reply(context, 200, new { asset_id = match.Groups[2].Value, name = asset.Name, type = asset.Type, size = asset.Bytes.Length });
            }
            else if (route == "POST /snt/reviews")
            {
                JObject review = JObject.Parse(Encoding.UTF8.GetString(body));
                string[] files = review["files"].Select(file => (string)file["id"]).ToArray();
                if (files.Any(id => !assets.ContainsKey(id)))
                {
                    Reply(context, 404, new { error = "unknown file" });
                    return;
                }
                reviews.Add(review);
                Reply(context, 201, new
                {
                    id = "review-" + reviews.Count,
                    files = files.Select(id => new { id, name = assets[id].Name }),
                    reviewers = review["reviewers"],
                    subject = review["subject"],
                    message = review["message"]
                });
            }
            else
                Reply(context, 404, new { error = "not found" });
        }

        // The upload is multipart: a JSON "metadata" part with name and parent_id, and the file
        // part that carries a filename. A part name sent twice makes the upload ambiguous: null.
        static Asset ReadUpload(string contentType, byte[] body)
        {
            string boundary = "--" + Regex.Match(contentType, "boundary=\"?([^\";]+)").Groups[1].Value;
            Asset asset = new Asset();
            HashSet<string> names = new HashSet<string>();
            foreach (string part in Latin1.GetString(body).Split(new[] { boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                    continue;
                string head = part.Substring(0, split);
                string content = part.Substring(split + 4, part.Length - split - 6);
                string name = Regex.Match(head, "; name=\"([^\"]*)\"").Groups[1].Value;
                if (!names.Add(name))
                    return null;
                if (name == "metadata")
                    asset.Name = (string)JObject.Parse(Encoding.UTF8.GetString(Latin1.GetBytes(content)))["name"];
                else if (head.Contains("filename="))
                {
                    asset.Bytes = Latin1.GetBytes(content);
                    asset.Type = Regex.Match(head, "Content-Type: *([^\r\n]+)").Groups[1].Value;
                }
            }
            return asset;
        }

        static void Reply(HttpListenerContext context, int status, object answer)
        {
            byte[] bytes = answer as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = answer is byte[] ? "application/octet-stream" : "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
