/*
 * Checks that Logger keeps entries logged before SetLogDirectory, writes every later entry to a
 * log file in that folder with its level and category, and leaves out Trace entries.
 */
using System.IO;
using ImmerseLib.Util;
using Xunit;

namespace ImmerseLib.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void EntriesLoggedBeforeTheFolderIsKnownReachTheLogFile()
        {
            // A fresh random folder, so the log file is the only file in it.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);

            Logger.Log(LogLevel.Info, "logged before the folder");
            Logger.SetLogDirectory(folder);
            Logger.Log(LogLevel.Warn, LogCategory.IO, "logged after the folder");
            // Trace is below the level that is kept, so this entry reaches neither the log text
            // nor the file.
            Logger.Log(LogLevel.Trace, "key pressed");

            Assert.Contains("logged before the folder", Logger.GetLogText());
            Assert.DoesNotContain("key pressed", Logger.GetLogText());
            string file = Directory.GetFiles(folder)[0];
            // FileShare.ReadWrite lets the read succeed while the log file may still be open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string text = reader.ReadToEnd();
                Assert.Contains("logged before the folder", text);
                Assert.Contains("Warn IO: logged after the folder", text);
                Assert.DoesNotContain("key pressed", text);
            }
        }
    }
}
