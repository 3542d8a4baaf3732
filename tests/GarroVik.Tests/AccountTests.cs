using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The account jobs that need no cloud, through the program's own windows: sign-in window, sign-up and password
    /// links, sign out, knock-out, phone check, trial offer and the cast request tips. They use the AppDelegate the
    /// program's start leaves (StartTests runs first); each test runs on a thread that is the program's main thread
    /// while it lasts, and turns the main loop where the program posts work to it.
    /// </summary>
    public class AccountTests
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // A sign-in reply as the cloud gives it (cloud.md §1.1).
        const string LoginReply = "{\"code\":1,\"msg\":\"\",\"data\":{\"id\":\"1001\",\"mail\":\"user@example.com\",\"session\":\"s1\",\"device_id\":\"d1\","
            + "\"utoken\":\"tok1\",\"utoken_expired\":3600,\"urefresh_token\":\"r1\",\"urefresh_token_expired\":86400,\"country\":{\"en_key\":\"US\"}}}";

        static NSApplication App => NSApplication.SharedApplication;

        // The body runs on a thread that is the program's main thread while it lasts; a run without StartTests (which
        // runs first, see TestHome.cs) starts the program here through the same start.
        internal static void AsTheProgram(Action body)
        {
            if (AppDelegate.Shares == null)
            {
                new StartTests().StartsWithTheCastWindowAndExitEndsMain();
            }
            Exception error = null;
            var main = new Thread(() =>
            {
                NSApplication.Init();
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            main.Start();
            main.Join();
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        // The main loop turns, as between the user's clicks, until the state is reached or the time is up.
        internal static bool Turn(Func<bool> reached, double seconds = 10)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            var timer = NSTimer.CreateRepeatingScheduledTimer(0.02, t =>
            {
                if (reached() || DateTime.UtcNow > until)
                {
                    NSRunLoop.Main.Stop();
                }
            });
            NSRunLoop.Main.Run();
            timer.Invalidate();
            return reached();
        }

        // Signed in as the program's sign-in leaves it: the reply parsed as AirSocket.doLogin parses it, the user and
        // state it sets, "Switch account" enabled as on UserLoginSuccess, and the windows told to refresh.
        static void SignIn()
        {
            var signIn = AirSignIn.Convert(JsonParser.ParseString(LoginReply));
            AirSocket.Shares.User = signIn.User;
            AirSocket.Shares.SocketState = GarroVikStateEnum.Connected;
            AppDelegate.Shares.DisableSwitchAccount = false;
            AirSocket.Shares.OnCallBack(AirMsgType.RefreshUserInfo, "doGetTrialTask");
        }

        static void SignOut()
        {
            AirSocket.Shares.Logout(false);
        }

        internal static T Outlet<T>(object owner, string name)
        {
            return (T)owner.GetType().GetProperty(name, Members).GetValue(owner);
        }

        static object CallAppDelegate(string method, params object[] args)
        {
            return typeof(AppDelegate).GetMethod(method, Members).Invoke(AppDelegate.Shares, args);
        }

        internal static T Shown<T>() where T : NSWindow
        {
            return App.Windows.OfType<T>().FirstOrDefault(w => w.IsVisible);
        }

        internal static void Click(NSButton button)
        {
            button.PerformClick(button);
        }

        static NSButton SheetButton(NSWindow sheet, string title)
        {
            return sheet.ContentView.Subviews.OfType<NSButton>().Single(b => b.Title == title);
        }

        // What the workspace stand-in is asked to open, while the action runs and until the page is there.
        static string Opened(Action action, string page)
        {
            var before = Console.Error;
            var seen = new StringWriter();
            var error = TextWriter.Synchronized(seen);
            Func<string> text = () => { lock (error) return seen.ToString(); };
            Console.SetError(error);
            try
            {
                action();
                Turn(() => text().Contains(page));
            }
            finally
            {
                Console.SetError(before);
            }
            return string.Join("\n", text().Split('\n').Where(l => l.StartsWith("NSWorkspace: open URL ")));
        }

        static MainWindowController OpenSignInFromTheCastWindow()
        {
            var sign = AppDelegate.Shares.MainWindow;
            if (sign.IsWindowLoaded)
            {
                sign.Window.Close();
            }
            AppDelegate.Shares.ShowCastMainWindow(true);
            var cast = (CastMainController)Shown<CastMain>().WindowController;
            Outlet<NSImageView>(cast, "imgPerson").MouseDown(null);
            var login = Outlet<NSButton>(cast, "btnLogin");
            Assert.Equal(0, ((tbHanderButton)login).ActionCode);
            Click(login);
            Assert.True(sign.Window.IsVisible);
            return sign;
        }

        [Fact]
        public void LoginFromTheCastWindowStartsTheSignInCall()
        {
            AsTheProgram(() =>
            {
                SignOut();
                var sign = OpenSignInFromTheCastWindow();
                var started = false;
                EventHandler<AirEventArgs> start = (s, e) => started |= e.Type == AirMsgType.UserLoginStart;
                AirSocket.Shares.CallBack += start;
                try
                {
                    var login = Outlet<NSButton>(sign, "btnLogin");
                    Outlet<NSTextField>(sign, "txtAccount").StringValue = "user@example.com";
                    var pwd = Outlet<NSSecureTextField>(sign, "txtPwd");
                    pwd.StringValue = "secret123";
                    pwd.DidChange(null);
                    Click(login);

                    Assert.True(started);
                    Assert.Equal(AirTpType.Account, AirSocket.Shares.LoginTpType);
                    Assert.False(login.Enabled); // signing in
                    Turn(() => login.Enabled, 30); // no cloud here: the call fails and the window shows it
                }
                finally
                {
                    AirSocket.Shares.CallBack -= start;
                    sign.Window.Close();
                }
            });
        }

        [Fact]
        public void AnEmptyFieldOrABadAddressShowsTheProgramsTipAndNoSignIn()
        {
            AsTheProgram(() =>
            {
                SignOut();
                var sign = OpenSignInFromTheCastWindow();
                var started = false;
                EventHandler<AirEventArgs> start = (s, e) => started |= e.Type == AirMsgType.UserLoginStart;
                AirSocket.Shares.CallBack += start;
                try
                {
                    var login = Outlet<NSButton>(sign, "btnLogin");
                    var account = Outlet<NSTextField>(sign, "txtAccount");
                    var pwd = Outlet<NSSecureTextField>(sign, "txtPwd");
                    var tip = Outlet<NSTextField>(sign, "txtTip");
                    account.StringValue = "user@example.com";
                    Assert.False(login.Enabled); // no password: the button waits for one

                    pwd.StringValue = "secret123";
                    pwd.DidChange(null);
                    account.StringValue = "  ";
                    Click(login);
                    Assert.Equal(ResourcesHelper.GetString("Main_Signup_Email_Empty"), tip.StringValue);

                    account.StringValue = "user.example.com";
                    Click(login);
                    Assert.Equal(ResourcesHelper.GetString("Main_InvalidEmail"), tip.StringValue);

                    pwd.StringValue = "";
                    pwd.DidChange(null);
                    Assert.False(login.Enabled);
                    Assert.False(started);
                }
                finally
                {
                    AirSocket.Shares.CallBack -= start;
                    sign.Window.Close();
                }
            });
        }

        [Fact]
        public void SignUpAndForgotPasswordOpenTheirPages()
        {
            AsTheProgram(() =>
            {
                var sign = OpenSignInFromTheCastWindow();
                Assert.Contains("://www.devicehub.example/signup?", Opened(() => Click(Outlet<NSButton>(sign, "btnSignup")), "/signup"));
                Assert.Contains("://www.devicehub.example/forgetpwd?", Opened(() => Click(Outlet<NSButton>(sign, "btnForgotDetail")), "/forgetpwd"));
                sign.Window.Close();
            });
        }

        [Fact]
        public void SwitchAccountAsksFirstThenSignsOut()
        {
            AsTheProgram(() =>
            {
                SignIn();
                var item = App.MainMenu.ItemAt(0).Submenu.ItemAt(11);
                Assert.Equal("switchaccount", item.Identifier);
                Assert.True(item.Enabled);

                App.SendAction(item.Action, item.Target, item);
                var sheet = Shown<Alert>();
                Assert.Same(sheet, Shown<CastMain>().AttachedSheet);
                Click(SheetButton(sheet, "Common_Cancel".LocalString()));
                Assert.True(AirSocket.Shares.IsValid());
                Assert.Null(Shown<Alert>());

                App.SendAction(item.Action, item.Target, item);
                Click(SheetButton(Shown<Alert>(), "Common_OK2".LocalString()));
                Assert.False(AirSocket.Shares.IsValid());
                Assert.False(AirConfig.Shares.MainToken.IsValid);
                Assert.False(item.Enabled);
                Assert.Null(Shown<Alert>());
            });
        }

        [Fact]
        public void LogOutButtonOfTheCastWindowSignsOut()
        {
            AsTheProgram(() =>
            {
                SignIn();
                AppDelegate.Shares.ShowCastMainWindow(true);
                var cast = Shown<CastMain>();
                Outlet<NSImageView>(cast.WindowController, "imgPerson").MouseDown(null);
                var logout = Outlet<NSButton>(cast.WindowController, "btnLogout");
                Assert.False(logout.Hidden);
                Click(logout);
                Assert.NotNull(cast.AttachedSheet);
                Click(SheetButton(cast.AttachedSheet, "Common_OK2".LocalString()));
                Assert.False(AirSocket.Shares.IsValid());
                Assert.False(AirConfig.Shares.MainToken.IsValid);
            });
        }

        [Fact]
        public void KnockedOutTheUserSeesWhyAndCanSignInAgain()
        {
            AsTheProgram(() =>
            {
                AppDelegate.Shares.MainWindow.Window.Close();
                SignIn();
                AirSocket.Shares.OnCallbackForKnockout();
                Assert.False(AirSocket.Shares.IsValid());
                var knockout = (KnockoutController)Shown<Knockout>().WindowController;
                Assert.Equal("Cast_KickOut_Text", Outlet<NSTextView>(knockout, "txtContent").Value);

                Click(Outlet<NSButton>(knockout, "btnReLogin"));
                Assert.Null(Shown<Knockout>());
                Assert.True(AppDelegate.Shares.MainWindow.Window.IsVisible);
                AppDelegate.Shares.MainWindow.Window.Close();
            });
        }

        [Theory]
        [InlineData("OnCallbackForPwdChanged", "KickOut_PasswordChanged", true, 0)]
        [InlineData("OnCallbackForUnbind", "KickOut_Unbind", true, 0)]
        [InlineData("OnCallbackForJTokenKnockout", "Main_Signin_Expire", true, 0)]
        [InlineData("OnCallbackForViolationsAccount", "KnockOut_ViolationsAccount", false, 0)]
        [InlineData("OnCallbackForDeleteAccount", "Common_account_delete_tips", false, 3)]
        public void EachKnockOutSignsOutAndSaysWhy(string push, string text, bool canSignInAgain, int closedAs)
        {
            AsTheProgram(() =>
            {
                SignIn();
                typeof(AirSocket).GetMethod(push).Invoke(AirSocket.Shares, null);
                Assert.False(AirSocket.Shares.IsValid());
                var knockout = (KnockoutController)Shown<Knockout>()?.WindowController;
                Assert.NotNull(knockout);
                Assert.Equal(text, Outlet<NSTextView>(knockout, "txtContent").Value);
                Assert.Equal(canSignInAgain, !Outlet<NSButton>(knockout, "btnReLogin").Hidden);

                Click(Outlet<NSButton>(knockout, "btnCancel"));
                Assert.Equal(closedAs, knockout.CloseWindowMode);
                Assert.Null(Shown<Knockout>());
            });
        }

        [Fact]
        public void PhoneCheckWindowOpensTheVerifyPageAndChecksAgain()
        {
            AsTheProgram(() =>
            {
                SignIn();
                CallAppDelegate("showPhoneVerify");
                var verify = (PhoneVerifyController)Shown<PhoneVerify>().WindowController;
                Assert.Contains("://www.devicehub.example/shortmsg/api/phoneverify",
                    Opened(() => Click(Outlet<NSButton>(verify, "btnGotoValid")), "/phoneverify"));

                Click(Outlet<NSButton>(verify, "btnHadValid"));
                Assert.False(Outlet<NSProgressIndicator>(verify, "prgDone").Hidden); // checking with the cloud
                Assert.False(Outlet<NSButton>(verify, "btnHadValid").Enabled);

                Click(Outlet<NSButton>(verify, "btnClose"));
                Assert.True(verify.CancelPhoneVerify);
                Assert.Null(Shown<PhoneVerify>());
            });
        }

        static CastReceviceTipController ShowTrialOffer()
        {
            AirConfig.Shares.HasShowTrialAlert = false;
            CallAppDelegate("showGetTrialAlert", 7, CastReceviceTipController.OnceAgain_ShowType);
            return (CastReceviceTipController)Shown<CastReceviceTip>().WindowController;
        }

        [Fact]
        public void TrialOfferOpensTheTrialPage()
        {
            AsTheProgram(() =>
            {
                SignIn();
                var offer = ShowTrialOffer();
                Assert.Contains("://www.devicehub.example/cast-premium?",
                    Opened(() => Click(Outlet<NSButton>(offer, "btnRecevice")), "/cast-premium"));
                Assert.Null(Shown<CastReceviceTip>());
            });
        }

        [Fact]
        public void DontShowTheTrialOfferIsRememberedByTheNextLaunch()
        {
            AsTheProgram(() =>
            {
                SignIn();
                AirConfig.Shares.AlwaysShowTrialAlert = true;
                var offer = ShowTrialOffer();
                Click(Outlet<NSButton>(offer, "btnDontShow"));
                Assert.Null(Shown<CastReceviceTip>());

                var next = new AirConfig();
                next.Initial();
                Assert.False(next.AlwaysShowTrialAlert);
                AirConfig.Shares.AlwaysShowTrialAlert = true;
            });
        }

        [Theory]
        [InlineData(ShowCastTipEnum.Request, false, "btnAllow", ResponseCodeEnum.allowConnectRemoteDevice)]
        [InlineData(ShowCastTipEnum.Request, false, "btnRefused", ResponseCodeEnum.refusedConnect)]
        [InlineData(ShowCastTipEnum.Request, false, "close", ResponseCodeEnum.refusedConnect)]
        [InlineData(ShowCastTipEnum.Concurrent, true, "btnRefused", ResponseCodeEnum.none)]
        [InlineData(ShowCastTipEnum.Concurrent, true, "close", ResponseCodeEnum.concurrentConnect)]
        [InlineData(ShowCastTipEnum.NotLoginUser, false, "btnAllow", ResponseCodeEnum.login)]
        [InlineData(ShowCastTipEnum.FreeUser, true, "btnRefused", ResponseCodeEnum.upgrade)]
        [InlineData(ShowCastTipEnum.FreeCastPlay, true, "btnReceiveMember", ResponseCodeEnum.getTrial)]
        [InlineData(ShowCastTipEnum.NeedUpgrade, false, "close", ResponseCodeEnum.close)]
        public void CastRequestTipButtonsReturnTheCodesTheCallersRead(ShowCastTipEnum type, bool signedIn, string button, ResponseCodeEnum code)
        {
            AsTheProgram(() =>
            {
                if (signedIn)
                {
                    SignIn();
                }
                else
                {
                    SignOut();
                }
                var answers = new List<(ResponseCodeEnum code, int allow)>();
                var tip = new CastRequestTipController(new CastRequestTipEventArgs
                {
                    ShowTipType = type,
                    Message = "Cast_FeatureOnlyAirPlay_Text",
                    ShowTrialButton = true,
                    Action = (bySelf, c, allow) => answers.Add((c, allow)),
                });
                tip.ShowWindow(null);
                if (type == ShowCastTipEnum.Request)
                {
                    Click(Outlet<NSButton>(tip, "chkTrust"));
                }
                Click(button == "close" ? tip.Window.StandardWindowButton(NSWindowButton.CloseButton) : Outlet<NSButton>(tip, button));

                Assert.Equal(new[] { (code, type == ShowCastTipEnum.Request && button == "btnAllow" ? 1 : 0) }, answers);
                Assert.False(tip.Window.IsVisible);
            });
        }

        [Fact]
        public void GotItOfACastPlayPromptDoesNotOpenSignIn()
        {
            AsTheProgram(() =>
            {
                var sign = AppDelegate.Shares.MainWindow.Window;
                sign.Close();
                SignIn();
                Assert.False(AppDelegate.Shares.CanUseCastPlay(null, true)); // a free account
                var gotIt = Outlet<NSButton>(Shown<CastRequestTip>().WindowController, "btnAllow");
                Assert.Equal("Common_gotit_tip".LocalString(), gotIt.Title);
                Click(gotIt);
                Assert.False(sign.IsVisible);

                SignOut();
                AppDelegate.Shares.CanUseCastPlay(null, true);
                var signInButton = Outlet<NSButton>(Shown<CastRequestTip>().WindowController, "btnAllow");
                Assert.Equal("Common_signin".LocalString(), signInButton.Title);
                Click(signInButton);
                Assert.True(sign.IsVisible);
                sign.Close();
            });
        }
    }
}
