using System;
using GarroVik;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Replies parsed the way the program parses them and read with its typed getters
    /// (LocalizationExtensions), messages it writes read back, and the time stamps they carry
    /// (DateTimeHelper).
    /// </summary>
    public class JsonTests
    {
        /// <summary>
        /// The push server's client settings (AirSocket.recvConfig → AirPushConfig.Convert): numbers
        /// come as numbers or as text; a zero or null keeps the default where the program says so,
        /// and reconnect_max_num takes a zero as given.
        /// </summary>
        [Theory]
        [InlineData("{\"connecting_timeout\":45,\"heartbeat_interval\":120,\"reconnect_max_num\":3}", 45, 120, 3)]
        [InlineData("{\"connecting_timeout\":\"45\",\"heartbeat_interval\":\"120\",\"reconnect_max_num\":\"3\"}", 45, 120, 3)]
        [InlineData("{\"connecting_timeout\":0,\"heartbeat_interval\":null,\"reconnect_max_num\":0}", 30, 300, 0)]
        public void PushSettingsAreReadFromTheServersReply(string body, int timeout, int heartbeat, int reconnectMax)
        {
            var reply = JsonParser.ParseString("{\"ptype\":\"pushclient_config\",\"body\":" + body + "}");

            var config = AirPushConfig.Convert(reply);

            Assert.Equal(timeout, config.ConnectingTimeout);
            Assert.Equal(heartbeat, config.PingInterval);
            Assert.Equal(reconnectMax, config.CnnMax);
        }

        /// <summary>
        /// Every statistics and cloud post is judged by JSonHelper.IsStatSuccess: only a code of 1
        /// (or true) is a success; a reply that is empty, cut short, not an object or an error page
        /// is a failure, not an exception.
        /// </summary>
        [Theory]
        [InlineData("{\"code\":1,\"msg\":\"ok\"}", true)]
        [InlineData("{\"code\":true}", true)]
        [InlineData("{\"code\":0,\"msg\":\"denied\"}", false)]
        [InlineData("{\"msg\":\"no code\"}", false)]
        [InlineData("{\"code\":1", false)]
        [InlineData("[{\"code\":1}]", false)]
        [InlineData("<html>502 Bad Gateway</html>", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void StatReplyIsASuccessOnlyWithCodeOne(string reply, bool success)
        {
            Assert.Equal(success, JSonHelper.IsStatSuccess(reply));
        }

        /// <summary>
        /// A message the program writes (JsonObject + ToSaveString, as AirNotify's encrypted link
        /// parameters and the feedback list are written) is parsed back with every value intact: text
        /// with quotes, back-slashes, line breaks, control and non-Latin characters, long ids and
        /// millisecond time stamps, booleans, nested objects and arrays; a nested object read as text
        /// parses again (AirSocket.recvDevInfo).
        /// </summary>
        [Fact]
        public void MessageWrittenByTheProgramIsReadBackWhole()
        {
            const string text = "say \"hi\" \\ C:\\tmp\r\n\ttab \u0001 日本語 🎉 </script>";
            var sent = new DateTime(2024, 3, 5, 14, 30, 15, 250, DateTimeKind.Local);
            var message = new JsonObject();
            message.Add("nickname", text);
            message.Add("account_id", 123456789012L);
            message.Add("t", DateTimeHelper.ToUnixMilliseconds(sent));
            message.Add("ratio", 0.75);
            message.Add("vip", true);
            message.Add("empty", (string)null);
            var result = new JsonObject();
            result.Add("name", "Pixel 8");
            var list = new JsonArray { new JsonString("a"), new JsonNumber(2L), JsonBoolean.False };
            result.Add("list", list);
            message.Add("result", result);

            var read = JsonParser.ParseString(message.ToSaveString());

            Assert.Equal(text, read.GetString("nickname"));
            Assert.Equal(123456789012L, read.GetLong("account_id"));
            Assert.Equal(sent, DateTimeHelper.ToLocaltimeFromMilliseconds(read.GetLong("t")));
            Assert.Equal(0.75, read.GetDouble("ratio"));
            Assert.True(read.GetBool("vip"));
            Assert.Equal("", read.GetString("empty"));
            var again = JsonParser.ParseString(read.GetString("result"));
            Assert.Equal("Pixel 8", again.GetString("name"));
            var items = again.GetArray("list");
            Assert.Equal(3, items.Count);
            Assert.Equal("a", items[0].ToString());
            Assert.Equal(2, items[1].ToInt());
            Assert.False(((JsonBoolean)items[2]).Value);
        }

        /// <summary>
        /// A phone's notification (AirNotify.Convert) is read with its fields, its time given in
        /// seconds or in milliseconds, and its app info, a JSON text inside the JSON in the form
        /// AppInfo.ToString writes it for the notification database; one with neither title nor
        /// content is dropped.
        /// </summary>
        [Theory]
        [InlineData(1709649015L, "Lunch?", "See you at noon")]
        [InlineData(1709649015250L, "Lunch?", "")]
        [InlineData(1709649015L, "", "")]
        public void PhoneNotificationIsRead(long time, string title, string content)
        {
            var appInfo = new AppInfo
            {
                Name = "Messages",
                Date = new DateTime(2024, 1, 2, 3, 4, 5, 678, DateTimeKind.Local),
                Size = "12 MB",
                Ver = "8.1"
            };
            var dict = new JsonObject();
            dict.Add("nid", 9876543210L);
            dict.Add("apkid", "com.example.messages");
            dict.Add("title", title);
            dict.Add("content", content);
            dict.Add("quick_reply", 1L);
            dict.Add("time", time);
            dict.Add("appinfo", appInfo.ToString());
            dict.Add("actionTitles", new JsonArray { new JsonString("Reply"), new JsonNumber(1L), new JsonString("Mark read") });

            var notify = AirNotify.Convert(null, JsonParser.ParseString(dict.ToSaveString()));

            if (title == "" && content == "")
            {
                Assert.Null(notify);
                return;
            }
            Assert.Equal(9876543210L, notify.NID);
            Assert.Equal("com.example.messages", notify.ApkID);
            Assert.Equal(title, notify.Title);
            Assert.Equal(content, notify.Content);
            Assert.True(notify.IsReply);
            var expected = DateTimeOffset.FromUnixTimeMilliseconds(time < 10000000000L ? time * 1000 : time).LocalDateTime;
            Assert.Equal(expected, notify.Date);
            Assert.Equal("Messages", notify.AppInfo.Name);
            Assert.Equal(appInfo.Date, notify.AppInfo.Date);
            Assert.Equal("8.1", notify.AppInfo.Ver);
            Assert.Equal(new[] { "Reply", "Mark read" }, notify.Actions.ConvertAll(a => a.Text));
        }
    }
}
