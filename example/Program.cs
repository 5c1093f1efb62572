/*
 * Runs the library's sign-in, site check, upload, review, download, mime-type and sign-out calls
 * once, printing each result. If the first argument parses as an ApiProvider, it is used and
 * dropped from args; otherwise the provider is DCAPI. After that, args[0] is the file and the
 * remaining arguments are reviewer addresses. Provider and environment are set, and InitBaseURIs
 * gets the token, before any upload or review call.
 */
using System;
using System.IO;
using System.Linq;
using PDFReview;

namespace Example
{
    /// <summary>
    /// Signs in, checks the site, uploads FILE, sends it for review, downloads it again, prints its
    /// mime type and signs out. Usage: Example.exe [BHAPI|DCAPI] FILE EMAIL [EMAIL...]
    /// </summary>
    public static class Program
    {
        static void Main(string[] args)
        {
            ApiProvider provider;
            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "1"
            // selects DCAPI and is dropped. With no arguments at all, args[0] throws
            // IndexOutOfRangeException.
            if (Enum.TryParse(args[0], out provider))
                args = args.Skip(1).ToArray();
            else
                provider = ApiProvider.DCAPI;
            string file = Path.GetFullPath(args[0]);

            DocCloudOperations.SetApiProvider(provider);
            DocCloudOperations.SetEnvironment(Env.Prod);
            string token = DocCloudOperations.GetAccessToken(true, null);
            Console.WriteLine("Token: " + token);
            Console.WriteLine("Site id: " + DocCloudOperations.GetAccessToken(false, token));
            DocCloudOperations.InitBaseURIs(token);

            // Upload and download go through the BHAPI nested type whatever provider was parsed
            // above.
            string assetID = DocCloudOperations.BHAPI.UploadFile(file, "root", token);
            Console.WriteLine("Asset id: " + assetID);
            // Reviewers are every argument after the file; with none, an empty array is passed.
            Console.WriteLine("Review (" + provider + "): " + DocCloudOperations.SendForReview(assetID, args.Skip(1).ToArray(), "Please review", "See the first page", token, null));

            // For C:\docs\a.pdf this gives C:\docs\a.downloaded.pdf, so the original is never
            // overwritten.
            string copy = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".downloaded" + Path.GetExtension(file));
            bool downloaded = DocCloudOperations.BHAPI.DownloadFile(copy, assetID, token);
            // The && short-circuits, so the copy is read only when the download reported success.
            Console.WriteLine("Downloaded: " + downloaded + " to " + copy + ", same bytes: " + (downloaded && File.ReadAllBytes(copy).SequenceEqual(File.ReadAllBytes(file))));
            Console.WriteLine("Mime type: " + DocCloudOperations.GetMimeTypeS(Path.GetExtension(file)));
            Console.WriteLine("Logout: " + DocCloudOperations.Logout(token));
        }
    }
}
