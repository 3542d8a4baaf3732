using System;
using System.IO;
using GarroVik;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The folders the program writes to: the logs folder (made again when missing, pruned at
    /// launch) and the user's folders for screenshots and received files.
    /// </summary>
    public class FolderTests
    {
        static string readShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// With the logs folder gone (cleared by the user, or a new day), the next log line makes the
        /// folder and today's file again and lands in it, with account words hidden.
        /// </summary>
        [Fact]
        public void LogLineRecreatesAMissingLogsFolder()
        {
            Log.Information("LogLineRecreatesAMissingLogsFolder warm-up");
            var folder = Folder.LogsFolder;
            Directory.Delete(folder, true);

            Log.Information("sign in: password for account {0} accepted", "test-run");

            var file = Log.DefaultLogFile;
            Assert.Equal(folder, Path.GetDirectoryName(file));
            Assert.True(File.Exists(file));
            var text = readShared(file);
            Assert.Contains("sign in: p? for a? \"test-run\" accepted", text);
            Assert.DoesNotContain("password", text);
        }

        /// <summary>
        /// At launch (AppDelegate.deleteHistory) every log family is pruned by the date in its
        /// name: files older than seven days go, newer ones stay.
        /// </summary>
        [Theory]
        [InlineData("Log{0}.log")]
        [InlineData("Stream{0}.log")]
        [InlineData("AirPlay{0}.log")]
        [InlineData("streaming.log.{0}.txt")]
        [InlineData("casting_{0}_143538_406")]
        [InlineData("liver.log.{0}.txt")]
        public void OldLogsArePrunedAtLaunch(string pattern)
        {
            var folder = Folder.LogsFolder;
            var old = Path.Combine(folder, string.Format(pattern, DateTime.Now.AddDays(-10).ToString("yyyyMMdd")));
            var recent = Path.Combine(folder, string.Format(pattern, DateTime.Now.AddDays(-2).ToString("yyyyMMdd")));
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");

            Log.DeleteHistoryLog(DateTime.Now.AddDays(-7).ToString("yyyyMMdd").ToInt32());

            Assert.False(File.Exists(old), Path.GetFileName(old) + " was kept");
            Assert.True(File.Exists(recent), Path.GetFileName(recent) + " was deleted");
            File.Delete(recent);
        }

        /// <summary>
        /// The folder chosen for screenshots or received files is made when missing; one that cannot
        /// be made falls back to the user's Documents folder.
        /// </summary>
        [Theory]
        [InlineData("ScreenshotPath", true)]
        [InlineData("ScreenshotPath", false)]
        [InlineData("ReceivedFilePath", true)]
        [InlineData("ReceivedFilePath", false)]
        public void ChosenFolderIsMadeOrFallsBackToDocuments(string setting, bool usable)
        {
            var config = AirConfig.Shares;
            var root = Path.Combine(TestHome.Path, "chosen-" + Guid.NewGuid().ToString("N"));
            var chosen = Path.Combine(root, "GarroVik Screens");
            if (!usable)
            {
                // A plain file stands where the folder's parent should be.
                File.WriteAllText(root, "");
            }
            Func<string> read = setting == "ScreenshotPath" ? () => config.ScreenshotPath : () => config.ReceivedFilePath;
            Action<string> write = setting == "ScreenshotPath" ? v => config.ScreenshotPath = v : v => config.ReceivedFilePath = v;
            write("");
            config.Write(setting, chosen);

            try
            {
                var path = read();

                Assert.Equal(usable ? chosen : Folder.DocFolder, path);
                Assert.True(Directory.Exists(path));
            }
            finally
            {
                write("");
            }
        }
    }
}
