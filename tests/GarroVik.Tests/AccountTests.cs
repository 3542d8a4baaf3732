using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using Cloud;
using CoreGraphics;
using Foundation;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The account jobs through the program's own windows, against the cloud stand-in (TestCloud): sign-in, automatic
    /// sign-in, token refresh, sign-up and password links, sign out, knock-out, phone check, account popover, trial offer
    /// and the cast request tips. They use the AppDelegate the program's start leaves (StartTests runs first); each test
    /// runs on a thread that is the program's main thread while it lasts, and turns the main loop where the program posts
    /// work to it.
    /// </summary>
    public class AccountTests
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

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

        // Keys typed into the window, as the keyboard sends them (Return has key code 36).
        static void Type(NSWindow window, string keys)
        {
            foreach (var c in keys)
            {
                foreach (var type in new[] { NSEventType.KeyDown, NSEventType.KeyUp })
                {
                    window.SendEvent(NSEvent.KeyEvent(type, CGPoint.Empty, 0, 0, window.WindowNumber, null, c.ToString(), c.ToString(), false, (ushort)(c == '\r' ? 36 : 0)));
                }
            }
        }

        // The account and password typed into the sign-in window, Return in the password field; back when the stand-in's
        // answer has reached the window (its controls enabled again).
        static void TypeAndSignIn(MainWindowController sign, string mail, string password)
        {
            sign.Window.MakeFirstResponder(Outlet<NSTextField>(sign, "txtAccount"));
            Type(sign.Window, mail);
            sign.Window.MakeFirstResponder(Outlet<NSSecureTextField>(sign, "txtPwd"));
            Type(sign.Window, password + "\r");
            var login = Outlet<NSButton>(sign, "btnLogin");
            Assert.False(login.Enabled); // signing in
            Assert.True(Turn(() => login.Enabled), "no answer to the sign-in");
        }

        // Signed out, then the sign-in window opened from the cast window and the account typed in.
        static MainWindowController TypeAndSignIn(string mail, string password)
        {
            SignOut();
            var sign = OpenSignInFromTheCastWindow();
            TypeAndSignIn(sign, mail, password);
            return sign;
        }

        // Signed in with the stand-in's try account through the sign-in window.
        static void SignIn()
        {
            TypeAndSignIn(TestCloud.TryMail, TestCloud.TryPassword);
            Assert.True(AirSocket.Shares.IsValid());
            PushAnswered();
        }

        // A sign-in opens the push channel: back when it has answered. A sign-out while its socket still connects would
        // dispose it under WebSocket4Net's handshake, which ends the process. A connect that never answers has the channel
        // started again, as a sign-in starts it.
        internal static void PushAnswered()
        {
            Func<bool> answered = () => AirSocket.Shares.PushConnectState != AirPushConnectState.Connecting;
            if (!Turn(answered))
            {
                AirSocket.Shares.StartPushListen();
            }
            Assert.True(Turn(answered), "the push channel did not answer");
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

        // A click on the text's first link run, as AppKit hands it to the text view.
        internal static void ClickLink(NSTextView text)
        {
            for (nint i = 0; i < text.TextStorage.Length; i++)
            {
                var link = text.TextStorage.GetAttributes(i, out _).ObjectForKey(NSStringAttributeKey.Link);
                if (link != null)
                {
                    text.ClickedOnLink(link, (nuint)i);
                    return;
                }
            }
            Assert.Fail("no link in " + text.Value);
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

        // The account popover as the person button opens it, once the main loop has taken what the program posted
        // (a transient popover still shown is closed first, as a click elsewhere closes it).
        static CastMainController OpenAccountPopover()
        {
            Turn(() => true);
            AppDelegate.Shares.ShowCastMainWindow(true);
            var cast = (CastMainController)Shown<CastMain>().WindowController;
            ((NSPopover)typeof(CastMainController).GetField("_popoverUser", Members).GetValue(cast))?.Close();
            Outlet<NSImageView>(cast, "imgPerson").MouseDown(null);
            return cast;
        }

        static MainWindowController OpenSignInFromTheCastWindow()
        {
            var sign = AppDelegate.Shares.MainWindow;
            if (sign.IsWindowLoaded)
            {
                sign.Window.Close();
            }
            var login = Outlet<NSButton>(OpenAccountPopover(), "btnLogin");
            Assert.Equal(0, ((tbHanderButton)login).ActionCode);
            Click(login);
            Assert.True(sign.Window.IsVisible);
            return sign;
        }

        static NSMenuItem SwitchAccountItem => App.MainMenu.ItemAt(0).Submenu.ItemAt(11);

        [Fact]
        public void SignInFromTheCastWindowWithTheStandInsAccount()
        {
            AsTheProgram(() =>
            {
                AirConfig.Shares.TrialDays = null;
                var sign = TypeAndSignIn(TestCloud.TryMail, TestCloud.TryPassword);

                Assert.False(sign.Window.IsVisible);
                Assert.Equal(AirTpType.Account, AirSocket.Shares.LoginTpType);
                var session = TestCloud.State.SessionByToken(AirConfig.Shares.MainToken.Token);
                Assert.Equal(TestCloud.State.FindAccount(TestCloud.TryMail).Id, session?.AccountId);
                Assert.Equal(TestCloud.TryMail, AirSocket.Shares.User.Account);
                Assert.True(SwitchAccountItem.Enabled);
                Assert.True(Turn(() => AirConfig.Shares.TrialDays == 7), "the trial was not asked again");
                PushAnswered();
                Assert.True(Turn(() => TestCloud.State.Pushes.Values.Contains(session)), "no push channel");
            });
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithTheWindowsTip()
        {
            AsTheProgram(() =>
            {
                var sign = TypeAndSignIn(TestCloud.TryMail, "not-the-password1");
                Assert.True(sign.Window.IsVisible);
                Assert.Equal(ResourcesHelper.GetString("Main_Signin_AccountOrPassword_Error"), Outlet<NSTextField>(sign, "txtTip").StringValue);
                Assert.False(AirSocket.Shares.IsValid());
                sign.Window.Close();
            });
        }

        // The launch's automatic sign-in (DidFinishLaunching → doLogin when AutoLogin and a saved token), as the next
        // start runs it: nobody signed in yet, the saved token still there.
        static void LaunchSignIn()
        {
            AirSocket.Shares.Logout(false, false);
            var started = false;
            CallAppDelegate("doLogin", (Action)(() => started = true));
            Assert.True(Turn(() => started && !ThreadManager.Shares.IsAlive("AirSocket.Login")), "no automatic sign-in");
            PushAnswered();
        }

        [Fact]
        public void TheNextLaunchSignsInWithTheSavedToken()
        {
            AsTheProgram(() =>
            {
                SignOut();
                var sign = OpenSignInFromTheCastWindow();
                var stay = Outlet<NSButton>(sign, "chk_AutoLogin");
                if (stay.State != NSCellStateValue.On)
                {
                    Click(stay);
                }
                sign.Window.Close();
                SignIn();
                var saved = SettingsTests.Launch();
                Assert.True(saved.AutoLogin && saved.MainToken.IsValid); // what DidFinishLaunching asks
                Assert.Equal(TestCloud.TryMail, saved.UserAccount);

                var first = TestCloud.State.SessionByToken(saved.MainToken.Token);
                LaunchSignIn();
                Assert.True(AirSocket.Shares.IsValid());
                var session = TestCloud.State.SessionByToken(AirConfig.Shares.MainToken.Token);
                Assert.NotEqual(first.Token, session.Token);
                Assert.Equal(first.AccountId, session.AccountId);
                Assert.Equal(session.Id, AirSocket.Shares.SessionToken);
            });
        }

        [Fact]
        public void ASavedTokenTheCloudNoLongerKnowsIsDropped()
        {
            AsTheProgram(() =>
            {
                SignIn();
                var token = AirConfig.Shares.MainToken.Token;
                TestCloud.State.Sessions.TryRemove(TestCloud.State.SessionByToken(token).Id, out _);
                LaunchSignIn();
                Assert.False(AirSocket.Shares.IsValid());
                Assert.True(Turn(() => !AirConfig.Shares.MainToken.IsValid));
            });
        }

        // The token as the main timer finds it 10 s before it expires (a refresh is due 20 s before).
        static void TokenNearExpiry()
        {
            var token = AirConfig.Shares.MainToken;
            token.LastTokenTime = DateTimeHelper.CurrentUnixSeconds - token.TokenExpired + 10;
            token.LastRefreshTime = 0;
        }

        [Fact]
        public void TheMainTimerRefreshesTheTokenNearItsExpiry()
        {
            AsTheProgram(() =>
            {
                SignIn();
                var token = AirConfig.Shares.MainToken;
                var old = token.Token;
                TokenNearExpiry();
                CallAppDelegate("tmrMain_FireMethod");
                Assert.True(Turn(() => token.Token != old), "the token was not refreshed");
                var session = TestCloud.State.SessionByToken(token.Token);
                Assert.Equal(session.RefreshToken, token.RefreshToken);
                Assert.Null(TestCloud.State.SessionByToken(old));
                Assert.True(AirSocket.Shares.IsValid());
                var saved = SettingsTests.Launch();
                Assert.Equal(token.Token, saved.MainToken.Token);
            });
        }

        [Fact]
        public void ARefreshRefusedAfterTheRefreshLifetimeKnocksOut()
        {
            AsTheProgram(() =>
            {
                AppDelegate.Shares.MainWindow.Window.Close();
                SignIn();
                TestCloud.State.SessionByToken(AirConfig.Shares.MainToken.Token).RefreshUntil = CloudState.Now - 1;
                TokenNearExpiry();
                CallAppDelegate("tmrMain_FireMethod");
                Assert.True(Turn(() => Shown<Knockout>() != null), "no knock-out");
                Assert.False(AirSocket.Shares.IsValid());
                Assert.False(AirConfig.Shares.MainToken.IsValid);
                var knockout = (KnockoutController)Shown<Knockout>().WindowController;
                Assert.Equal("Main_Signin_Expire".LocalString(), Outlet<NSTextView>(knockout, "txtContent").Value);
                Click(Outlet<NSButton>(knockout, "btnCancel"));
            });
        }

        [Theory]
        [InlineData(0, false, "Transfer_Upgrade_Button", "/upgrade?")]
        [InlineData(30, false, "Common_Renew", "/upgrade?")]
        [InlineData(30, true, "Cast_Account_Manage", "/cast-free-summary?")]
        public void TheAccountPopoverShowsTheAccountsStatusAndOpensItsPage(int premiumDays, bool recurring, string button, string page)
        {
            AsTheProgram(() =>
            {
                try
                {
                    TestCloud.State.MakePremium(TestCloud.TryMail, premiumDays, recurring);
                    SignIn();
                    var cast = OpenAccountPopover();
                    var login = Outlet<NSButton>(cast, "btnLogin");
                    Assert.Equal(button.LocalString(), login.Title);
                    Assert.Equal(premiumDays, AirSocket.Shares.User.Left_Day);
                    Assert.Equal(premiumDays == 0 || recurring, Outlet<NSTextField>(cast, "lblUserState").Hidden);
                    Assert.Contains("://www.devicehub.example" + page, Opened(() => Click(login), page));
                }
                finally
                {
                    TestCloud.State.MakePremium(TestCloud.TryMail, 0);
                }
            });
        }

        // No push tells of a premium whose days ran out: the cast-status call that the person button makes does.
        [Fact]
        public void ThePersonButtonAsksTheCastStatusWhichEndsAnExpiredPremium()
        {
            AsTheProgram(() =>
            {
                try
                {
                    TestCloud.State.MakePremium(TestCloud.TryMail, 30);
                    SignIn();
                    TestCloud.State.FindAccount(TestCloud.TryMail).PremiumUntil = CloudState.Now - 1;
                    var cast = OpenAccountPopover();
                    Assert.Equal("Common_Renew".LocalString(), Outlet<NSButton>(cast, "btnLogin").Title); // as signed in
                    Assert.True(Turn(() => !AirSocket.Shares.User.IsVip), "no cast status");
                    OpenAccountPopover();
                    Assert.Equal("Transfer_Upgrade_Button".LocalString(), Outlet<NSButton>(cast, "btnLogin").Title);
                }
                finally
                {
                    TestCloud.State.MakePremium(TestCloud.TryMail, 0);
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
                EventHandler<AirEventArgs> start = (s, e) =>
                {
                    if (e.Type == AirMsgType.UserLoginStart)
                    {
                        started = true;
                    }
                };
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
                SignOut();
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
                var item = SwitchAccountItem;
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

        // Knocked out by a sign-in on another Mac (the push's /cfunc/knockout/, RelayTests), the user can open the
        // change-password page from the text's link, and signs in again here.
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
                Assert.Contains("://www.devicehub.example/account/changepassword",
                    Opened(() => ClickLink(Outlet<NSTextView>(knockout, "txtContent")), "/changepassword"));

                Click(Outlet<NSButton>(knockout, "btnReLogin"));
                Assert.Null(Shown<Knockout>());
                var sign = AppDelegate.Shares.MainWindow;
                Assert.True(sign.Window.IsVisible);
                Assert.Equal(TestCloud.TryMail, Outlet<NSTextField>(sign, "txtAccount").StringValue);
                TypeAndSignIn(sign, TestCloud.TryMail, TestCloud.TryPassword);
                Assert.True(AirSocket.Shares.IsValid());
                Assert.False(sign.Window.IsVisible);
                PushAnswered();
            });
        }

        [Theory]
        [InlineData("OnCallbackForUnbind", "KickOut_Unbind", true, 0)]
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

        // A phone casts over the internet to this Mac, signed in with an account whose phone number is not verified; the
        // user allows it; the stand-in's phone check answers -30001.
        [Fact]
        public void APhoneCastAsksForAVerifiedPhoneNumberUntilTheCloudHasIt()
        {
            AsTheProgram(() =>
            {
                var account = TestCloud.State.FindAccount("other@garrovik.test");
                account.PhoneVerified = false;
                try
                {
                    AfterTheTrialAnswer(() => TypeAndSignIn(account.Mail, account.Password));
                    PushAnswered();
                    Assert.True(Turn(() => TestCloud.State.Pushes.Values.Any(s => s.Id == AirSocket.Shares.SessionToken)), "no push channel");
                    var shown = false;
                    AirSocket.Shares.RefreshShareCode(false, (s, e) => shown = true);
                    Assert.True(Turn(() => shown && TestCloud.State.Sources.ContainsKey(AirSocket.Shares.CastClient.TargetID)), "no source pipe");
                    using var phone = new CastTests.Phone();
                    phone.AskToCast(false, true);
                    Assert.True(Turn(() => Shown<CastRequestTip>() != null), "no cast request tip");
                    Click(Outlet<NSButton>(Shown<CastRequestTip>().WindowController, "btnAllow"));
                    Assert.True(Turn(() => Shown<PhoneVerify>() != null), "no phone check");

                    var verify = (PhoneVerifyController)Shown<PhoneVerify>().WindowController;
                    Assert.Contains("://www.devicehub.example/shortmsg/api/phoneverify",
                        Opened(() => Click(Outlet<NSButton>(verify, "btnGotoValid")), "/phoneverify"));
                    var progress = Outlet<NSProgressIndicator>(verify, "prgDone");
                    Click(Outlet<NSButton>(verify, "btnHadValid"));
                    Assert.False(progress.Hidden); // checking with the cloud
                    Assert.True(Turn(() => progress.Hidden), "no answer to the check");
                    Assert.Equal(-30001, verify.CheckValue);
                    Assert.Same(verify.Window, Shown<PhoneVerify>());

                    TestCloud.State.VerifyPhone(account.Mail);
                    Assert.True(Turn(() => Shown<PhoneVerify>() == null), "the phone check stayed open");
                }
                finally
                {
                    account.PhoneVerified = false;
                }
            });
        }

        // The trial query as the program asks it (AppDelegate.GetTrial: at launch, after a sign-in, from the person
        // button), back when its answer and what it posted have been acted on.
        static void AfterTheTrialAnswer(Action ask)
        {
            var answered = false;
            EventHandler<AirEventArgs> done = (s, e) =>
            {
                if (e.Type == AirMsgType.RefreshUserInfo && e.Error == "doGetTrialTask")
                {
                    answered = true; // callbacks come on several threads at once: only ever set
                }
            };
            AirSocket.Shares.CallBack += done;
            try
            {
                ask();
                Assert.True(Turn(() => answered), "no answer to the trial query");
                Turn(() => true);
            }
            finally
            {
                AirSocket.Shares.CallBack -= done;
            }
        }

        // Not the first run, the offer not turned off, not shown in this run (one still open closed), last shown that
        // many days ago.
        static void LastOffered(int daysAgo)
        {
            Shown<CastReceviceTip>()?.Close();
            var config = AirConfig.Shares;
            config.IsFirstRun = false;
            config.AlwaysShowTrialAlert = true;
            config.HasShowTrialAlert = false;
            config.LastShowTrialAlertForLogin = config.LastShowTrialAlertForNotLogin = DateTime.Now.AddDays(-daysAgo);
        }

        [Fact]
        public void TheTrialQueryOffersTheTrialAndGetTrialOpensItsPage()
        {
            AsTheProgram(() =>
            {
                AfterTheTrialAnswer(SignIn);
                LastOffered(3);
                AfterTheTrialAnswer(AppDelegate.Shares.GetTrial);
                var offer = (CastReceviceTipController)Shown<CastReceviceTip>().WindowController;
                Assert.Equal(CastReceviceTipController.OnceAgain_ShowType, offer.ShowType);
                Assert.Contains("://www.devicehub.example/cast-premium?",
                    Opened(() => Click(Outlet<NSButton>(offer, "btnRecevice")), "/cast-premium"));
                Assert.Null(Shown<CastReceviceTip>());
            });
        }

        [Theory]
        [InlineData(TestCloud.TryMail, 2, false)]
        [InlineData("other@garrovik.test", 3, false)] // its trial is used, in the stand-in's record
        [InlineData(null, 6, false)]
        [InlineData(null, 7, true)]
        public void TheTrialIsOfferedEveryThreeDaysSignedInAndEverySevenSignedOut(string mail, int daysAgo, bool offered)
        {
            AsTheProgram(() =>
            {
                SignOut();
                if (mail != null)
                {
                    AfterTheTrialAnswer(() => TypeAndSignIn(mail, TestCloud.State.FindAccount(mail).Password));
                    PushAnswered();
                }
                LastOffered(daysAgo);
                AfterTheTrialAnswer(AppDelegate.Shares.GetTrial);
                Assert.Equal(offered, AirConfig.Shares.HasShowTrialAlert);
                Assert.Equal(offered && mail != null, Shown<CastReceviceTip>() != null);
                Shown<CastReceviceTip>()?.Close();
            });
        }

        [Fact]
        public void DontShowTheTrialOfferIsRememberedByTheNextLaunch()
        {
            AsTheProgram(() =>
            {
                AfterTheTrialAnswer(SignIn);
                LastOffered(3);
                AfterTheTrialAnswer(AppDelegate.Shares.GetTrial);
                Click(Outlet<NSButton>(Shown<CastReceviceTip>().WindowController, "btnDontShow"));
                Assert.Null(Shown<CastReceviceTip>());

                var next = SettingsTests.Launch();
                Assert.False(next.AlwaysShowTrialAlert);
                AirConfig.Shares.HasShowTrialAlert = false;
                AfterTheTrialAnswer(AppDelegate.Shares.GetTrial);
                Assert.False(AirConfig.Shares.HasShowTrialAlert);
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
