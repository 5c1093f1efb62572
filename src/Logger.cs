using System;
using System.IO;

namespace SharePointOnlineConnector
{
    /// <summary>
    /// Appends the library's log lines to PDFReview.log in the temp folder.
    /// </summary>
    public static class Logger
    {
        private static readonly string logPath = Path.Combine(Path.GetTempPath(), "PDFReview.log");

        public static void WriteStringLog(string message)
        {
            File.AppendAllText(logPath, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
        }

        public static void ErrorRoutine(Exception e, bool showMessage)
        {
            WriteStringLog("Error: " + e);
        }
    }
}
