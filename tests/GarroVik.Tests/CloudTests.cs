using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using AppKit;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The program's cloud calls, through its own classes, answered by the cloud stand-in (TestCloud).
    /// </summary>
    public class CloudTests
    {
        static void waitFor(Func<bool> done, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < until)
            {
                Thread.Sleep(20);
            }
            Assert.True(done(), what);
        }

        [Theory]
        [InlineData(TestCloud.TryMail, TestCloud.TryPassword, AirMsgType.UserLoginSuccess)]
        [InlineData(TestCloud.TryMail, "not-the-password", AirMsgType.UserLoginPasswordIsNotCorrect)]
        [InlineData("nobody@garrovik.test", TestCloud.TryPassword, AirMsgType.UserLoginAccountDoesnotExist)]
        public void SignInIsAcceptedWithTheAccountsPasswordAndRefusedOtherwise(string mail, string password, AirMsgType expected)
        {
            var socket = AirSocket.Shares;
            var results = new ConcurrentQueue<AirMsgType>();
            EventHandler<AirEventArgs> handler = (sender, e) => results.Enqueue(e.Type);
            socket.LoginCallBack += handler;
            try
            {
                socket.Login(mail, password, false, false);

                Assert.True(results.TryPeek(out var result));
                Assert.Equal(expected, result);
                if (expected == AirMsgType.UserLoginSuccess)
                {
                    // The session and tokens the stand-in issued are the ones the program keeps, and the account is unpaid.
                    var session = TestCloud.State.SessionByToken(AirConfig.Shares.MainToken.Token);
                    Assert.NotNull(session);
                    Assert.Equal(session.RefreshToken, AirConfig.Shares.MainToken.RefreshToken);
                    Assert.Equal(session.Id, socket.SessionToken);
                    Assert.Equal(session.DeviceId, socket.DeviceID);
                    Assert.Equal(TestCloud.State.FindAccount(mail).Id, socket.User.AccountId);
                    Assert.False(socket.User.IsVip);
                }
            }
            finally
            {
                socket.LoginCallBack -= handler;
                // The sign-in's push socket first answers: a sign-out disposing it while it connects ends the process.
                SpinWait.SpinUntil(() => socket.PushConnectState != AirPushConnectState.Connecting, TimeSpan.FromSeconds(10));
                socket.Logout(false);
            }
        }

        [Fact]
        public void TheShareCodeThisMacShowsIsIssuedAndFoundAgainByTheCheck()
        {
            var socket = AirSocket.Shares;
            var issued = new ManualResetEventSlim();
            socket.RefreshShareCode(false, (sender, e) => issued.Set());
            Assert.True(issued.Wait(TimeSpan.FromSeconds(20)), "no share code");
            var code = socket.CastClient.TargetID;
            Assert.Matches("^[1-9][0-9]{8}$", code);
            var record = TestCloud.State.ShareCodes[code];
            Assert.Equal(record.Token, socket.CastClient.ShareToken);
            Assert.Equal(socket.CastClient.DeviceID, record.SourceUniqueId);

            // Sharing this Mac's screen to that code, once its source pipe is on the relay: the check finds the Mac that
            // shows it; a code nobody shows is refused.
            waitFor(() => TestCloud.State.Sources.ContainsKey(code), "no source pipe");
            var failed = new ConcurrentDictionary<AirDevice, int>();
            EventHandler<AirEventArgs> handler = (sender, e) =>
            {
                if (e.Type == AirMsgType.ShareDesktop_Fail)
                {
                    failed[e.Device] = (int)e.Value;
                }
            };
            socket.CallBack += handler;
            AirDevice node = null;
            try
            {
                node = socket.ShareDesktop(code, DateTimeHelper.CurrentUnixMilliseconds);
                waitFor(() => socket.CastDevices.Contains(node) || failed.ContainsKey(node), "no answer to the check");
                Assert.False(failed.ContainsKey(node));
                Assert.Equal(record.SourceUniqueId, node.DeviceID);
                var cast = TestCloud.State.NodeCasts[node.RS_Key];
                Assert.Equal(code, cast.Code);
                Assert.Equal(cast.Token, node.ShareToken);

                var wrong = socket.ShareDesktop("000000000", DateTimeHelper.CurrentUnixMilliseconds);
                waitFor(() => failed.ContainsKey(wrong), "a code nobody shows was not refused");
                Assert.Equal(-3, failed[wrong]);
            }
            finally
            {
                socket.CallBack -= handler;
                socket.RemoveCastDevice(node);
            }
        }

        [Fact]
        public void TheUpdateCheckReadsOnlyANewerReleaseIntoAirSoftUpdateArgs()
        {
            // The reply reaches AirSoftUpdateArgs in the update window's controller, which the app delegate holds.
            if (AppDelegate.Shares == null)
            {
                NSApplication.SharedApplication.Delegate = new AppDelegate();
            }
            var argsField = typeof(UpdateSoftController).GetField("_args", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<AirSoftUpdateArgs> check = () =>
            {
                var done = new ManualResetEventSlim();
                AirHelper.CheckSoftUpdate(false, null, true, false, () => done.Set());
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no answer to the update check");
                var controller = AppDelegate.Shares.UpdateSoftController;
                return controller == null ? null : (AirSoftUpdateArgs)argsField.GetValue(controller);
            };
            var current = Common.GetVersionNumber();
            var file = RandomNumberGenerator.GetBytes(3000);
            try
            {
                TestCloud.State.AddRelease("1.0.0", current, new byte[] { 1, 2, 3 });
                Assert.Null(check());

                TestCloud.State.AddRelease("9.9.0", current + 10, file);
                var args = check();
                Assert.NotNull(args);
                Assert.Equal("9.9.0", args.NewVersion);
                Assert.Equal(current + 10, args.InnerVersion);
                Assert.Equal(Common.GetSoftVersion(), args.CurrentVersion);
                Assert.Equal(Convert.ToHexString(MD5.HashData(file)).ToLowerInvariant(), args.HashCode);
                var download = Path.Combine(TestHome.Path, "update-" + Guid.NewGuid().ToString("N"));
                Assert.True(WebHelper.Shares.DownloadFileForSync(args.FileDownloadUrl, download));
                Assert.Equal(file, File.ReadAllBytes(download));
            }
            finally
            {
                TestCloud.State.Releases.Clear();
            }
        }
    }
}
