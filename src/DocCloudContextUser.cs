using RestSharp;

namespace PDFReview
{
    /// <summary>
    /// The site service's client and the headers its requests carry.
    /// </summary>
    public static class DocCloudContextUser
    {
        public static RestClient Login(string token)
        {
            return new RestClient(Globals.Sites.Prod.Endpoint);
        }

        public static RestRequest AddHeaderValus(RestRequest request, string token)
        {
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Accept", "application/json");
            return request;
        }
    }
}
