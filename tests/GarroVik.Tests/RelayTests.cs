using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Newtonsoft.Json.Linq;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The cloud stand-in's push channel and device-pipe relay with the program at their other end. The tests play the
    /// account's other Mac (the stand-in's sign-in call) and a phone (a WebSocket client of the relay); the program's
    /// side runs as in AccountTests, on a thread that is its main thread.
    /// </summary>
    public class RelayTests
    {
        // Through http_proxy, as the program's own calls go.
        static readonly HttpClient Cloud = new HttpClient();

        // A call as the program makes it: q is the JSON, DES-encrypted and hex (cloud.md §0.4); the reply may be sealed so too.
        internal static JObject Call(string url, JObject q, bool post)
        {
            var hex = AirHelper.GetEncryptString(q.ToString(), Common.Get_Persion_Key);
            var reply = post ? Cloud.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { ["q"] = hex })).Result
                : Cloud.GetAsync(url + "?q=" + hex).Result;
            return JObject.Parse(AirHelper.GetDecryptString(reply.Content.ReadAsStringAsync().Result, Common.Get_Persion_Key));
        }

        // Signed in with the stand-in, and subscribed to its push channel (the program starts it after sign-in).
        static AirSocket SignInWithTheCloud()
        {
            var socket = AirSocket.Shares;
            socket.Login(TestCloud.TryMail, TestCloud.TryPassword, false, false);
            Assert.True(socket.IsValid(), "not signed in");
            AccountTests.PushAnswered();
            Assert.True(AccountTests.Turn(() => TestCloud.State.Pushes.Values.Any(s => s.Id == socket.SessionToken)), "no push channel");
            return socket;
        }

        [Theory]
        [InlineData(true, "Cast_KickOut_Text")]
        [InlineData(false, "KickOut_PasswordChanged")]
        public void ASignInFromAnotherMacOrAPasswordChangeKnocksTheProgramOut(bool signInElsewhere, string why)
        {
            AccountTests.AsTheProgram(() =>
            {
                var socket = SignInWithTheCloud();
                try
                {
                    if (signInElsewhere)
                    {
                        var other = new JObject { ["mail"] = TestCloud.TryMail, ["pwd"] = TestCloud.TryPassword, ["unique_id"] = "another-mac", ["mac"] = "0A1B2C3D4E5F" };
                        Assert.Equal(1, (int)Call("http://uct.devicehub.example/20_12_30/account/login", other, true)["code"]);
                    }
                    else
                    {
                        TestCloud.State.ChangePassword(TestCloud.TryMail, "changed-elsewhere");
                    }
                    Assert.True(AccountTests.Turn(() => AccountTests.Shown<Knockout>() != null), "no knock-out");
                }
                finally
                {
                    TestCloud.State.ChangePassword(TestCloud.TryMail, TestCloud.TryPassword);
                }
                Assert.False(socket.IsValid());
                var knockout = (KnockoutController)AccountTests.Shown<Knockout>().WindowController;
                Assert.Equal(why, AccountTests.Outlet<NSTextView>(knockout, "txtContent").Value);
                AccountTests.Click(AccountTests.Outlet<NSButton>(knockout, "btnCancel"));
            });
        }

        // The push channel restarts (a sign-in again, a dropped socket) through a replacing ThreadManager.Add under its
        // thread's name: the new thread starts even while the old one still runs; the old one ends by itself.
        [Fact]
        public void AReplacingThreadStartsWhileTheOldOneStillRuns()
        {
            var release = new ManualResetEventSlim();
            var started = new ManualResetEventSlim();
            ThreadManager.Shares.Add("RelayTests.replace", () => release.Wait(), true);
            ThreadManager.Shares.Add("RelayTests.replace", () => started.Set(), true);
            Assert.True(started.Wait(TimeSpan.FromSeconds(5)));
            release.Set();
        }

        [Fact]
        public void AnAccountChangeReachesTheSignedInProgram()
        {
            AccountTests.AsTheProgram(() =>
            {
                var socket = SignInWithTheCloud();
                Assert.False(socket.User.IsVip);
                try
                {
                    TestCloud.State.MakePremium(TestCloud.TryMail, 30);
                    Assert.True(AccountTests.Turn(() => socket.User.IsVip), "the account's new record did not arrive");
                }
                finally
                {
                    TestCloud.State.MakePremium(TestCloud.TryMail, 0);
                    socket.Logout(false);
                }
            });
        }

        // The pipe body key of cloud.md §3.3: characters picked from the cast key and the source's unique id, XORed.
        internal static byte[] BodyKey(string rsKey, string sourceId)
        {
            Func<string, int, byte[]> pick = (s, n) => Convert.FromHexString(new string(Enumerable.Range(0, n).Select(i => s[i * (s.Length / n) + i % (s.Length / n)]).ToArray()));
            var salt = pick(sourceId, 8);
            return pick(rsKey, 16).Select((b, i) => (byte)(b ^ salt[i % salt.Length])).ToArray();
        }

        // The code this Mac shows, as the cast window asks for it (its source pipe on the relay); a phone checks the code,
        // joins the relay as a node and asks to cast: a phone of a paid account over the internet. The Mac's answers come
        // back on the phone's socket, their bodies sealed with the key.
        internal static ClientWebSocket PhoneAsksToCast(string uniqueId, out byte[] key, out JObject request)
        {
            var shown = false;
            AirSocket.Shares.RefreshShareCode(false, (s, e) => shown = true);
            var mac = AirSocket.Shares.CastClient;
            Assert.True(AccountTests.Turn(() => shown && TestCloud.State.Sources.ContainsKey(mac.TargetID)), "no source pipe");

            var data = Call("http://uct.devicehub.example/20_12_30/referral/check_share_code_exsits", new JObject { ["code"] = mac.TargetID, ["unique_id"] = uniqueId }, false)["data"];
            var rsKey = (string)data["cast_key"];
            key = BodyKey(rsKey, (string)data["unique_id"]);
            using var des = DES.Create();
            des.Key = key;
            var phone = new ClientWebSocket();
            phone.ConnectAsync(new Uri(string.Format("{0}/data?type=node&key={1}&rs_key={2}&token={3}", data["forward_url"]["wss"], mac.TargetID, rsKey, data["token"])), CancellationToken.None).Wait();
            request = new JObject
            {
                ["command"] = "remote_support/connect",
                ["pid"] = "1_" + rsKey,
                ["device_info"] = new JObject { ["name"] = "Phone", ["unique_id"] = uniqueId, ["device_type"] = 1, ["app_version"] = "100", ["manu"] = "Maker", ["model"] = "P1", ["use_wifi"] = 0, ["os_version"] = "14" },
                ["user_info"] = new JObject { ["account_id"] = "2002", ["isvip"] = 1 },
            };
            var body = Convert.ToHexString(des.EncryptCbc(Encoding.UTF8.GetBytes(request.ToString()), key, PaddingMode.PKCS7)).ToLowerInvariant();
            var frame = new JObject { ["from"] = "android", ["ptype"] = "share_request", ["bid"] = 1, ["etype"] = 4, ["rskey"] = rsKey, ["body"] = body };
            phone.SendAsync(Encoding.UTF8.GetBytes(frame.ToString()), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            return phone;
        }
    }
}
