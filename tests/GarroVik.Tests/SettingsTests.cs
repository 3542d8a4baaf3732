using System;
using System.IO;
using System.Linq;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The settings (AirConfig over its property-list file), written by one launch and read by the next:
    /// each "launch" is a new AirConfig that loads the file and runs Initial, as AppDelegate does at start.
    /// </summary>
    public class SettingsTests
    {
        static string SettingsFile => Path.Combine(Folder.DocumentFolder, string.Format("GarroVik-Cast{0}.plist", Common.IsDebug ? "_Debug" : ""));

        internal static AirConfig Launch()
        {
            var config = new AirConfig();
            config.Initial();
            return config;
        }

        [Fact]
        public void SettingsChangedInOneLaunchAreReadBackByTheNext()
        {
            File.Delete(SettingsFile);
            var first = Launch();
            first.ImagePreset = 2;
            first.SetTrustCastDevice("phone-1", "1");
            // As the sign-in stores the account and the tokens the server returned.
            first.UserAccount = "o'neil@example.com";
            first.MainToken.Parse(JsonParser.ParseString("{\"utoken\":\"tok'1\",\"utoken_expired\":3600,\"urefresh_token\":\"ref-1\"}"));
            first.SaveSetting();

            var text = File.ReadAllText(SettingsFile);
            Assert.Contains("<plist", text);
            Assert.DoesNotContain("o'neil", text); // the account and tokens are kept encrypted
            Assert.DoesNotContain("tok'1", text);

            var next = Launch();
            Assert.False(next.IsFirstRun);
            Assert.Equal(2, next.ImagePreset);
            Assert.True(next.IsTrustDevice("phone-1"));
            Assert.False(next.IsTrustDevice("phone-2"));
            Assert.Equal("o'neil@example.com", next.UserAccount);
            Assert.True(next.MainToken.IsValid); // what the automatic sign-in at launch needs
            Assert.Equal("tok'1", next.MainToken.Token);
            Assert.Equal("ref-1", next.MainToken.RefreshToken);
            Assert.Equal(3600, next.MainToken.TokenExpired);
            Assert.Equal(first.MainToken.LastTokenTime, next.MainToken.LastTokenTime);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n\t<key>FirstStartup</key>\n\t<string>0</str")]
        public void AMissingOrDamagedFileStartsAsAFirstRunAndIsRewritten(string content)
        {
            File.Delete(SettingsFile);
            if (content != null)
            {
                File.WriteAllText(SettingsFile, content);
            }

            var first = Launch();
            Assert.True(first.IsFirstRun);
            Assert.True(first.AutoLogin);
            Assert.Equal(((int)KeyCodeString.F1).ToString(), first.HomeHotKey);

            var next = Launch();
            Assert.False(next.IsFirstRun);
            Assert.True(next.AutoLogin);
        }

        [Fact]
        public void ShareCodeHistoryKeepsTheLatestNineNewestFirst()
        {
            File.Delete(SettingsFile);
            var first = Launch();
            for (int i = 1; i <= 10; i++)
            {
                first.WriteShareCode("code" + i, "name" + i, "device" + i);
            }
            first.WriteShareCode("code5", "Tom & Jerry's <Mac>", "device5");

            var history = Launch().GetShareCodes();
            Assert.Equal(new[] { "code5", "code10", "code9", "code8", "code7", "code6", "code4", "code3", "code2" }, history.Select(h => h.ShareCode));
            Assert.Equal("Tom & Jerry's <Mac>", history[0].Name);
            Assert.Equal("device5", history[0].DeviceId);
        }
    }
}
