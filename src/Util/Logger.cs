/*
 * Keeps every log entry of level Info and above in memory from the first call, since AppFolders
 * logs before the folders are known; Trace and Debug entries are left out. Once AppFolders hands
 * over the logs folder, the entries so far and every later one are also written to a log file
 * there. The whole text can be shown or sent as a crash report.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ImmerseLib.Util
{
    public static class Logger
    {
        private const string logFileName = "ImmersEd.log";

        private static string crashReportURL = "http://updates.example/immersed_files/crashreport";

        private static readonly object sync = new object();
        private static readonly StringBuilder logText = new StringBuilder();
        private static StreamWriter logFile;

        public static void Log(LogLevel level, string message)
        {
            Log(level, LogCategory.General, message);
        }

        public static void Log(LogLevel level, LogCategory category, string message)
        {
            if (level < LogLevel.Info)
            {
                return;
            }
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, category, message);
            lock (sync)
            {
                logText.AppendLine(entry);
                if (logFile != null)
                {
                    logFile.WriteLine(entry);
                }
            }
        }

        public static void LogException(LogLevel level, Exception exception)
        {
            Log(level, exception.ToString());
        }

        /// <summary>
        /// Opens the log file in the given folder and writes the entries logged so far to it.
        /// </summary>
        public static void SetLogDirectory(string directory)
        {
            lock (sync)
            {
                logFile = new StreamWriter(new FileStream(Path.Combine(directory, logFileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                logFile.AutoFlush = true;
                logFile.Write(logText.ToString());
            }
        }

        public static string GetLogText()
        {
            lock (sync)
            {
                return logText.ToString();
            }
        }

        /// <summary>
        /// Posts the log text as a crash report. A failure is swallowed, since a report that can't
        /// be sent is no reason to fail again.
        /// </summary>
        public static void SendLogToServer()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.UploadString(crashReportURL, GetLogText());
                }
            }
            catch { }
        }
    }
}
