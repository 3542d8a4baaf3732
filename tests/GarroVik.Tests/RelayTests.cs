using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using AppKit;
using Newtonsoft.Json.Linq;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The cloud stand-in's push channel and device-pipe relay with the program at their other end. The tests play the
    /// account's other Mac (the stand-in's sign-in call); the phone and the receiving Mac of CastTests and ShareTests
    /// use its call and pipe key. The program's side runs as in AccountTests, on a thread that is its main thread.
    /// </summary>
    public class RelayTests
    {
        // Through http_proxy, as the program's own calls go.
        static readonly HttpClient Cloud = new HttpClient();

        // A call as the program makes it: q is the JSON, DES-encrypted and hex; the reply may be sealed so too.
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
                Assert.StartsWith(why.LocalString().Split('{')[0], AccountTests.Outlet<NSTextView>(knockout, "txtContent").Value);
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

        // The pipe body key, which both ends derive: characters picked from the cast key and the source's unique id, XORed.
        internal static byte[] BodyKey(string rsKey, string sourceId)
        {
            Func<string, int, byte[]> pick = (s, n) => Convert.FromHexString(new string(Enumerable.Range(0, n).Select(i => s[i * (s.Length / n) + i % (s.Length / n)]).ToArray()));
            var salt = pick(sourceId, 8);
            return pick(rsKey, 16).Select((b, i) => (byte)(b ^ salt[i % salt.Length])).ToArray();
        }
    }
}
