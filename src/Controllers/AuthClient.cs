/*
 * Gets an IMS access token with the client-credentials grant and ends a token through the logout
 * endpoint, both with RestSharp. Each method reads its endpoint and credentials from
 * Globals.IMS.Prod on every call and forces TLS 1.2 before sending.
 */
using System;
using System.Collections.Generic;
using System.Net;
using AuthModule;
using Newtonsoft.Json;
using RestSharp;

namespace PDFReview.Controllers
{
    /// <summary>
    /// Signs the client in to IMS and out again.
    /// </summary>
    public class AuthClient
    {
        private readonly Env env;

        public AuthClient(Env env)
        {
            this.env = env;
        }

        /// <summary>
        /// Asks the IMS token endpoint for a token with the client's id and secret; the map holds
        /// ACCESS_TOKEN only when one came back.
        /// </summary>
        public Dictionary<OauthTokenDataE, Object> GetOauthTokens(string authCode)
        {
            // SecurityProtocol is process-wide, so this also changes every later connection in the
            // process, not only this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            RestClient client = new RestClient(Globals.IMS.Prod.TokenEndpoint);
            RestRequest request = new RestRequest(Method.POST);
            // On a POST without a body, RestSharp sends these parameters as a form-encoded body.
            request.AddParameter("grant_type", "client_credentials");
            request.AddParameter("client_id", Globals.IMS.Prod.ClientId);
            request.AddParameter("client_secret", Globals.IMS.Prod.ClientSecret);
            // Execute does not throw on transport failure; the StatusCode is then 0, which is not
            // OK, so an empty map is returned.
            IRestResponse response = client.Execute(request);
            SharePointOnlineConnector.Logger.WriteStringLog("GetOauthTokens:Response" + response.StatusCode);

            Dictionary<OauthTokenDataE, Object> tokenDataMap = new Dictionary<OauthTokenDataE, Object>();
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var tokens = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Content);
                if (tokens.ContainsKey("access_token"))
                    tokenDataMap.Add(OauthTokenDataE.ACCESS_TOKEN, tokens["access_token"]);
            }
            // Callers must test for ACCESS_TOKEN, because a non-OK status or an answer without
            // access_token gives an empty map, never null.
            return tokenDataMap;
        }

        public HttpStatusCode Logout(string accessToken)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            RestClient client = new RestClient(Globals.IMS.Prod.LogoutEndpoint);
            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + accessToken);
            // Only the status is returned and the body is ignored, so failures show as a non-OK
            // code rather than as exceptions.
            return client.Execute(request).StatusCode;
        }
    }
}
