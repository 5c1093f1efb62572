using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PDFReview.Tests
{
    /// <summary>
    /// Starts the stand-in server once, on the address the example's settings point at.
    /// </summary>
    public class StubFixture
    {
        public StubFixture()
        {
            DocCloudStub.Program.Start(new Uri(Globals.IMS.Prod.TokenEndpoint).GetLeftPart(UriPartial.Authority) + "/");
        }
    }

    public class DocCloudOperationsTests : IClassFixture<StubFixture>
    {
        private static string SignIn()
        {
            DocCloudOperations.SetEnvironment(Env.Prod);
            string token = DocCloudOperations.GetAccessToken(true, null);
            DocCloudOperations.InitBaseURIs(token);
            return token;
        }

        private static string Upload(string token, string name, byte[] content)
        {
            // The file name chosen here is what the review summaries are later expected to report
            // as the file's name.
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, content);
            return DocCloudOperations.BHAPI.UploadFile(path, "root", token);
        }

        [Fact]
        public void SignInGivesATokenTheServicesAccept()
        {
            string token = DocCloudOperations.GetAccessToken(true, null);

            Assert.False(string.IsNullOrEmpty(token));
            Assert.NotNull(DocCloudOperations.DCAPI.GetBaseURIs(token));
        }

        [Fact]
        public void SiteCheckGivesTheSiteId()
        {
            Uri site = new Uri(Globals.IMS.Prod.AuthorizationEndpoint);

            Assert.Equal(site.Host + "," + site.LocalPath, DocCloudOperations.GetAccessToken(false, SignIn()));
        }

        [Fact]
        public void UploadedFileDownloadsWithTheSameBytes()
        {
            string token = SignIn();
            // The content includes 0x00 and 0xFF, values a text round trip could change, so
            // equality shows bytes pass through upload and download unchanged.
            byte[] content = { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF, 0x0D, 0x0A, 0x2D, 0x2D };
            string fileID = Upload(token, "upload.pdf", content);
            string copy = Path.Combine(Path.GetTempPath(), "download.pdf");

            Assert.NotNull(fileID);
            Assert.True(DocCloudOperations.BHAPI.DownloadFile(copy, fileID, token));
            Assert.Equal(content, File.ReadAllBytes(copy));
        }

        [Fact]
        public void SendForReviewThroughDCAPINamesEveryFileAndReviewer()
        {
            string token = SignIn();
            DocCloudOperations.SetApiProvider(ApiProvider.DCAPI);
            string[] fileIDs = { Upload(token, "first.pdf", new byte[] { 1 }), Upload(token, "second.txt", new byte[] { 2 }) };

            JObject summary = JObject.Parse(DocCloudOperations.SendForReview(fileIDs, new[] { "a@example.com", "b@example.com" }, "Please review", "See page 3", token, null));

            // Assert.Equal on sequences compares element by element, so file order must be kept as
            // well as content.
            Assert.Equal(new[] { "first.pdf", "second.txt" }, summary["files"].Select(file => (string)file["name"]));
            Assert.Equal(fileIDs, summary["files"].Select(file => (string)file["id"]));
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, summary["reviewers"].Values<string>());
            Assert.Equal("Please review", (string)summary["subject"]);
            Assert.Equal("See page 3", (string)summary["message"]);
        }

        [Fact]
        public void SendForReviewThroughBHAPIKeepsTheCallersMessage()
        {
            string token = SignIn();
            DocCloudOperations.SetApiProvider(ApiProvider.BHAPI);
            string fileID = Upload(token, "single.pdf", new byte[] { 3 });

            // The single-id, single-reviewer overload is expected to yield one-element files and
            // reviewers lists.
            JObject summary = JObject.Parse(DocCloudOperations.SendForReview(fileID, "a@example.com", "Please review", "See page 3", token, null));

            Assert.Equal(fileID, (string)summary["files"][0]["id"]);
            Assert.Equal("single.pdf", (string)summary["files"][0]["name"]);
            Assert.Equal(new[] { "a@example.com" }, summary["reviewers"].Values<string>());
            Assert.Equal("Please review", (string)summary["subject"]);
            Assert.Equal("See page 3", (string)summary["message"]);
        }

        [Theory]
        [InlineData(".pdf")]
        [InlineData("pdf")]
        [InlineData(".PDF")]
        public void MimeTypeOfPdf(string extension)
        {
            // The three cases expect the leading dot to be optional and letter case to be ignored.
            Assert.Equal("application/pdf", DocCloudOperations.GetMimeTypeS(extension));
        }

        [Fact]
        public void LogoutEndsTheToken()
        {
            string token = SignIn();

            Assert.Equal(HttpStatusCode.OK, DocCloudOperations.Logout(token));
            Assert.NotEqual(HttpStatusCode.OK, DocCloudOperations.Logout(token));
        }

        private static void SignInInThisDomain()
        {
            // SetData stores the result in that domain's data, where the outer test reads it back
            // with GetData.
            AppDomain.CurrentDomain.SetData("token", DocCloudOperations.GetAccessToken(true, null));
        }

        [Fact]
        public void SignInWithAnUnknownClientGivesNull()
        {
            // A domain of its own reads the same settings with a client secret the stub doesn't know.
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            string config = Path.Combine(Path.GetTempPath(), "unknown-client.config");
            File.WriteAllText(config, File.ReadAllText(setup.ConfigurationFile).Replace(Globals.IMS.Prod.ClientSecret, "not-the-secret"));
            // Sharing ApplicationBase lets the new domain load the same assemblies, while its
            // Globals reads the altered configuration.
            AppDomain domain = AppDomain.CreateDomain("unknown client", null, new AppDomainSetup { ApplicationBase = setup.ApplicationBase, ConfigurationFile = config });
            domain.DoCallBack(SignInInThisDomain);

            Assert.Null(domain.GetData("token"));
            // GetData must come before Unload, because calls into an unloaded domain throw.
            AppDomain.Unload(domain);
        }

        [Fact]
        public void SiteCheckWithAnUnknownTokenGivesEmpty()
        {
            Assert.Equal("", DocCloudOperations.GetAccessToken(false, "unknown-token"));
        }

        [Fact]
        public void UnknownFileIsNeitherSentForReviewNorDownloaded()
        {
            string token = SignIn();
            DocCloudOperations.SetApiProvider(ApiProvider.DCAPI);

            Assert.Null(DocCloudOperations.SendForReview("unknown-file", "a@example.com", "Please review", "See page 3", token, null));
            Assert.False(DocCloudOperations.BHAPI.DownloadFile(Path.Combine(Path.GetTempPath(), "unknown.pdf"), "unknown-file", token));
        }

        [Fact]
        public void MimeTypeOfNullThrowsAndOfAnUnknownExtensionFallsBack()
        {
            // Null must throw, while an empty string and an unknown extension both fall back to
            // application/octet-stream.
            Assert.Throws<ArgumentNullException>(() => DocCloudOperations.GetMimeTypeS(null));
            Assert.Equal("application/octet-stream", DocCloudOperations.GetMimeTypeS(".unknown"));
            Assert.Equal("application/octet-stream", DocCloudOperations.GetMimeTypeS(""));
        }
    }
}
