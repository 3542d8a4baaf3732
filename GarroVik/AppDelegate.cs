/*
 * Runs the macOS application lifecycle for an app that receives device casts (launch, Dock reopen,
 * hide/activate, quit), localizes the main menu, and turns events from the shared AirSocket, USB
 * detector, mobile device manager, iOSAirPlay service and network reachability into cast windows.
 * An incoming USB, AirPlay or remote-request device goes through CanUseCastPlay for entitlement
 * and CheckConnectCount for the concurrency limit before showCastMainWindow binds it to a window
 * whose Identifier is "castmain". Most state sits in singletons (AirConfig.Shares,
 * AirSocket.Shares), and windows are found by scanning the application's window list by Identifier
 * rather than by holding references. Handlers that can arrive off the main thread re-post
 * themselves with BeginInvokeOnMainThread before touching AppKit. A repeating 10-second timer,
 * started near the end of DidFinishLaunching, schedules data uploads, trial queries, update checks
 * and token refresh.
 */
using Foundation;
using AppKit;
using SeldeVia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using WebSocket4Net;
using Mono.Data.Sqlite;
using ObjCRuntime;

namespace GarroVik
{
    [Register("AppDelegate")]
    public partial class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Positional indexes into the submenu of the first top-level menu, used by
        /// initControlTitles, initControlActions, hideSubMenuItems and setDisableSwitchAccount.
        /// They must match the item order of that menu, because ItemAt and ItemArray are
        /// positional. Indexes 1, 10, 12 and 16 are never touched by these methods.
        /// </summary>
        const int _mnuAbout = 0;
        const int _mnuPreferences = 2;
        const int _mnuAccount = 3;
        const int _mnuCheckUpdate = 4;
        const int _mnuFeedback = 5;
        const int _mnuVerboseLog = 6;
        const int _mnuSwitchMode = 7;
        const int _mnuOpenLogFloder = 8;
        const int _mnuUploadLog = 9;
        const int _mnuSwitchAccount = 11;
        const int _mnuHideGarroVik = 13;
        const int _mnuHideOther = 14;
        const int _mnuShowAll = 15;
        const int _mnuExitApp = 17;
        /// <summary>
        /// Positional indexes into the second top-level menu's submenu. They overlap numerically
        /// with the constants above, so they are only valid against mainMenu.ItemAt(1).
        /// </summary>
        const int _mnuCut = 3;
        const int _mnuCopy = 4;
        const int _mnuPaste = 5;
        const int _mnuDelete = 7;
        const int _mnuSelectAll = 8;
        GarroVikAboutController _aboutController;
        MCSettingController _settingController;
        MobileDeviceManager _mobileDeviceManager;
        CastGuideController _castGuideController;
        AndroidUSBGuidController _androidUsbGuidController;
        CastReceviceTipController _castReceviceTip;
        KnockoutController _knockoutController;
        AirPlayFeedbackController _airPlayFeedbackController;
        /// <summary>
        /// Repeating timer created by runMainTimer; _tmrMainFireTimes counts its ticks so
        /// runSeconds can derive elapsed time from the count.
        /// </summary>
        NSTimer _tmrMain;
        long _tmrMainFireTimes = 0;
        /// <summary>
        /// Held by remoteSupportConnect around CheckConnectCount plus AddCastDevice, so the count
        /// check and the registration happen as one step with respect to any other holder of this
        /// lock.
        /// </summary>
        object _locker = new object();
        object _lockApplicationShouldHandleReopen = new object();
        object _lockNewCastMainWindow = new object();
        /// <summary>
        /// Stays null until the user confirms quitting in the ApplicationShouldTerminate alert; it
        /// is then set to true so the second Terminate call returns Now instead of prompting again.
        /// </summary>
        private bool? _ShouldTerminate = null;
        /// <summary>
        /// True only while RunModal is blocked inside RunModalForWindow; EndSheet reads it to
        /// choose between StopModal and EndSheet.
        /// </summary>
        private bool _isRunModalWindow = false;
        private System.ComponentModel.BackgroundWorker _bgwSendOperateData;
        private NSStatusItem _statusItem;
        /// <summary>
        /// Set in the finally block of DidFinishLaunching, so ApplicationShouldHandleReopen refuses
        /// reopen requests until launch work has run, even if that work threw.
        /// </summary>
        private bool _DidFinishLaunching;
        private FeedbackController _feedback;
        /// <summary>
        /// Assigning null closes the window (unless already closed), disposes the controller and
        /// clears the field. Assigning a non-null value simply replaces the reference, and the
        /// previous controller is not disposed.
        /// </summary>
        public FeedbackController Feedback
        {
            get
            {
                return _feedback;
            }

            set
            {
                if (_feedback != null && value == null)
                {
                    if (!_feedback.IsCloseWindow)
                    {
                        _feedback.Window.Close();
                    }
                    _feedback?.Dispose();
                    _feedback = null;
                }
                _feedback = value;
            }
        }

        /// <summary>
        /// Used by the feedback flow to tear the controller down through the setter, so the next
        /// ShowFeedback builds a fresh one.
        /// </summary>
        public void CloseFeedback()
        {
            Feedback = null;
        }

        /// <summary>
        /// False once the user already holds a trial. Otherwise it depends on the cached TrialDays
        /// written by doQueryTrialThread; a null value (never queried) compares as false, so the
        /// trial button stays hidden until a query succeeds with a positive count.
        /// </summary>
        public bool AllowsGetTrial
        {
            get
            {
                if (AirSocket.User.HasGetTrial)
                {
                    return false;
                }

                var days = AirConfig.Shares.TrialDays;
                return days > 0;
            }
        }

        /// <summary>
        /// Setting the language stores it in config and then re-titles the menu and every window
        /// whose IsWindowLoaded is true; windows that are not loaded are skipped. Exceptions are
        /// logged and swallowed, so a failed refresh leaves some titles in the old language.
        /// </summary>
        public string CurrentLanguage
        {
            get
            {
                return AirConfig.Shares.CurrentUILanguage;
            }

            set
            {
                try
                {
                    // Stored first so the title refreshes that follow run after the new value is
                    // in place.
                    AirConfig.Shares.CurrentUILanguage = value;
                    initControlTitles();
                    if (_mainWindowController != null && _mainWindowController.IsWindowLoaded)
                    {
                        _mainWindowController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                    if (_aboutController != null && _aboutController.IsWindowLoaded)
                    {
                        _aboutController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                    if (_settingController != null && _settingController.IsWindowLoaded)
                    {
                        _settingController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AppDelegate.CurrentLanguage");
                }
            }
        }

        /// <summary>
        /// Called by AppKit only after ApplicationShouldTerminate answered Now; all shutdown work
        /// is done in whenTerminate.
        /// </summary>
        public override void WillTerminate(NSNotification notification)
        {
            whenTerminate();
        }

        /// <summary>
        /// Terminate goes through ApplicationShouldTerminate, so quitting can still be cancelled by
        /// a confirmation alert when a cast is connecting or a desktop share is running.
        /// </summary>
        public void ExitApp()
        {
            NSApplication.SharedApplication.Terminate(this);//掉用applicationshouldterminate 方法
        }

        MainWindowController _mainWindowController;
        /// <summary>
        /// Created lazily on first access and never recreated, so closing and reopening the main
        /// window reuses the same controller.
        /// </summary>
        public MainWindowController MainWindow
        {
            get
            {
                if (_mainWindowController == null)
                {
                    _mainWindowController = new MainWindowController();
                }
                return _mainWindowController;
            }
        }

        /// <summary>
        /// Brings the window forward first, then shows it, optionally re-runs login (the knockout
        /// flow passes true), and finally centers it relative to ownerWindow, or with a null owner
        /// as ToCenter decides.
        /// </summary>
        public void ShowMainWindow(bool autoLogin = false, NSWindow ownerWindow = null)
        {
            BrightWindowFront(MainWindow.Window, true);
            MainWindow.ShowWindow(null);
            if (autoLogin)
            {
                MainWindow.RedoLogin();
            }
            MainWindow.ToCenter(ownerWindow);
        }

        UpdateSoftController _UpdateSoftController;
        /// <summary>
        /// Same pattern as Feedback: assigning null closes and disposes the current controller; a
        /// non-null value just replaces the reference.
        /// </summary>
        public UpdateSoftController UpdateSoftController
        {
            get
            {
                return _UpdateSoftController;
            }

            set
            {
                if (_UpdateSoftController != null && value == null)
                {
                    _UpdateSoftController.Window.Close();
                    _UpdateSoftController?.Dispose();
                }
                _UpdateSoftController = value;
            }
        }

        /// <summary>
        /// Thin accessor for the AirSocket singleton; the private airSocket property further down
        /// returns the same object.
        /// </summary>
        public AirSocket AirSocket
        {
            get
            {
                return AirSocket.Shares;
            }
        }

        /// <summary>
        /// Null if the application delegate is not an AppDelegate; ShareDelegate returns the same
        /// value.
        /// </summary>
        public static AppDelegate Shares
        {
            get
            {
                return NSApplication.SharedApplication.Delegate as AppDelegate;
            }
        }

        /// <summary>
        /// Write-only switch. AppKit menu items must be changed on the main thread, and this is
        /// assigned from login and socket callbacks, so off-main calls are re-posted.
        /// </summary>
        public bool DisableSwitchAccount
        {
            set
            {
                if (!NSThread.IsMain)
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        setDisableSwitchAccount(value);
                    });
                    return;
                }
                setDisableSwitchAccount(value);
            }
        }

        /// <summary>
        /// Clears or restores the item's action as well as Enabled: with automatic menu enabling,
        /// an item without an action is shown disabled, and restoring the selector sends clicks
        /// back to mnuGarroVikClick.
        /// </summary>
        void setDisableSwitchAccount (bool value)
        {
            if (value)
            {
                // Reaches the app submenu through mnuGarroVik's parent menu rather than through
                // mainMenu.
                mnuGarroVik.Menu.ItemAt(0).Submenu.ItemAt(_mnuSwitchAccount).Action = null;
            }
            else
            {
                mnuGarroVik.Menu.ItemAt(0).Submenu.ItemAt(_mnuSwitchAccount).Action = new Selector("mnuGarroVikClick:");
            }
            mnuGarroVik.Menu.ItemAt(0).Submenu.ItemAt(_mnuSwitchAccount).Enabled = !value;
        }

        /// <summary>
        /// Screens[0] is the screen holding the menu bar, which is not necessarily
        /// NSScreen.MainScreen (the screen of the key window).
        /// </summary>
        public NSScreen MainScreen
        {
            get
            {
                return NSScreen.Screens[0];
            }
        }

        /// <summary>
        /// If any CastMain window floats, the target window is raised to Floating so it is not
        /// hidden behind it; otherwise its level is reset to Normal, except for the "dock" window,
        /// which keeps its level. The app is then activated and the window ordered front; a
        /// CastMainController window is also made responder. Pass setLevel false to keep a level
        /// the caller set.
        /// </summary>
        public void BrightWindowFront(NSWindow window, bool setLevel = true)
        {
            if (window == null)
            {
                return;
            }
            try
            {
                if (setLevel)
                {
                    if (ExistsCastWindowLevelIsFloating)
                    {
                        window.Level = NSWindowLevel.Floating;
                    }
                    else if (!window.Identifier.Compare("dock"))
                    {
                        window.Level = NSWindowLevel.Normal;
                    }
                }
                // Activates the app even while another app is frontmost; the callers are device
                // and network events that happen while the user may be working elsewhere.
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                if (window != null)
                {
                    window.MakeKeyAndOrderFront(this);
                }
                // Only windows whose controller is a CastMainController (or subclass) get
                // BecomeResponder after being ordered front.
                if (window.WindowController != null && window.WindowController.IsEqualOrSubclassOf<CastMainController>())
                {
                    var win = window.WindowController.ToObject<CastMainController>();
                    win.BecomeResponder();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BrightWindowFront");
            }
        }

        public void SendAction(string actionName, params object[] args)
        {
        }

        /// <summary>
        /// Index 11 of the app submenu; initControlTitles overwrites this title whenever the
        /// language changes.
        /// </summary>
        public void SetLogoutMenuTitle(string title)
        {
            mainMenu.ItemAt(0).Submenu.ItemArray()[_mnuSwitchAccount].Title = title;
        }

        /// <summary>
        /// Called from the CurrentLanguage setter. The autorelease pool releases temporary native
        /// strings created while titling. Items are addressed by position, and an out-of-range
        /// index throws into the catch, which leaves all later titles unset. Index 8 is not titled
        /// here, and Window-menu items use literal indexes 0 and 1.
        /// </summary>
        void initControlTitles ()
        {
            try
            {
                using ( NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    var items = mainMenu.ItemAt(0).Submenu.ItemArray();
                    items[_mnuAbout/*0*/].Title = ResourcesHelper.GetString("Cast_MainMenu_About");
                    items[_mnuPreferences /*2*/].Title = ResourcesHelper.GetString("MainMenu_Preference");
                    items[_mnuAccount/*3*/].Title = ResourcesHelper.GetString("MainMenu_Account");
                    items[_mnuCheckUpdate /*4*/].Title = ResourcesHelper.GetString("MainMenu_Update");
                    items[_mnuFeedback /*5*/].Title = ResourcesHelper.GetString("MainMenu_Feedback");
                    items[_mnuVerboseLog/*6*/].Title = ResourcesHelper.GetString("MainMenu_OpenLogFolder");
                    // The title offers the opposite endpoint: while Common.IsDebug is true the
                    // item switches to release.
                    items[_mnuSwitchMode/*7*/].Title = Common.IsDebug ? "Switch to ReleaseUrl" : "Switch to DebugUrl";
                    items[_mnuUploadLog /*9*/].Title = "Upload Log";
                    items[_mnuSwitchAccount /*11*/].Title = ResourcesHelper.GetString("Login.Button.logout");
                    items[_mnuHideGarroVik /*13*/].Title = ResourcesHelper.GetString("Cast_MainMenu_Hide");
                    items[_mnuHideOther /*14*/].Title = ResourcesHelper.GetString("MainMenu_HideOther");
                    items[_mnuShowAll /*15*/].Title = ResourcesHelper.GetString("MainMenu_ShowAll");
                    items[_mnuExitApp /*17*/].Title = ResourcesHelper.GetString("Cast_MainMenu_Exit");

                    var editMenus = mainMenu.ItemAt(1).Submenu.ItemArray();
                    editMenus[_mnuCut /*3*/].Title = ResourcesHelper.GetString("MainMenu_Cut");
                    editMenus[_mnuCopy /*4*/].Title = ResourcesHelper.GetString("MainMenu_Copy");
                    editMenus[_mnuPaste /*5*/].Title = ResourcesHelper.GetString("MainMenu_Paste");
                    editMenus[_mnuDelete /*7*/].Title = ResourcesHelper.GetString("MainMenu_Delete");
                    editMenus[_mnuSelectAll /*8*/].Title = ResourcesHelper.GetString("MainMenu_SelectAll");

                    // Third top-level menu; its first two items are retitled with literal indexes.
                    var windows = mainMenu.ItemAt(2).Submenu.ItemArray();
                    windows[0 /*Min*/].Title = "Desktop.MenuItem_Min".LocalString();
                    windows[1 /*Close*/].Title = "Desktop.MenuItem_Close".LocalString();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AppDelegate.initControlTitles");
            }
        }

        /// <summary>
        /// Runs only when AutoStartAirPlay is on. The status flag is cleared before starting and
        /// then set from iOSAirPlay.Status, so it stays false unless the service reports Casting
        /// right after StartService returns. Each start passes a fresh Common.NewGuid value.
        /// </summary>
        void startAirPlay ()
        {
            if (AirConfig.Shares.AutoStartAirPlay)
            {
                AirConfig.Shares.AirPlayServerStatus = false;
                iOSAirPlay.StartService(Common.NewGuid());
                AirConfig.Shares.AirPlayServerStatus = iOSAirPlay.Status == CastPlayStateEnum.Casting ? true : false;
            }
        }

        /// <summary>
        /// Routes every listed app-menu item, plus the Help item, to mnuGarroVikClick, which
        /// decides what to do from the item's Identifier or Tag. Items not listed keep whatever
        /// action they already have.
        /// </summary>
        void initControlActions ()
        {
            try
            {
                var items = mainMenu.ItemAt(0).Submenu.ItemArray();
                items[_mnuAbout/*0*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuPreferences /*2*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuAccount/*3*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuCheckUpdate /*4*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuFeedback /*5*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuVerboseLog/*6*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuSwitchMode/*7*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuOpenLogFloder /*8*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuSwitchAccount /*11*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuExitApp /*17*/].Action = new Selector("mnuGarroVikClick:");
                items[_mnuUploadLog /*9*/].Action = new Selector("mnuGarroVikClick:");

                mnuShowHelp.Action = new Selector("mnuGarroVikClick:");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AppDelegate.initControlActions");
            }
        }

        UploadLogController _uploadLogController;
        /// <summary>
        /// Keeps a single upload-log window. The WillClose handler clears the field, so the next
        /// call after closing builds a new controller instead of reusing a closed one.
        /// </summary>
        void uploadLog()
        {
            if (_uploadLogController == null)
            {
                _uploadLogController = new UploadLogController();
                _uploadLogController.Window.WillClose += delegate
                {
                    _uploadLogController = null;
                };
            }

            _uploadLogController.ShowWindow(this);
        }

        /// <summary>
        /// The action key comes from the item's Identifier; only when that is empty is it derived
        /// from Tag. Tags are independent of the positional menu constants, e.g. "switchaccount" is
        /// tag 10 while the item sits at index 11. An unknown tag leaves the key empty and nothing
        /// runs.
        /// </summary>
        [Export("mnuGarroVikClick:")]
        void mnuGarroVikClick(NSMenuItem sender)
        {
            try
            {
                string action = sender.Identifier;
                // Example: an item with empty Identifier and Tag 9 maps to "uploadlog" and ends in
                // uploadLog().
                if (action.IsEmpty())
                {
                    switch ((long)sender.Tag)
                    {
                        case 1:
                            action = "about";
                            break;
                        case 2:
                            action = "setting";
                            break;
                        case 3:
                            action = "account";
                            break;
                        case 4:
                            action = "update";
                            break;
                        case 5:
                            action = "feedback";
                            break;
                        case 6:
                            action = "openlog";
                            break;
                        case 7:
                            action = "switchmode";
                            break;
                        case 8:
                            action = "verboselog";
                            break;
                        case 9:
                            action = "uploadlog";
                            break;
                        case 10:
                            action = "switchaccount";
                            break;
                        case 11:
                            action = "exit";
                            break;
                        case 999:
                            action = "help";
                            break;
                        default:
                            break;
                    }
                }

                switch(action)
                {
                    case "about":
                        showAbout();
                        break;
                    case "setting":
                        ShowSetting(-1, null);
                        break;
                    case "feedback":
                        TD.Shares.Collect(null, AirModelKey.ContextMenu, AirModelKey.ShowFeedBackFromMenu);
                        ShowFeedback();
                        break;
                    case "switchaccount":
                        TD.Shares.Collect(null, AirModelKey.ContextMenu, AirModelKey.Logout);
                        switchAccount();
                        break;
                    case "openlog":
                        showLogFolder();
                        break;
                    case "uploadlog":
                        uploadLog();
                        break;
                    case "update":
                        TD.Shares.Collect(null, AirModelKey.ContextMenu, AirModelKey.CheckForUpdate);
                        AirHelper.CheckSoftUpdate(true, null, true, false, null, "AppDelegate.mnuGarroVikClick");
                        break;
                    case "switchmode":
                        // Flips the endpoint mode, clears the saved token, then launches a shell
                        // that sleeps 2 seconds and reopens the app bundle, and quits this
                        // process. Single quotes in the bundle path become '\'' so the path stays
                        // one shell word: It's.app is passed as 'It'\''s.app'.
                        Common.IsDebug = !Common.IsDebug;
                        sender.Title = Common.IsDebug ? "Switch to Release" : "Switch to Debug";
                        AirConfig.Shares.MainToken.Clear();
                        AirHelper.DoTask("/bin/sh", new string[] { "-c", string.Format("sleep {0}; open '{1}'", 2, NSBundle.MainBundle.BundlePath.Replace("'", "'\\''")) });
                        ExitApp();
                        break;
                    case "verboselog":
                        // Reinitializes logging through Log.ReInitLog.
                        Log.ReInitLog();
                        break;
                    case "exit":
                        ExitApp();
                        break;
                    case "help":
                        showHelp();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AppDelegate.mnuGarroVikClick:");
            }
        }

        /// <summary>
        /// Reuses one About controller. Its level follows the cast windows, so About is raised to
        /// Floating when a cast window floats and would otherwise hide it.
        /// </summary>
        void showAbout ()
        {
            if (_aboutController == null)
            {
                _aboutController = new GarroVikAboutController();
            }
            if (ExistsCastWindowLevelIsFloating)
            {
                _aboutController.Window.Level = NSWindowLevel.Floating;
            }
            else
            {
                _aboutController.Window.Level = NSWindowLevel.Normal;
            }
            _aboutController.ShowWindow(this);
        }

        /// <summary>
        /// Opens the logs folder with its default application through NSWorkspace.
        /// </summary>
        void showLogFolder ()
        {
            NSWorkspace.SharedWorkspace.OpenFile(Folder.LogsFolder);
        }

        /// <summary>
        /// The logout confirmation is a sheet, so it needs a host window: an open cast window found
        /// by IsExistsCastMainController, or else a newly created one. Only the Alternate button
        /// calls AirSocket.OnCallbackForSwitchAccount; any other button does nothing.
        /// </summary>
        void switchAccount()
        {
            NSWindow win = null;
            CastMainController casMainCtrl;
            if (IsExistsCastMainController(out casMainCtrl))
            {
                win = casMainCtrl.Window;
            }
            else
            {
                win = showCastMainController(true).Window;
            }
            // When any cast device is connected over WAN, the alert title is the logout label and
            // the message is Logout_Tips; otherwise the title is the app name and the message is
            // the logout label.
            bool hasContacted = AirSocket.CastDevices.Any(aa => aa != null && aa.Status == AirDeviceStatus.WAN);
            var alert = new AirAlert(hasContacted ? "Login.Label.Logout".LocalString()
                : SeldeVia.Common.GetApplicationName(),
                "Common_Cancel".LocalString(),
                "Common_OK2".LocalString(),
                hasContacted ? "Logout_Tips".LocalString() : "Login.Label.Logout".LocalString()
            )
            {
                IsWarn = true,
                Action = new Action<nint, nint>((code, showAgain) =>
                {
                    if (code == (int)AirAlertButtonEnum.Alternate)
                    {
                        AirSocket.OnCallbackForSwitchAccount();
                    }
                })
            };
            alert.DocWindow = win;
            showAlert(alert, win);
        }

        /// <summary>
        /// Re-posts to the main thread, then runs the alert as a sheet on the window. The
        /// completion handler passes the button code to alert.OnAction and orders the alert window
        /// out.
        /// </summary>
        private void showAlert(AirAlert alert, NSWindow window)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showAlert(alert, window);
                });
                return;
            }
            alert.Alert.BeginSheetForResponse(window, (code) =>
            {
                alert.OnAction(code);
                if (alert.Alert.Window != null || alert.Alert.Window != null)
                {
                    alert.Alert.Window.OrderOut(null);
                }
            });
        }

        /// <summary>
        /// One guide controller is reused; it is centered over ownerWindow before being brought
        /// forward and shown.
        /// </summary>
        public void ShowAndroidUsbGuid(NSWindow ownerWindow)
        {
            if (_androidUsbGuidController == null)
            {
                _androidUsbGuidController = new AndroidUSBGuidController();
            }
            _androidUsbGuidController.ToCenter(ownerWindow);
            BrightWindowFront(_androidUsbGuidController.Window);
            _androidUsbGuidController.ShowWindow(null);
        }

        /// <summary>
        /// Same reuse and ordering as ShowAndroidUsbGuid, for the cast guide.
        /// </summary>
        public void ShowCastGuid(NSWindow ownerWindow)
        {
            if (_castGuideController == null)
            {
                _castGuideController = new CastGuideController();
            }
            _castGuideController.ToCenter(ownerWindow);
            BrightWindowFront(_castGuideController.Window);
            _castGuideController.ShowWindow(null);
        }

        /// <summary>
        /// Shows the trial offer at most once while HasShowTrialAlert stays true in config.
        /// showType 2 (doGetTrialTask passes it when not logged in) shows a popover on a cast
        /// window 2 seconds later. Any other type shows the CastReceviceTipController window,
        /// recreated when the previous one was closed.
        /// </summary>
        void showGetTrialAlert(int days, int showType)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showGetTrialAlert(days, showType);
                });
                return;
            }
            if (AirConfig.Shares.HasShowTrialAlert)
            {
                return;
            }
            // Set before anything is shown, so a second call already queued on the main thread
            // returns early.
            AirConfig.Shares.HasShowTrialAlert = true;

            if (showType == 2)
            {
                NSWindow win = null;
                CastMainController casMainCtrl;
                if (IsExistsCastMainController(out casMainCtrl))
                {
                    win = casMainCtrl.Window;
                }
                else
                {
                    win = showCastMainController(true).Window;
                }
                if (win != null)
                {
                    TD.Shares.Collect(null, AirModelKey.Other, AirModelKey.ShowPopoverTrial);
                    BrightWindowFront(win);
                    // The popover is shown 2 seconds later; the controller is read again at that
                    // moment and nothing happens if the window no longer has one.
                    NSTimer.CreateScheduledTimer(2, delegate {
                        var ctrl = win.WindowController;
                        if (ctrl == null)
                        {
                            return;
                        }
                        ctrl.ToObject<CastMainController>().ShowTrialPopover(days);
                    });
                    return;
                }
            }
            else
            {
                TD.Shares.Collect(null, AirModelKey.Other, AirModelKey.ShowGetApplyTrialWindow);

                if (_castReceviceTip == null)
                {
                    _castReceviceTip = new CastReceviceTipController(days, showType);
                }
                else if (_castReceviceTip.IsCloseWindow)
                {
                    _castReceviceTip = new CastReceviceTipController(days, showType);
                }

                BrightWindowFront(_castReceviceTip.Window);
                _castReceviceTip.ToCenter();
            }
        }

        /// <summary>
        /// Re-posts to the main thread, then closes the trial tip window and clears the field so
        /// the next showGetTrialAlert builds a new one. Called when the user already has a trial
        /// and on logout or knockout.
        /// </summary>
        void closeCastReceviceMember()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    closeCastReceviceMember();
                });
                return;
            }

            if (_castReceviceTip != null)
            {
                _castReceviceTip.Close();
                _castReceviceTip = null;
            }
        }

        /// <summary>
        /// Opens the help URL through AirHelper.OpenUrl.
        /// </summary>
        void showHelp()
        {
            AirHelper.OpenUrl(AirSetting.UrlGarroVikHelp, true);
        }

        /// <summary>
        /// A showPage of -1 shows the window with a null sender; any other value is passed to
        /// ShowWindow as the page. An existing controller gets Active before being shown. Order:
        /// bring front, show, then center relative to ownerWindow.
        /// </summary>
        public void ShowSetting (int showPage = -1, NSWindow ownerWindow = null)
        {
            if (_settingController == null)
            {
                _settingController = new MCSettingController();
            }
            else
            {
                _settingController.Active(ICWindowEventArgs.Empty);
            }

            BrightWindowFront(_settingController.Window);
            if (showPage == -1)
            {
                _settingController.ShowWindow(null);
            }
            else
            {
                _settingController.ShowWindow(showPage);
            }
            _settingController.ToCenter(ownerWindow);
        }

        /// <summary>
        /// True when any window of type CastMain (or subclass) sits at Floating level.
        /// BrightWindowFront, showAbout and showCastMainController read it to keep new windows at
        /// the same level.
        /// </summary>
        public bool ExistsCastWindowLevelIsFloating { 
            get
            {            
                foreach(var win in Windows)
                {
                    if (win.IsEqualOrSubclassOf<CastMain>()&&
                        win.Level == NSWindowLevel.Floating)
                    {
                        return true;
                    }
                }
                return false;
            } 
        }

        /// <summary>
        /// Applies the level to every tbNSWindow except CastMain windows, which keep their own
        /// level.
        /// </summary>
        public void SetOtherWindowLevel(NSWindowLevel windowLevel)
        {
            foreach(var win in Windows)
            {
                if (win.IsEqualOrSubclassOf<tbNSWindow>()&&!win.IsEqualOrSubclassOf<CastMain>())
                {
                    win.Level = windowLevel;
                }
            }
        }

        /// <summary>
        /// Closes the window but keeps the controller, so a later ShowSetting calls Active on the
        /// same instance instead of creating one.
        /// </summary>
        public void CloseSetting ()
        {
            if (_settingController!=null)
            {
                _settingController.Close();
            }
        }

        /// <summary>
        /// Created once with the shared AirSocket; cleared only through Feedback = null or
        /// CloseFeedback.
        /// </summary>
        public void ShowFeedback()
        {
            if (_feedback == null)
            {
                _feedback = new FeedbackController(AirSocket);
            }
            BrightWindowFront(_feedback.Window);
            _feedback.ShowWindow(this);
        }

        /// <summary>
        /// Hiding the app posts StopHomePageWatch through the socket callback; DidUnhide posts
        /// StartHomePageWatch, so the two always alternate with the app's visibility.
        /// </summary>
        public override void DidHide(NSNotification notification)
        {
            AirSocket.OnCallBack(AirMsgType.StopHomePageWatch);
        }

        public override void DidUnhide(NSNotification notification)
        {
            AirSocket.OnCallBack(AirMsgType.StartHomePageWatch);
        }

        /// <summary>
        /// Reactivating the app re-fronts the guide and tool windows through brightGuidWindow.
        /// </summary>
        public override void DidBecomeActive(NSNotification notification)
        {
            brightGuidWindow();
        }

        /// <summary>
        /// Brings forward every window that is either visible with a non-empty Identifier or
        /// minimized, except windows whose Identifier matches "castmain", which are left where they
        /// are.
        /// </summary>
        private void brightGuidWindow()
        {
            foreach (var win in Windows)
            {
                if ((!win.Identifier.IsEmpty() && win.IsVisible) || win.IsMiniaturized)
                {
                    if (!win.Identifier.Compare("castmain"))
                    {
                        BrightWindowFront(win);
                    }
                }
            }
        }

        /// <summary>
        /// Tells every window controller implementing ICWindow that the app has lost focus; windows
        /// with other controllers are skipped.
        /// </summary>
        public override void DidResignActive(NSNotification notification)
        {   
            foreach (var win in Windows)
            {
                var tbWin = win.WindowController as ICWindow;
                if (tbWin != null)
                {
                    tbWin.Deactivate(ICWindowEventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Runs on a Dock icon click. It answers false until launch finished. Unless a forced
        /// update is pending, it fronts every cast window and opens a new one if none has a
        /// controller that is not closed. Other windows are then re-fronted, and true lets AppKit
        /// carry out its normal reopen handling.
        /// </summary>
        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {            
            if (!_DidFinishLaunching)
            {
                return false;
            }
            try
            {

                lock (_lockApplicationShouldHandleReopen)
                {
                    if (AirSocket.IsForceUpdate == false)
                    {
                        bool existsCastController = false;
                        foreach (var win in Windows)
                        {
                            if (!win.Identifier.IsEmpty() && win.Identifier.Compare("castmain"))
                            {
                                win.MakeKeyAndOrderFront(this);
                                var ctrl = win.WindowController?.ToObject<CastMainController>();
                                ctrl?.BecomeResponder();
                                if (!existsCastController)
                                {
                                    // Latches to true at the first controller whose IsClosed is
                                    // false; a window without a cast controller makes ctrl null,
                                    // and null == false is false, so it does not count.
                                    existsCastController = ctrl?.IsClosed == false;
                                }
                            }
                        }

                        if (!existsCastController)
                        {
                            showCastMainController(true);
                        }
                         
                    }
                    brightGuidWindow();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ApplicationShouldHandleReopen");
            }
            
            return true;
        }

        /// <summary>
        /// Returns the first cast window controller that is currently connecting, or null.
        /// ApplicationShouldTerminate uses it to decide whether quitting needs confirmation.
        /// </summary>
        CastMainController existsConnectMainController()
        {
            CastMainController cmc = null;
            foreach (var win in Windows)
            {
                if (!win.Identifier.IsEmpty() && win.Identifier.Compare("castmain"))
                {
                    var ctrl = win.WindowController.ToObject<CastMainController>();
                    if (ctrl.IsConnecting)
                    {
                        cmc = ctrl;
                    }
                    if (cmc != null)
                    {
                        break;
                    }
                }
            }
            return cmc;
        }

        /// <summary>
        /// Returns the first "dock" window controller whose desktop share is running, or null; the
        /// companion of existsConnectMainController.
        /// </summary>
        DockWindowController existsShareDesktopController()
        {
            DockWindowController dContrl = null;
            foreach (var win in Windows)
            {
                if (!win.Identifier.IsEmpty() && win.Identifier.Compare("dock"))
                {
                    var ctrl = win.WindowController.ToObject<DockWindowController>();
                    if (ctrl.IsRunning)
                    {
                        dContrl = ctrl;
                    }
                    if (dContrl != null)
                    {
                        break;
                    }
                }
            }
            return dContrl;
        }

        /// <summary>
        /// Quits at once after a confirmed prompt or when nothing is active. If a cast is
        /// connecting or a desktop share is running, it shows a Yes/No alert on that window (cast
        /// window preferred when both exist) and answers Cancel; the Alternate button sets
        /// _ShouldTerminate and calls Terminate again, which then returns Now.
        /// </summary>
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            if (_ShouldTerminate == true)
            {
                return NSApplicationTerminateReply.Now;
            }
            var castMax = existsConnectMainController();
            var shareDeskMax = existsShareDesktopController();
            if (castMax != null || shareDeskMax != null)
            {
                var window = castMax != null ? castMax.WindowController.Window : shareDeskMax.WindowController.Window;

                if (castMax != null)
                {
                    castMax.IsHideCursor = false;
                }
                AirAlert alert = new AirAlert(Common.GetApplicationName(),
                    "Common_No".LocalString(),
                    "Common_Yes".LocalString(),
                    "Cast_ShouldTerminate_Tip".LocalString()
                )
                {
                    Action = new Action<nint, nint>((code, showAgain) =>
                    {
                        if (code == (int)AirAlertButtonEnum.Alternate)
                        {
                            _ShouldTerminate = true;
                            NSApplication.SharedApplication.Terminate(this);
                        }
                    }),
                    DocWindow = window
                };

                if (castMax != null)
                {
                    castMax.ShowAlert(alert);
                }
                else
                {
                    shareDeskMax.ShowAlert(alert);
                }

                return NSApplicationTerminateReply.Cancel;
            }
            return NSApplicationTerminateReply.Now;
        }

        /// <summary>
        /// Creates a square status bar item. The template image lets AppKit tint the icon for light
        /// and dark menu bars, and the alternate image is shown while it is highlighted. No target
        /// is set, so AppKit sends the action up the responder chain, where statusItem_Acion on
        /// this delegate receives it.
        /// </summary>
        void showStatusView()
        {
            try
            {
                var img = "menuBar_aridroid_normal.png".LocalImage();
                var imgWhite = "menuBar_aridroid_white.png".LocalImage();
                _statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
                _statusItem.Button.Image = img.SetTemplate(true);
                _statusItem.Button.AlternateImage = imgWhite;
                _statusItem.Button.Action = new Selector("statusItem_Acion:");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "showStatusView");
            }
        }

        /// <summary>
        /// Only posts ClickStatusView; airSocket_Callback decides whether to open a cast window.
        /// </summary>
        [Export("statusItem_Acion:")]
        void statusItem_Acion(NSObject sender)
        {
            AirSocket.OnCallBack(AirMsgType.ClickStatusView);
        }

        /// <summary>
        /// Shutdown steps in order: re-enable screen sleep, close cast windows and desktop shares,
        /// stop Bluetooth and AirPlay, log out if the socket was connected, close both pipe
        /// sockets, stop the RTC services, dispose config, abort managed threads, save collected
        /// actions, record the terminate time and remove the status item. Everything sits in one
        /// try, so an exception skips all remaining steps.
        /// </summary>
        void whenTerminate ()
        {
            try
            {
                IOKit.EnableScreenSleep();
                closeAllCastMainWindows();
                MyBluetooth.StopService();
                if (iOSAirPlay.Status == CastPlayStateEnum.Casting)
                {
                    iOSAirPlay.StopService("whenTerminate");
                }
                // The previous state is captured before it is overwritten with Terminate, so the
                // logout decision uses the state from before shutdown began.
                var socketstate = AirSocket.SocketState;
                AirSocket.SocketState = GarroVikStateEnum.Terminate;
                if (socketstate == GarroVikStateEnum.Connected)
                {
                    AirSocket.Logout(false, false, true);
                }
                if (AirSocket.CastClient != null)
                {
                    AirSocket.CastClient.PipeWebSocket.Close("WillTerminate", true, true);
                }
                if (AirSocket.ShareClicent != null)
                {
                    AirSocket.ShareClicent.PipeWebSocket.Close("WillTerminate", true, true);
                }
                if (AirRTCDaemon.Shares.IsStarted)
                {
                    AirRTCDaemon.Shares.Stop("", false);
                }

                if (AirRTCLiving.Shares.IsStarted)
                {
                    AirRTCLiving.Shares.Stop("");
                }

                AirConfig.Shares.Dispose();
                ThreadManager.Shares.AbortAll();
                AirActionCollectDB.ShareInstance.SaveDataTable();
                // Read back by postLaunchTimeLog on the next launch to compute how long this
                // session lasted.
                AirConfig.Shares.TerminateTime = DateTimeHelper.CurrentUnixMilliseconds;
                if (_statusItem != null)
                {
                    NSStatusBar.SystemStatusBar.RemoveStatusItem(_statusItem);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "whenTerminate");
            }
        }

        /// <summary>
        /// Cast windows are closed with their running flag passed along; "dock" windows stop their
        /// desktop share with Finish status. A failure on one window ends the loop for all later
        /// windows.
        /// </summary>
        void closeAllCastMainWindows ()
        {
            try
            {
                foreach (var win in Windows)
                {
                    if (win.Identifier.Compare("castmain"))
                    {
                        CastMainController ctrl = win.WindowController.ToObject<CastMainController>();
                        ctrl.CloseWindow(false, ctrl.IsRunning, false, false);
                    }
                    else if (win.Identifier.Compare("dock"))
                    {
                        win.WindowController.ToObject<DockWindowController>().StopShareDesktop(null, StreamingLogStatusEnum.Finish, false, true, false, "closeAllCastMainWindows");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "closeAllWindows");
            }
        }

        /// <summary>
        /// Blocks in the modal loop until StopModal is called; the flag tells EndSheet which way to
        /// dismiss the window.
        /// </summary>
        public void RunModal(NSWindow window)
        {
            _isRunModalWindow = true;
            NSApplication.SharedApplication.RunModalForWindow(window);
            _isRunModalWindow = false;
        }

        /// <summary>
        /// Marks the window to be released when it closes, then stops the modal session if RunModal
        /// is active or ends it as a sheet otherwise. The ReleasedWhenClosed step has its own try,
        /// so a failure there still dismisses the window.
        /// </summary>
        public void EndSheet(NSWindow window)
        {
            try
            {
                if (window != null)
                {
                    window.ReleasedWhenClosed = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "EndSheet");
            }

            if (_isRunModalWindow)
            {
                NSApplication.SharedApplication.StopModal();
            }
            else
            {
                NSApplication.SharedApplication.EndSheet(window);
            }
        }

        /// <summary>
        /// The running-applications list for this app's identifier includes this process, so a
        /// length above 1 means another copy is running and this one asks to quit.
        /// </summary>
        public override void WillFinishLaunching(NSNotification notification)
        {
            try
            {
                if (NSRunningApplication.GetRunningApplications(Common.GetAppSKU()).Length > 1)
                {
                    Log.Debug("exists app");
                    ExitApp();
                }
                Log.Information("================================= Start =======================================");
                Log.Information("MainScreenFrame: {0}, MacOS: {1}, Graphics Chipset Model: {2}, SerialNumber: {3}, Version: {4}, UUID: {5}",
                    Common.GetMainScreenSize(), Common.GetMacOSVersion(),
                    Common.GetGraphicsInfo(), Common.GetMacSerialNumber(), Common.GetSoftVersion(), Common.GetMacUUID());
                AirHelper.ChmodFolder("../MonoBundle/");
                AirHelper.ChmodFolder("../Resources/");
                // Runs before DidFinishLaunching, so it precedes the login, update and upload work
                // started there.
                AirSetting.LoadDomain();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "WillFinishLaunching");
            }
        }

        /// <summary>
        /// Runs on a background thread. The log cutoff is seven days back, formatted yyyyMMdd and
        /// parsed as an integer so it can be compared numerically; a later day always gives a
        /// larger number. The four image cache folders are deleted at every launch.
        /// </summary>
        void deleteHistory()
        {
            ThreadManager.Shares.Start("deletehistory", () =>
            {
                DateTime sevenAgoDate = DateTime.Now;
                sevenAgoDate = sevenAgoDate.AddDays(-7);
                Log.DeleteHistoryLog(sevenAgoDate.ToString("yyyyMMdd").ToInt32());
                FileHelper.DeletePhotoPrevViewCacheFolder();
                FileHelper.DeletePhotoThumbnailCacheFolder();
                FileHelper.DeletePersonImageCacheFolder();
                FileHelper.DeleteContactImageCacheFolder();
            }, null, ThreadPriority.Normal);
        }


        /// <summary>
        /// Subscribes once from DidFinishLaunching; C# events add a handler per subscription, so
        /// calling this again would make every handler run twice.
        /// </summary>
        void initActions()
        {
            iOSAirPlay.ConnectChanged += myAirPlay_ConnectChanged;
            iOSAirPlay.StatusChanged += myAirPlay_StatusChanged;
            SCNetworkReachability.Shares.NetworkConnectChange += networkConnectChange;
            AirSocket.CallBack += airSocket_Callback;
            AirSocket.LoginCallBack += airSocket_LoginCallBack;
        }

        /// <summary>
        /// Every login result calls initUsbListen, which does work only once, so USB detection
        /// starts after the first login result, or 3 seconds after launch when there is no
        /// auto-login. Failures re-query the trial and, when the socket state is None, clear and
        /// save the token so it is not reused. Success enables Switch Account, queries the trial,
        /// starts push listening and closes the trial tip if a trial is already held.
        /// </summary>
        void airSocket_LoginCallBack(object sender, AirEventArgs e)
        {
            Log.Debug("airSocket_LoginCallBack->{0}", e.Type);
            initUsbListen();

            switch (e.Type)
            {
                case AirMsgType.UserLoginFailed:
                case AirMsgType.UserLoginReturnErrorCode:
                case AirMsgType.UserLoginAccountDoesnotExist:
                case AirMsgType.UserLoginPasswordIsNotCorrect:
                case AirMsgType.UserLoginTokenInvalid:
                case AirMsgType.UserLoginFailedCountNimiety:
                case AirMsgType.UserLoginMaintenance:
                case AirMsgType.UserAccountDoesNotMatch:
                case AirMsgType.UserLoginVersionIsLow:
                case AirMsgType.UnsupportTwoStepAuth:
                case AirMsgType.UserLoginNetworkInvalid:
                    doGetTrialTask();
                    if (airSocket.SocketState == GarroVikStateEnum.None)
                    {
                        AirConfig.Shares.MainToken.Clear();
                        AirConfig.Shares.SaveSetting();
                    }
                    break;
                case AirMsgType.UserLoginSuccess:
                    DisableSwitchAccount = false;
                    doGetTrialTask();
                    airSocket.StartPushListen();
                    if (airSocket.IsValid() && airSocket.User.HasGetTrial)
                    {
                        closeCastReceviceMember();
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Lower-case alias of the public AirSocket property; both return AirSocket.Shares.
        /// </summary>
        private AirSocket airSocket
        {
            get
            {
                return AirSocket.Shares;
            }
        }

        /// <summary>
        /// Handles raw USB events on the main thread. Refresh events only post RefreshDevices. On
        /// connect only Android devices are handled here; iOS devices arrive through
        /// mobileDeviceManager_ConnectionChanged. On disconnect the device is dropped from the iOS
        /// manager when it is iOS, RemoveDevice is posted and its cast window is closed or stopped.
        /// </summary>
        void usbDetector_ConnectChanged(USBDeviceConnectEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    usbDetector_ConnectChanged(e);
                });
                return;
            }


            try
            {
                var device = e.Device;
                if (e.IsRefresh)
                {
                    airSocket.OnCallBack(AirMsgType.RefreshDevices);
                    return;
                }

                Log.Write("usbDetector_ConnectChanged->Connected:{0},Device:{1}", e.Connected, e.Device?.Info);

                if (e.Connected == true)
                {
                    if (device.IsAndroid())
                    {
                        airSocket.OnCallBack(AirMsgType.AddDevice, device);
                        // Auto-casting needs the USB setting on, Android 5 or later and cast
                        // entitlement; showTipWin is false so plugging in a phone never opens an
                        // upgrade window.
                        if (AirConfig.Shares.AllowUsbConnect && device.IsAndroidEqualOrGreater5x() && CanUseCastPlay(device, false))
                        {
                            // Only one Android USB cast at a time: any registered Android device
                            // already casting over USB stops this one.
                            if (AirSocket.CastDevices.Exists(aa => aa != null && aa.IsUsbPlay == true && aa.HasUsbPlay == true && aa.IsAndroid()))
                            {
                                Log.Debug("mobileDeviceManager exists a usb connect");
                                return;
                            }
                            // HasUsbPlay is nullable and any value, true or false, means this
                            // device was already handled, so a repeated connect event does not
                            // open a second window.
                            if (device.HasUsbPlay.HasValue)
                            {
                                Log.Debug("{0} IsUsbConnected={1}", device.Info, device.HasUsbPlay);
                                return;
                            }


                            // Past the concurrency limit the device is marked, registered and
                            // given a cast window; marking it first is what the HasUsbPlay check
                            // above relies on.
                            if (CheckConnectCount(device, null))
                            {
                                device.HasUsbPlay = true;
                                AirSocket.AddCastDevice(device);
                                showCastMainWindow(device, false);
                            }
                        }
                    }
                }
                else
                {
                    if (device.IsiOS())
                    {
                        _mobileDeviceManager.OnRemoveDevice(device.DeviceID);
                    }
                    airSocket.OnCallBack(AirMsgType.RemoveDevice, device);
                    closeUsbWindow(device.DeviceID);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "usbDetector_ConnectChanged");
            }
        }

        /// <summary>
        /// Kills adb first. Default hotkeys are seeded only when config has no HotKeys entry;
        /// stored values are strings, some a modifier prefix and key code joined by '^', others a
        /// bare F-key code. Zero mouse limits become 1 and 50, and a clear count of -1 becomes 0.
        /// startAirPlay sits outside the try, so it runs even when config setup threw.
        /// </summary>
        void initApp()
        {
            AirHelper.KillAdb();
            try
            {
                if (!AirConfig.Shares.Exists("HotKeys"))
                {
                    AirConfig.Shares.SetHotKeys("UnlockMouse", "2^" + 53);
                    AirConfig.Shares.SetHotKeys("Home", ((int)KeyCodeString.F1).ToString());
                    AirConfig.Shares.SetHotKeys("Recent", ((int)KeyCodeString.F2).ToString());
                    AirConfig.Shares.SetHotKeys("Back", ((int)KeyCodeString.F3).ToString());
                    AirConfig.Shares.SetHotKeys("ControlCenter", ((int)KeyCodeString.F4).ToString());
                    AirConfig.Shares.SetHotKeys("Notice", ((int)KeyCodeString.F5).ToString());
                    AirConfig.Shares.SetHotKeys("ScrollUp", "1^" + 126);
                    AirConfig.Shares.SetHotKeys("ScrollDown", "1^" + 125);
                }
                AirConfig.Shares.Initial();
                if (AirConfig.Shares.MouseMoveLimitMin == 0)
                {
                    AirConfig.Shares.MouseMoveLimitMin = 1;
                }

                if (AirConfig.Shares.MouseMoveLimitMax == 0)
                {
                    AirConfig.Shares.MouseMoveLimitMax = 50;
                }

                if (AirConfig.Shares.MouseMaxClearCount == -1)
                {
                    AirConfig.Shares.MouseMaxClearCount = 0;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initApp");
            }
            startAirPlay();
        }

        /// <summary>
        /// Creates the manager once and subscribes before StartListen, so events raised as soon as
        /// listening starts already reach the handlers.
        /// </summary>
        void initMobileDeviceManager()
        {
            if (_mobileDeviceManager == null)
            {
                _mobileDeviceManager = MobileDeviceManager.Instance();
                _mobileDeviceManager.ConnectionChanged += mobileDeviceManager_ConnectionChanged;
                _mobileDeviceManager.ConnectFailed += mobileDeviceManager_ConnectFailed;
                _mobileDeviceManager.StartListen();
                Log.Debug("initMobileDeviceManager");
            }
        }

        /// <summary>
        /// After a failed iOS connection the device is removed from ConnectedDevices, then added
        /// back and announced with AddDevice if the USB detector still lists it, so a device that
        /// is still plugged in stays in the device list.
        /// </summary>
        void mobileDeviceManager_ConnectFailed(object sender, ConnectFailedEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    mobileDeviceManager_ConnectFailed(sender, e);
                });
                return;
            }

            try
            {
                var device = (iPhoneDevice)sender;
                var action = e.ErrorCode;
                _mobileDeviceManager.ConnectedDevices.RemoveAll(aa => aa != null && aa.Equals(device.DeviceID, false));

                if (USBDetector.Share.GetUSBDevices.Exists(aa => aa != null && aa.Equals(device.DeviceID, true)))
                {
                    _mobileDeviceManager.ConnectedDevices.Add(device);
                    airSocket.OnCallBack(AirMsgType.AddDevice, new AirDevice()
                    {
                        DeviceType = AirDeviceType.Apple,
                        DeviceID = device.DeviceID,
                        iPhoneDevice = device
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "mobileDeviceManager_ConnectFailed");
            }
        }

        /// <summary>
        /// Builds the USB list shown to the user: Android devices from the detector (duplicates
        /// dropped), then iOS devices from the manager that the detector still lists, tagged as
        /// iOSUsb. Each Index is the position in AllUSBDevices (FindIndex gives -1 when absent),
        /// and the list is sorted by it. On an exception the partial list built so far is returned.
        /// </summary>
        public List<AirDevice> UsbDevices
        {
            get
            {
                List<AirDevice> devices = new List<AirDevice>();
                try
                {
                    var usbDevices = USBDetector.Share.GetUSBDevices;
                    foreach (var aitem in USBDetector.Share.Devices.ToArray())
                    {
                        if(aitem.IsAndroid()&&!devices.Any(aa => aa.Equals(aitem, false)))
                        {
                            devices.Add(aitem);
                        }
                    }
                    if (_mobileDeviceManager != null)
                    {
                        foreach (var aitem in _mobileDeviceManager.ConnectedDevices.ToArray())
                        {
                            if (usbDevices.Exists(aa => aa != null && aa.Equals(aitem.DeviceID, true)))
                            {
                                devices.Add(new AirDevice(aitem) { CastType = CastTypeEnum.iOSUsb });
                            }
                        }
                    }

                    foreach (var  aitem in devices)
                    {
                        aitem.Index = USBDetector.Share.AllUSBDevices.FindIndex(aa => aa != null && aa.Equals(aitem, true));

                    }
                    devices.Sort(AirSort.Instance.SortForDeviceByIndex);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "UsbDevices");
                }
                return devices;
            }
        }

        /// <summary>
        /// On Add it announces the device, then auto-casts only when USB connect is allowed or the
        /// device is already registered, the user is entitled (checked silently) and no other iOS
        /// USB cast is running. An existing window must be idle (None or Error); without a window,
        /// a device whose HasUsbPlay has a value is skipped. On Removed it waits, then sets
        /// e.Cancel when the detector still lists the device; otherwise it removes, announces and
        /// closes the device.
        /// </summary>
        void mobileDeviceManager_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    mobileDeviceManager_ConnectionChanged(sender, e);
                });
                return;
            }

            Log.Write("mobileDeviceManager_ConnectionChanged->{0},Action:{1},HadUsbPlay:{2},DeviceRef:{3}", e.Device?.Info, e.Action, e.Device?.HasUsbPlay, e.Device?.DeviceRef);
            try
            {
                var device = e.Device;
                if (device != null)
                {
                    if (e.Action == DeviceAction.Add)
                    {
                        airSocket.OnCallBack(AirMsgType.AddDevice, new AirDevice()
                        {
                            DeviceType = AirDeviceType.Apple,
                            DeviceID = device.DeviceID,
                            iPhoneDevice = device
                        });


                        var airDevice = new AirDevice(device);
                        var win = GetDeviceWindow(device.DeviceID);
                        var findDevice = airSocket.CastDevices.Find(aa => aa != null && aa.Equals(device.DeviceID, false));
                        if (AirConfig.Shares.AllowUsbConnect || findDevice != null)
                        {
                            if (CanUseCastPlay(airDevice, false))
                            {
                                if (findDevice != null)
                                {
                                    // A registered entry gets the new iPhoneDevice object so later
                                    // casts use the current connection.
                                    findDevice.iPhoneDevice = device;
                                }

                                if (AirSocket.CastDevices.Exists(aa => aa != null && aa.IsUsbPlay && aa.HasUsbPlay == true && aa.IsiOS() && !aa.Equals(device, false)))
                                {
                                    var existsDevice = AirSocket.CastDevices.Find(aa => aa != null && aa.IsUsbPlay && aa.HasUsbPlay == true && aa.IsiOS() && !aa.Equals(device, false));
                                    Log.Debug("mobileDeviceManager exists a usb connect device {0}", existsDevice != null ? existsDevice.Info : "is null");
                                    return;
                                }

                                var canConnect = true;
                                if (win != null)
                                {
                                    canConnect =
                                    win.ConnectStatus == StatusEnum.None ||
                                    win.ConnectStatus == StatusEnum.Error;
                                }
                                else if (device.HasUsbPlay.HasValue)
                                {
                                    Log.Debug("{0} HadUsbPlay={1}", device.Info, device.HasUsbPlay);
                                    canConnect = false;
                                }
                                if (canConnect && CheckConnectCount(airDevice, null))
                                {
                                    AirSocket.AddCastDevice(airDevice);
                                    showCastMainWindow(airDevice, false);
                                }
                            }
                        }
                        else
                        {
                            Log.Write("mobileDeviceManager_ConnectionChanged->AllowUsbConnect={0},findDevice is {1}", AirConfig.Shares.AllowUsbConnect, findDevice == null ? "null" : "not null");
                        }
                    }
                    else if (e.Action == DeviceAction.Removed)
                    {
                        // This runs on the main thread, so the one-second wait blocks the UI; the
                        // detector list is checked after it.
                        Common.WaitSeconds(1, "mobileDeviceManager_ConnectionChanged");
                        e.Cancel = USBDetector.Share.GetUSBDevices.Exists(aa => aa.Equals(device.DeviceID, true));
                        if (!e.Cancel)
                        {
                            _mobileDeviceManager.ConnectedDevices.RemoveAll(aa => aa != null && aa.Identifier.Compare(device.Identifier));
                            Log.Debug("device dont exists {0}", device.Info);
                            airSocket.OnCallBack(AirMsgType.RemoveDevice, new AirDevice()
                            {
                                DeviceType = AirDeviceType.Apple,
                                DeviceID = device.DeviceID,
                                iPhoneDevice = device
                            });
                            closeUsbWindow(device.DeviceID);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "mobileDeviceManager_ConnectionChanged");
            }
        }

        /// <summary>
        /// For a registered device it marks UserDisconnected and posts RtcUserDisconnected when the
        /// window is running, RtcUserCancelConnect when it is connecting, or closes an idle window
        /// directly. For an unregistered device only a window in None or Error state is closed; a
        /// busy one is left alone.
        /// </summary>
        void closeUsbWindow(string deviceId)
        {
            var win = GetDeviceWindow(deviceId);
            var aible = airSocket.CastDevices.Find(aa => aa != null && aa.Equals(deviceId, false));
            if (aible != null)
            {
                aible.CastPlayState = CastPlayStateEnum.UserDisconnected;
                if (win != null && win.IsRunning)
                {
                    airSocket.OnCallBack(AirMsgType.RtcUserDisconnected, aible);
                }
                else if (win != null && win.IsConnecting)
                {
                    airSocket.OnCallBack(AirMsgType.RtcUserCancelConnect, aible);
                }
                else if (win != null)
                {
                    win.CloseWindow(false, false, false, false);
                }
            }
            else if (win != null)
            {
                if (win.ConnectStatus == StatusEnum.None || win.ConnectStatus == StatusEnum.Error)
                {
                    win.CloseWindow(false, false, false, false);
                }
            }
        }

        /// <summary>
        /// Returns the first cast window bound to this device ID, or null.
        /// </summary>
        public CastMainController GetDeviceWindow(string deviceId)
        {
            CastMainController win = null;
            foreach (var aitem in Windows)
            {
                if (!aitem.Identifier.IsEmpty() && aitem.Identifier.Compare("castmain"))
                {
                    CastMainController ctrl = aitem.WindowController.ToObject<CastMainController>();
                    if (ctrl != null && ctrl.CurrentDevice != null && ctrl.CurrentDevice.Equals(deviceId, false))
                    {
                        win = ctrl;
                        break;
                    }
                }
            }
            return win;
        }

        /// <summary>
        /// True when some cast window is running an iOS device over USB.
        /// </summary>
        bool existsiOSUsbWindow ()
        {
            bool isExists = false;
            foreach (var aitem in Windows)
            {
                if (!aitem.Identifier.IsEmpty() && aitem.Identifier.Compare("castmain"))
                {
                    CastMainController ctrl = aitem.WindowController.ToObject<CastMainController>();
                    if (ctrl!=null && ctrl.CurrentDevice != null && ctrl.IsRunning && ctrl.CurrentDevice.IsUsbPlay && ctrl.CurrentDevice.IsiOS())
                    {
                        isExists = true;
                        break;
                    }
                }
            }
            return isExists;
        }

        /// <summary>
        /// Keeps one feedback window at a time; a new controller is made only when there is none or
        /// the previous one is closed.
        /// </summary>
        void showAirPlayFeedback(string deviceId)
        {
            if (_airPlayFeedbackController != null && !_airPlayFeedbackController.IsClosed)
            {
                return;
            }

            _airPlayFeedbackController = new AirPlayFeedbackController(deviceId);
            _airPlayFeedbackController.ShowWindow(null);
        }

        /// <summary>
        /// Reports the previous session when both stamps exist: launch time, duration and type "1".
        /// Example: launch 1,000,000 ms and terminate 1,600,000 ms report a 600,000 ms session.
        /// Then stamps the new launch. A first run has no stamps and reports nothing.
        /// </summary>
        void postLaunchTimeLog()
        {
            long ln = AirConfig.Shares.LaunchTime;
            long td = AirConfig.Shares.TerminateTime;
            if (ln != 0 && td != 0)
            {
                AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendPCStartUpStat, new object[] { ln, td - ln, "1" });
            }
            AirConfig.Shares.LaunchTime = DateTimeHelper.CurrentUnixMilliseconds;
        }

        /// <summary>
        /// Launch sequence: config and AirPlay, cache cleanup, event subscriptions, Bluetooth, PC
        /// config fetch and a first data upload, resource extraction, a delayed update check,
        /// auto-login or its fallback, then the main timer, menus, language, status item, first
        /// cast window and URL handler. Exceptions are logged, and the finally block still marks
        /// launch as finished.
        /// </summary>
        public override void DidFinishLaunching(NSNotification notification)
        {
            try
            {
                initApp();
                deleteHistory();
                initActions();
                startBluetoothService();
                AirConfig.Shares.LastTimeOS = Common.GetMacOSVersion();
                AirDataCollector.Shares.AddTask(AirSocket.GetPCConfig);
                startToSendOperateData(true);
                AirConfig.Shares.LastUpdateDateTime = string.Empty;
                string actVersion = Common.GetSoftVersion();
                // On a version change the old version is recorded, the new one stored, the
                // extracted resources deleted and config upgraded; with the folder gone,
                // unzipResourceFile below extracts again.
                if (!actVersion.Compare(AirConfig.Shares.Version))
                {
                    AirConfig.Shares.LastUpdateVersion = AirConfig.Shares.Version;
                    AirConfig.Shares.Version = actVersion;
                    FileHelper.DeleteExtendResourceFolder();
                    AirConfig.Shares.Update();
                }
                // An empty argument makes unzipResourceFile pick the newer of the bundled and
                // downloaded archives.
                unzipResourceFile(string.Empty);

                // Called when HTML resources are checked; the event value is passed on as the
                // archive path to extract.
                ResourcesHelper.CheckHtmlResouce((sender, e) =>
                {
                    unzipResourceFile(e.Value.ToString());
                });

                // The first update check runs 2 seconds after launch; the main timer repeats it
                // once a day.
                NSTimer.CreateScheduledTimer(2, delegate
                {
                    AirHelper.CheckSoftUpdate(false, null, false, true, null, "");
                });
                
                // With auto-login, the trial query and USB listening start from
                // airSocket_LoginCallBack once login answers; without it they start after 3
                // seconds.
                if (AirConfig.Shares.AutoLogin && AirConfig.Shares.MainToken.IsValid)
                {
                    doLogin(postLaunchTimeLog);
                }
                else
                {
                    postLaunchTimeLog();
                    NSTimer.CreateScheduledTimer(3, delegate {
                        doGetTrialTask();
                        initUsbListen();
                    });
                }

                runMainTimer();
                hideSubMenuItems();
                initControlActions();
                // Assigning the language also runs initControlTitles, so the menu gets its titles
                // here.
                CurrentLanguage = AirConfig.Shares.LanguageName;
                // Disabled until a UserLoginSuccess callback turns it back on.
                DisableSwitchAccount = true;
                showStatusView();
                showCastMainController(true);
                // Registers handleUrlEvent for the Apple Event sent when the app is asked to open
                // a URL.
                NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this, new Selector("handleUrlEvent:"), AEEventClass.Internet, AEEventID.GetUrl);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DidFinishLaunching");
            }
            finally
            {
                _DidFinishLaunching = true;
            }
        }

        /// <summary>
        /// Starts Bluetooth on a managed background thread so launch does not wait for it.
        /// </summary>
        void startBluetoothService()
        {
            ThreadManager.Shares.Start("startBluetoothService", () =>
            {
                MyBluetooth.StartService();
            }, null, ThreadPriority.Normal);
        }

        /// <summary>
        /// Set only after both the USB detector and the iOS manager started, so a failure leaves it
        /// false and the next call tries again.
        /// </summary>
        private bool _initUsbListen = false;
        void initUsbListen()
        {
            if (_initUsbListen)
            {
                return;
            }
            Log.Debug("initUsbListen");
            try
            {
                USBDetector.Share.Start(usbDetector_ConnectChanged);
                initMobileDeviceManager();
                _initUsbListen = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initUsbListen");
            }
        }

        /// <summary>
        /// Polls reachability up to 30 times, 0.2 seconds apart (about 6 seconds), and logs in with
        /// the saved account and token once the network is up; if it never comes up, no login is
        /// attempted. The action runs in both cases, on this background thread.
        /// </summary>
        void doLogin(Action action)
        {
            ThreadManager.Shares.Start("doLoginThread", () =>
            {
                //network check
                int cAtempt = 0;
                while (cAtempt < 30)
                {
                    if (SCNetworkReachability.Shares.NetworkIsConnected)
                    {
                        string account = AirConfig.Shares.UserAccount;
                        string token = AirConfig.Shares.MainToken.Token;
                        airSocket.Login(account, token, true);
                        break;
                    }
                    cAtempt++;
                    Utility.WaitSeconds(0.2, "doLogin");
                }
                action?.Invoke();

            }, null, ThreadPriority.Normal);
        }

        /// <summary>
        /// The order of the checks matters because a passing result writes the last-shown time, so
        /// reading the property counts as showing the alert. Logged-in users are offered the trial
        /// at most every 3 days, others at most every 7. Example: logged in and last shown 2 days
        /// ago gives 2 &lt; 3, so false, with no stamp written.
        /// </summary>
        bool allowsShowTrialAlert
        {
            get
            {
                if (AirConfig.Shares.HasShowTrialAlert)
                {
                    return false;
                }
                if ( AirConfig.Shares.IsFirstRun&&!airSocket.IsValid())/*首次运行，不用登录，不显示，除非是断网造成的*/
                {
                    return false;
                }
                if (!AirConfig.Shares.AlwaysShowTrialAlert)
                {
                    return false;
                }
                if (!AllowsGetTrial)
                {
                    return false;
                }
                if (airSocket.IsValid())
                {
                    if (DateTimeHelper.GetDiffDayWithToDay(AirConfig.Shares.LastShowTrialAlertForLogin) < 3)
                    {
                        return false;
                    }
                    AirConfig.Shares.LastShowTrialAlertForLogin = DateTime.Now;
                }
                else
                {
                    if (DateTimeHelper.GetDiffDayWithToDay(AirConfig.Shares.LastShowTrialAlertForNotLogin) < 7)
                    {
                        return false;
                    }
                    AirConfig.Shares.LastShowTrialAlertForNotLogin = DateTime.Now;
                }
                return true;
            }
        }

        /// <summary>
        /// Public entry point for the same trial query and alert flow used after login.
        /// </summary>
        public void GetTrial()
        {
            doGetTrialTask();
        }

        /// <summary>
        /// Closes the trial tip if a trial is already held, then queries the trial in the
        /// background. The callback runs on that worker thread; showGetTrialAlert re-posts itself
        /// to the main thread. showType is 1 when logged in and 2 otherwise, and RefreshUserInfo is
        /// posted after every successful query.
        /// </summary>
        void doGetTrialTask()
        {
            if (airSocket.IsValid() && airSocket.User.HasGetTrial)
            {
                closeCastReceviceMember();
            }
            doQueryTrialThread((days) => {
                // days > 0 is tested first, so allowsShowTrialAlert, which writes a timestamp, is
                // evaluated only when a trial is actually available.
                if (days > 0 && allowsShowTrialAlert)
                {
                    int showType = airSocket.IsValid() ? 1 : 2;
                    showGetTrialAlert(days, showType);
                }
                airSocket.OnCallBack(AirMsgType.RefreshUserInfo, "doGetTrialTask");
            });
        }

        /// <summary>
        /// A result of -1 means the query failed: TrialDays stays unchanged and the callback is not
        /// invoked. Any other value is cached before the callback runs.
        /// </summary>
        void doQueryTrialThread(Action<int> action)
        {
            ThreadManager.Shares.Start("doCanTrial", () =>
            {
                int days = airSocket.LocalCanGetTrial();
                if (days != -1)
                {
                    AirConfig.Shares.TrialDays = days;
                    action?.Invoke(days);
                }

            }, null, ThreadPriority.Normal);
        }

        /// <summary>
        /// Only forwards the status change as AirPlayStatus for listeners on the socket callback.
        /// </summary>
        void myAirPlay_StatusChanged(object sender, EventArgs e)
        {
            AirSocket.OnCallBack(AirMsgType.AirPlayStatus);
        }

        /// <summary>
        /// Shows the upgrade, login or trial offer when casting is not allowed. Analytics keys
        /// depend on login state and on USB versus AirPlay, and use log code 6 is sent. An open
        /// request-tip window of type FreeCastPlay is refreshed in place; otherwise a new tip
        /// window is created.
        /// </summary>
        void showFreeCastPlayAlert(AirDevice device, bool isUsbPlay = false)
        {
            CastRequestTipController win = null;
            if(AirSocket.IsValid())
            {
                TD.Shares.Collect(null, AirModelKey.RequstWindow, isUsbPlay ? AirModelKey.ShowAlertForWanAndFreeUsbPlay : AirModelKey.ShowAlertForWanAndFreeAirPlay);
            }
            else
            {
                TD.Shares.Collect(null, AirModelKey.RequstWindow, isUsbPlay ? AirModelKey.ShowAlertForWanAndNotLoginUsbPlay : AirModelKey.ShowAlertForWanAndNotLoginAirPlay);
            }
            
            AirDataCollector.Shares.SendUseLog(device, 6);
            foreach (var aitem in Windows)
            {
                if (aitem.Identifier.Compare("requestTip"))
                {
                    CastRequestTipController ctrl = aitem.WindowController.ToObject<CastRequestTipController>();
                    if (!ctrl.IsClosedWindow)
                    {
                        win = ctrl;
                        break;
                    }
                }
            }

            var args = new CastRequestTipEventArgs()
            {
                Device = device,
                ShowTipType = ShowCastTipEnum.FreeCastPlay,
                ShowTrialButton = AllowsGetTrial,
                Action = delegate (bool closeBySelf, ResponseCodeEnum code, int allowCode)
                {
                    if (code == ResponseCodeEnum.upgrade)
                    {
                        TD.Shares.Collect(null, AirModelKey.RequstWindow, isUsbPlay ? AirModelKey.ClickUpgradForWanAndFreeUsbPlay : AirModelKey.ClickUpgradForWanAndFreeAirPlay);
                        if (isUsbPlay)
                        {
                            if (device != null)
                            {
                                AirHelper.GoGarroVikPremium(device.IsAndroid() ? AirPayFromType.OpenUsbAndroid : AirPayFromType.OpenUsbIOS);
                            }
                            else
                            {
                                AirHelper.GoGarroVikPremium(AirPayFromType.GoVip);
                            }

                        }
                        else
                        {
                            AirHelper.GoGarroVikPremium(AirPayFromType.UpgradeAirPlay);
                        }
                    }
                    else if (code == ResponseCodeEnum.login)
                    {
                        TD.Shares.Collect(null, AirModelKey.RequstWindow, isUsbPlay ? AirModelKey.ClickLoginlForWanAndNotLoginUsbPlay : AirModelKey.ClickLoginlForWanAndNotLoginAirPlay);
                        ShowMainWindow();
                    }
                    else if (code == ResponseCodeEnum.getTrial)
                    {
                        // Trial source code: USB gives 9 when logged in and 8 otherwise, AirPlay
                        // gives 7 and 6. Example: USB while not logged in gives 8.
                        int freeTrialType = isUsbPlay ? (airSocket.IsValid() ? 9 : 8) : (airSocket.IsValid() ? 7 : 6);
                        AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, freeTrialType);
                        if (AirSocket.IsValid())
                        {
                            TD.Shares.Collect(null, AirModelKey.RequstWindow, isUsbPlay ? AirModelKey.ClickTrialForWanAndLoginUsbPlay : AirModelKey.ClickTrialForWanAndLoginAirPlay);
                        }
                        else
                        {
                            TD.Shares.Collect(null, AirModelKey.RequstWindow, isUsbPlay ? AirModelKey.ClickTrialForWanAndNotLoginUsbPlay : AirModelKey.ClickTrialForWanAndNotLoginolayAirPlay);
                        }
                    }
                }
            };

            if (win == null || win.ShowTipType != ShowCastTipEnum.FreeCastPlay)
            {
                var ctrl = new CastRequestTipController(args);
                BrightWindowFront(ctrl.Window);
                ctrl.ShowWindow(null);
                ctrl.ToCenter();
            }
            else
            {
                win.Refresh(args);
                BrightWindowFront(win.Window);
            }


        }

        /// <summary>
        /// Allowed only when the socket session is valid and the user's FeatureType is at least 2;
        /// a logged-out user is never allowed. When not allowed and showTipWin is true, the
        /// free-cast alert is shown.
        /// </summary>
        public bool CanUseCastPlay(AirDevice device,bool showTipWin =true, bool isUsbPlay=false)
        {
            bool isAllow = airSocket.IsValid() ? (airSocket.User != null && (int)airSocket.User.FeatureType >= 2) : false;
            if (!isAllow && showTipWin)
            {
                showFreeCastPlayAlert(device,isUsbPlay);
            }
            return isAllow;
        }

        /// <summary>
        /// Runs on the main thread. Analytics send "1" for Casting, "0" for Disconnected and "2"
        /// for anything else. An accepted Casting device is registered and shown. A rejected one
        /// becomes a temporary device whose session is stopped on a background thread after it
        /// produces a frame or the wait runs out. Both branches then start the AirPlay service
        /// again.
        /// </summary>
        void myAirPlay_ConnectChanged(object sender, AirDevice device)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    myAirPlay_ConnectChanged(sender, device);
                });
                return;
            }
            var playState = device.CastPlayState;
            TD.Shares.Collect(device, AirModelKey.AirPlay, AirModelKey.AirPlayEvent, playState == CastPlayStateEnum.Casting ? "1" : playState == CastPlayStateEnum.Disconnected ? "0" : "2");
            switch (playState)
            {
                case CastPlayStateEnum.Casting:
                    bool isShowTipSucc = true;
                    if (CanUseCastPlay(device) && CheckConnectCount(device, null))
                    {
                        isShowTipSucc = false;
                        airSocket.AddCastDevice(device);
                        showCastMainWindow(device, false);
                    }
                    if (isShowTipSucc)
                    {
                        string honorDeviceId = device.DeviceID;
                        airSocket.AddTempDevice(device);
                        ThreadManager.Shares.Start("stopService", () =>
                        {
                            int xtryCount = 0;
                            // Waits up to 100 × 500 ms (about 50 seconds) for a first mirrored
                            // frame before stopping the rejected session.
                            while (device.MirrorObject.TotalFrame == 0 && xtryCount < 100)
                            {
                                xtryCount++;
                                // SpinUntil with a condition that is always false simply waits for
                                // the full timeout.
                                SpinWait.SpinUntil(() => { return false; }, 500);
                            }

                            Log.Debug("StopService->{0},TotalFrame:{1},AirSocket.IsValid:{2},AirSocket.User.FeatureType:{3}", device.Info, device.MirrorObject.TotalFrame, airSocket.IsValid(), airSocket.User?.FeatureType);
                            iOSAirPlay.StopService(device.AirPlayHandle, device.DeviceID);

                            xtryCount = 0;
                            // After StopService it waits up to 10 × 500 ms for the mirror to
                            // finish closing before removing the temporary device.
                            while (device.MirrorObject.IsClosing == true && xtryCount < 10)
                            {
                                xtryCount++;
                                SpinWait.SpinUntil(() => { return false; }, 500);
                            }

                            airSocket.RemoveTempDevice(honorDeviceId, true);

                            startAirplaySerivceThread();

                        }, null, ThreadPriority.Normal);
                    }
                    else
                    {
                        startAirplaySerivceThread();
                    }

                    break;
                case CastPlayStateEnum.Disconnected:
                    airSocket.RemoveCastDevice(device);
                    airSocket.OnCallBack(AirMsgType.RtcDisconnected, device);
                    break;
                case CastPlayStateEnum.UserDisconnected:
                    airSocket.RemoveCastDevice(device);
                    airSocket.OnCallBack(AirMsgType.RtcUserDisconnected, device);
                    break;
            }
        }

        /// <summary>
        /// Waits one second on a background thread, then starts the AirPlay service with a fresh
        /// identifier.
        /// </summary>
        void startAirplaySerivceThread()
        {
            ThreadManager.Shares.Start("startService", () =>
            {
                SpinWait.SpinUntil(() => { return false; }, 1000);
                iOSAirPlay.StartService(Common.NewGuid());
            }, null, ThreadPriority.Normal);
        }

        /// <summary>
        /// Maps reachability changes to NetworkConnected or NetworkDisconnected; airSocket_Callback
        /// closes or recreates the cast pipe in response.
        /// </summary>
        void networkConnectChange(object sender, EventArgs e)
        {
            SCNetworkReachability ach = sender as SCNetworkReachability;
            if (ach.NetworkIsConnected)
            {
                airSocket.OnCallBack(AirMsgType.NetworkConnected);
            }
            else
            {
                airSocket.OnCallBack(AirMsgType.NetworkDisconnected);
            }

            Log.Information("AirSocket->network change, connected: {0}", ach.NetworkIsConnected);
        }

        /// <summary>
        /// Builds a remote cast device from the request JSON. Optional keys default safely: missing
        /// microphone or speaker flags give false, missing os_version gives "", and a missing
        /// user_info gives IsVip false and AccountId "". TargetID and ShareToken come from the
        /// current CastClient, and each device gets a fresh MqttKey. Any exception yields null, and
        /// remoteSupportConnect then drops the request.
        /// </summary>
        AirDevice getRemoteCastDevice(JsonObject dict)
        {
            try
            {
                string rsKey = dict.GetString("rs_key", false);
                var option = new AirNetOption()
                {
                    IPAddress = dict.GetString("local_ip", false),
                    Port = dict.GetInt("local_port"),
                    UseWiFi = dict.GetInt("use_wifi") == 1,
                };

                var userInfo = dict.GetObject("user_info");
                var device = new AirDevice()
                {
                    Name = dict.GetString("name", false),
                    DeviceID = dict.GetString("unique_id", false),
                    DeviceType = (AirDeviceType)dict.GetInt("device_type"),
                    AppVersion = dict.GetString("app_version", false),
                    Manufacturer = dict.GetString("manu", false),
                    Model = dict.GetString("model", false),
                    Microphone_Available = dict.ContainsKey("microphone_available") && dict.GetInt("microphone_available") == 1,
                    Speaker_Available = dict.ContainsKey("speaker_available") && dict.GetInt("speaker_available") == 1,
                    RS_Key = rsKey,
                    TargetID = AirSocket.CastClient.TargetID,
                    ShareToken = AirSocket.CastClient.ShareToken,
                    MqttKey = Common.NewGuid(),
                    NetOption = option,
                    OS_Version = dict.ContainsKey("os_version") ? dict.GetString("os_version", false) : "",
                    IsVip = userInfo != null ? userInfo.GetInt("isvip") == 1 : false,
                    AccountId = (userInfo != null ? userInfo.GetString("account_id", false) : null) ?? "",
                };

                return device;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getCastDevice");
            }

            return null;
        }

        /// <summary>
        /// The application's window list at the moment of the call; every Identifier-based lookup
        /// in this class scans it.
        /// </summary>
        public NSWindow[] Windows
        {
            get
            {
                return NSApplication.SharedApplication.Windows;
            }
        }

        /// <summary>
        /// Closes every request-tip window already showing this device, so callers that open a new
        /// tip leave only the newest one.
        /// </summary>
        public void RemoveHistoryRequestTipWindow(AirDevice device)
        {
            foreach (NSWindow window in Windows)
            {
                if (window.WindowController != null && window.WindowController.IsEqualOrSubclassOf<CastRequestTipController>())
                {
                    var castReqestCtrl = window.WindowController.ToObject<CastRequestTipController>();
                    if (castReqestCtrl.Device != null && castReqestCtrl.Device.Equals(device,false))
                    {
                        castReqestCtrl.CloseWindow(false);
                    }
                }
            }
        }

        /// <summary>
        /// Closes every cast window currently bound to this device.
        /// </summary>
        public void RemoveHistoryWindow(AirDevice device)
        {
            foreach (NSWindow window in Windows)
            {
                if (window.WindowController != null && window.WindowController.IsEqualOrSubclassOf<CastMainController>())
                {
                    var castMainCtrl = window.WindowController.ToObject<CastMainController>();
                    if (castMainCtrl.CurrentDevice != null && castMainCtrl.CurrentDevice.Equals(device,false))
                    {
                        castMainCtrl.CloseWindow(false, false, false, false);
                    }
                }
            }
        }



        /// <summary>
        /// Closes request tips for the device, then counts other cast devices whose mirror status
        /// is Connecting or Contecting. When the count reaches MaxConnectDevices it sends use log
        /// 8, replies maxConcurrent to non-AirPlay requesters using rs_key, command and pid from
        /// dict, shows a Concurrent tip and returns false. Example: limit 2 with two other devices
        /// connecting gives 2 &gt;= 2, so rejected.
        /// </summary>
        public bool CheckConnectCount(AirDevice device, JsonObject dict)
        {
            bool isAirPlay = device.IsAirPlay;
            string rsKey = isAirPlay ? string.Empty : dict.GetString("rs_key", false);
            string cmd = isAirPlay ? "" : dict.GetString("command", false);
            string pId = isAirPlay ? "" : dict.GetString("pid", false);
            RemoveHistoryRequestTipWindow(device);
            int count = AirSocket.CastDevices.Count(aa => (aa?.IsCastDevice == true) && (aa?.MirrorObject.Status == StatusEnum.Connecting || aa?.MirrorObject.Status == StatusEnum.Contecting) && !aa.Equals(device,false));
            Log.Debug("checkConnectCount->MaxConnectUser:{0},realCount:{1}", AirConfig.Shares.MaxConnectDevices, count);
            if (count >= AirConfig.Shares.MaxConnectDevices)
            {
                AirDataCollector.Shares.SendUseLog(device, 8);
                if (!isAirPlay)
                {
                    AirSocket.CastClient.PipeWebSocket.ReplyResponse(pId, cmd, rsKey, ResponseCodeEnum.maxConcurrent);
                }
                var winRct = new CastRequestTipController(new CastRequestTipEventArgs() { Device = device, ShowTipType = ShowCastTipEnum.Concurrent, ShowTrialButton = false });
                BrightWindowFront(winRct.Window);
                winRct.ShowWindow(null);
                winRct.ToCenter();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes every full-screen cast window out of full screen and hides it;
        /// remoteSupportConnect calls it before handling a new remote device.
        /// </summary>
        public void ToggleOtherFullScreenWindow()
        {
            foreach (var device in AirSocket.CastDevices)
            {
                if (device.MirrorObject.DisplayWindow != null)
                {
                    var  winCtrl = device.MirrorObject.DisplayWindow.ToObject<CastMainController>();
                    if (winCtrl.IsFullScreen)
                    {
                        winCtrl.Window.ToggleFullScreen(this);
                        winCtrl.Window.OrderOut(null);
                    }
                }
            }
        }

        void showAirPlayFail()
        {
        }

        /// <summary>
        /// Parses the request on the main thread. A missing message or an unbuildable device ends
        /// it silently. Under _locker the concurrency check and registration happen together, and
        /// the network and entitlement checks then run on a background thread.
        /// </summary>
        void remoteSupportConnect(AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    remoteSupportConnect(e);
                });
                return;
            }

            var dict = e.Msg?.ToObject<JsonObject>();
            if (dict == null)
            {
                return;
            }
            var device = getRemoteCastDevice(dict);
            if (device == null)
            {
                return;
            }

            ToggleOtherFullScreenWindow();

            lock (_locker)
            {
                if (CheckConnectCount(device, dict))
                {
                    AirSocket.AddCastDevice(device);
                    ThreadManager.Shares.Start("connectDevice", () =>
                    {
                        connectDeviceThread(device, dict);
                    }, null, ThreadPriority.Normal);
                }
            }
        }

        /// <summary>
        /// WiFi devices are classified LAN or WAN by CheckNetwork; all others are WAN. A non-VIP
        /// device over WAN gets the upgrade alert when the user is free and connects otherwise; VIP
        /// devices and LAN devices always go to connectDevice.
        /// </summary>
        void connectDeviceThread(AirDevice device, JsonObject dict)
        {
            string pId = dict.GetString("pid", false);
            string cmd = dict.GetString("command", false);
            string rsKey = dict.GetString("rs_key", false);

            if (airSocket.IsValid())
            {
                AirHelper.CheckUserStatus(airSocket.User?.AccountId, "connectDeviceThread");
            }

            if (device.NetOption.UseWiFi)
            {
                device.Status = device.CheckNetwork("connectDeviceThread") ? AirDeviceStatus.LAN : AirDeviceStatus.WAN;
            }
            else
            {
                device.Status = AirDeviceStatus.WAN;
            }

            if (!device.IsVip)
            {
                if (device.IsWAN())
                {
                    if(airSocket.User.IsFree)
                    {
                        showUpgradeAlert(device, pId, cmd, rsKey);
                    }
                    else
                    {
                        connectDevice(device, pId, cmd, rsKey);
                    }
                    
                    return;
                }
            }
            connectDevice(device, pId, cmd, rsKey);
        }

        /// <summary>
        /// A trusted device, or one already held as temporary, is accepted without asking: its
        /// names are updated and the app replies open with a LAN flag (1 or 0), the iOS flag and
        /// its MqttKey, then opens a window that asks for phone verification only when logged in
        /// and on WAN. Any other device gets a request tip for the user to decide.
        /// </summary>
        void connectDevice(AirDevice device, string pid, string cmd, string rsKey)
        {
            try
            {
                if (AirConfig.Shares.IsTrustDevice(device.DeviceID) || airSocket.TempDevices.Any(aa => aa.Equals(device, false)))
                {
                    airSocket.RemoveTempDevice(device, true);
                    AirConfig.Shares.ChangeTrustCastDeviceName(device.DeviceID, device.Name);
                    AirConfig.Shares.WriteShareCodeName(device.DeviceID, device.Name);
                    airSocket.CastClient.PipeWebSocket.ReplyResponse(pid, cmd, rsKey, ResponseCodeEnum.open, device.IsLAN() ? 1 : 0, device.IsiOS(), device.MqttKey);
                    showCastMainWindow(device, airSocket.IsValid() && device.IsWAN());
                }
                else
                {
                    showCastRequestTip(device, pid, cmd, rsKey);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "connectDevice");
            }
        }

        /// <summary>
        /// Returns the first window whose Identifier matches "castmain", whether or not it is bound
        /// to a device.
        /// </summary>
        public NSWindow CurrentCastMainWindow()
        {
            foreach (var window in Windows)
            {
                if (window.Identifier.IsNotEmpty() && window.Identifier.Compare("castmain"))
                {
                    return window;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as Shares.
        /// </summary>
        public static AppDelegate ShareDelegate
        {
            get
            {
                return NSApplication.SharedApplication.Delegate as AppDelegate;
            }
        }

        /// <summary>
        /// Reads CancelPhoneVerify and CheckValue right after ShowWindow returns and returns -1 for
        /// a cancel, otherwise CheckValue.
        /// </summary>
        int showPhoneVerify()
        {
            PhoneVerifyController pw = new PhoneVerifyController(true);
            pw.ShowWindow(null);
            if (pw.CancelPhoneVerify)
            {
                return -1;
            }
            
            return pw.CheckValue;
        }

        /// <summary>
        /// True when an open phone verification window exists; used to avoid showing a second one.
        /// </summary>
        bool existsPhoneVerifyWindow()
        {
            foreach (var win in Windows)
            {
                if (win.Identifier.Compare("phoneVerify"))
                {
                    var phoneWin = win.WindowController as PhoneVerifyController;
                    if (phoneWin != null && !phoneWin.IsClosedWindow)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Closes every open phone verification window on the main thread; called when the server
        /// reports AlreadyPhoneVerify.
        /// </summary>
        void closePhoneVerifyWindow()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    closePhoneVerifyWindow();
                });
                return;
            }

            foreach (var win in Windows)
            {
                if (win.Identifier.Compare("phoneVerify"))
                {
                    var phoneWin = win.WindowController as PhoneVerifyController;
                    if (phoneWin != null && !phoneWin.IsClosedWindow)
                    {
                        phoneWin.CloseWindow();
                    }
                }
            }
        }

        /// <summary>
        /// When phone verification is required and CheckPhoneVerify does not return 1, the request
        /// is cancelled and no cast window opens; the verify window is shown only for -30001 and
        /// only if none is open. Otherwise a window still bound to the device is closed, the first
        /// window without a device takes the device, and a new window is created when none is free.
        /// </summary>
        void showCastMainWindow(AirDevice device, bool checkPhoneVerify)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showCastMainWindow(device, checkPhoneVerify);
                });
                return;
            }

            if (checkPhoneVerify)
            {
                var canConnect = airSocket.CheckPhoneVerify(AirSocket.Shares.CastClient.TargetID, true);
                if (canConnect != 1)
                {
                    airSocket.CastClient.PipeWebSocket.SendCancelConnectCmd(device?.RS_Key);
                    if (existsPhoneVerifyWindow())
                    {
                        return ;
                    }
 
                    if(canConnect == -30001)//-30001:phone_verify_is_on
                    {
                        canConnect = showPhoneVerify();
                    }
                    return;
                }
            }

            
            // Stays true until an empty cast window takes the device; still true after the loop
            // means a new window must be created.
            bool requestCastWinFoud =true;
            foreach (var win in Windows)
            {
                if (!win.Identifier.IsEmpty() && win.Identifier.Compare("castmain"))
                {
                    CastMainController ctrl = win.WindowController.ToObject<CastMainController>();
                    if (ctrl != null)
                    {
                        if (ctrl.CurrentDevice != null && ctrl.CurrentDevice.Equals(device, false))
                        {
                            // The scan does not stop here, so a window still holding this device
                            // is closed and the device ends up in an empty or new window.
                            ctrl.CloseWindow(false, ctrl.IsRunning, false, false);
                        }
                        else if (ctrl.CurrentDevice == null)
                        {
                            ctrl.RemoteSupportConnect(device);
							requestCastWinFoud =false;
                            break;
                        }
                    }
                }
            }

            if (requestCastWinFoud)
            {
                var castCtrl = showCastMainController(false);
                castCtrl?.RemoteSupportConnect(device);
            }
        }

        /// <summary>
        /// Sends use log 7 and replies localOnly to the requester, then shows a tip typed c_ when
        /// no user is logged in and b_ for a logged-in free user. Upgrade opens the premium page,
        /// login opens the main window, and trial opens the web trial with source 3 when logged in
        /// or 2 otherwise. The device is unregistered by RS_Key at the end.
        /// </summary>
        void showUpgradeAlert(AirDevice device, string pid, string cmd, string rsKey)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showUpgradeAlert(device, pid, cmd, rsKey);
                });
                return;
            }
            AirDataCollector.Shares.SendUseLog(device, 7);
            if (AirSocket.User.IsEmpty)
            {
                TD.Shares.Collect(null, AirModelKey.RequstWindow, AirModelKey.ShowAlertForWanAndNotLogin);
            }
            else
            {
                TD.Shares.Collect(null, AirModelKey.RequstWindow, AirModelKey.ShowAlertForWanAndFree);
            }
            AirSocket.CastClient.PipeWebSocket.ReplyResponse(pid, cmd, rsKey, ResponseCodeEnum.localOnly);

            ShowCastTipEnum showTipType = AirSocket.User.IsEmpty ? ShowCastTipEnum.c_NotLoginFreeForWan : ShowCastTipEnum.b_RequestRsKeyFreeForWan;            
            var winRct = new CastRequestTipController(new CastRequestTipEventArgs() {
                Device = device,
                ShowTipType = showTipType, 
                ShowTrialButton = AllowsGetTrial,
                Action =delegate(bool closeBySelf, ResponseCodeEnum code, int allowCode )
                {
                    if (code == ResponseCodeEnum.upgrade)
                    {
                        TD.Shares.Collect(null, AirModelKey.RequstWindow, AirModelKey.ClickUpgradForWanAndFree);
                        AirHelper.GoGarroVikPremium(AirPayFromType.RemoteUpgrade);
                    }
                    else if (code == ResponseCodeEnum.login)
                    {
                        TD.Shares.Collect(null, AirModelKey.RequstWindow, AirModelKey.ClickLoginlForWanAndNotLogin);
                        ShowMainWindow();
                    }
                    else if (code == ResponseCodeEnum.getTrial)
                    {
                        int freeTrialType = airSocket.IsValid() ? 3 : 2;
                        AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, freeTrialType);
                        if (AirSocket.IsValid())
                        {
                            TD.Shares.Collect(null, AirModelKey.RequstWindow, AirModelKey.ClickTrialForWanAndLogin);
                        }
                        else
                        {
                            TD.Shares.Collect(null, AirModelKey.RequstWindow, AirModelKey.ClickTrialForWanAndNotLogin);
                        }
                    }

                }
            });
                BrightWindowFront(winRct.Window);
                winRct.ShowWindow(null);
                winRct.ToCenter();
            AirSocket.RemoveCastDevice(device.RS_Key);
        }

        /// <summary>
        /// Replaces any older tip for the device with a floating request window. Only a closeBySelf
        /// result replies to the requester. Open with allowCode 1 stores the device as trusted,
        /// e.g. name "Phone" becomes "Phone^1", before opening the cast window; any other code
        /// unregisters the device and sends use log 2.
        /// </summary>
        void showCastRequestTip (AirDevice device, string  pid, string cmd, string rsKey)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showCastRequestTip(device, pid, cmd, rsKey);
                });
                return;
            }
            RemoveHistoryRequestTipWindow(device);
            var win = new CastRequestTipController(new CastRequestTipEventArgs()
            {
                Device = device,
                ShowTipType = ShowCastTipEnum.Request,
                ShowTrialButton = false,
                Action = (closeBySelf, code, allowCode) =>
                {
                    if (closeBySelf)
                    {
                        AirSocket.CastClient.PipeWebSocket.ReplyResponse(pid, cmd, rsKey, code, device.IsLAN() ? 1 : 0, device.IsiOS(), device.MqttKey);
                        if (code == ResponseCodeEnum.open)
                        {
                            if (allowCode == 1)//选中“信任此设备”复选框
                            {
                                TD.Shares.Collect(device, AirModelKey.RequstWindow, AirModelKey.ClickAllowTrust);
                                AirConfig.Shares.SetTrustCastDevice(device.DeviceID, device.Name + "^" + allowCode, true);
                            }
                            TD.Shares.Collect(device, AirModelKey.RequstWindow, AirModelKey.ClickRequstOk);
                            showCastMainWindow(device, airSocket.IsValid() && device.IsWAN());
                        }
                        else
                        {
                            airSocket.RemoveCastDevice(device.RS_Key);
                            TD.Shares.Collect(device, AirModelKey.RequstWindow, AirModelKey.ClickRequstRefused);
                            AirDataCollector.Shares.SendUseLog(device, 2);
                        }
                    }
                }
            });
            win.Window.Level = NSWindowLevel.Floating;

            // setLevel false is needed: otherwise BrightWindowFront would reset the Floating level
            // set above to Normal whenever no cast window floats.
            BrightWindowFront(win.Window, false);
                win.ShowWindow(null);
                win.ToCenter();
        }

        /// <summary>
        /// Closes the cast pipe and every window whose Identifier does not match "updatesoft".
        /// While IsForceUpdate is set, reopen and status bar clicks do not create cast windows.
        /// </summary>
        void forceUpdate ()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    forceUpdate();
                });
                return;
            }
            
            try
            {
                AirSocket.CastClient?.PipeWebSocket.Close("AppDelegate.airSocket_Callback", true, true);

                foreach (var win in Windows)
                {
                    if (!win.Identifier.Compare("updatesoft"))
                    {
                        win.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"forceUpdate");
            }
        }

        void downloadAndroidProducts ()
        {
        }

        /// <summary>
        /// Dispatches socket messages. Branches that touch windows either re-post to the main
        /// thread themselves or schedule work. Exceptions are logged, so one failing branch does
        /// not affect later messages.
        /// </summary>
        void airSocket_Callback(object sender, AirEventArgs e)
        {
            try
            {
                // Caller label passed to pipe Close and CreateDevicePipe, e.g.
                // "AppDelegate.airSocket_CallBack->NetworkDisconnected".
                string callFrame = "AppDelegate.airSocket_CallBack->" + e.Type.ToString();
                switch (e.Type)
                {
                    case AirMsgType.AlreadyPhoneVerify:
                        closePhoneVerifyWindow();
                        break;
                    case AirMsgType.RefreshUserInfo:
                        // Only the "UpdateUserInfo" reason triggers a silent trial re-query with
                        // no callback, which keeps this from feeding back into doGetTrialTask's
                        // own RefreshUserInfo post.
                        if (e.Error.Compare("UpdateUserInfo"))
                        {
                            doQueryTrialThread(null);
                        }
                        break;
                    case AirMsgType.AfterGetAirConfig:
                        downloadAndroidProducts();
                        break;
                    case AirMsgType.RemoveDevice:
                        if (e.Device != null)
                        {
                            // A removed device is purged from both the USB detector and the iOS
                            // manager lists, so UsbDevices stops reporting it.
                            USBDetector.Share.Devices.RemoveAll(aa => aa != null && aa.Equals(e.Device, false));
                            if (_mobileDeviceManager != null)
                            {
                                _mobileDeviceManager.ConnectedDevices.RemoveAll(aa => aa != null && aa.Equals(e.Device, true));
                            }
                        }
                        break;
                    case AirMsgType.NetworkDisconnected:
                        airSocket.CastClient?.PipeWebSocket.Close(callFrame, true, true);
                        break;
                    case AirMsgType.NetworkConnected:
                        // With a null CastClient the left side is null, and null == false is
                        // false, so nothing is scheduled.
                        if (airSocket.CastClient?.PipeWebSocket.IsAlive == false)
                        {
                            // After a 2-second delay the user status is rechecked when logged in
                            // and a WAN device pipe is recreated.
                            NSTimer.CreateScheduledTimer(2, delegate 
                            {
                                if (airSocket.IsValid())
                                {
                                    AirHelper.CheckUserStatus(airSocket.User.AccountId, "airSocket_Callback");
                                }
                                airSocket.CastClient.PipeWebSocket.CreateDevicePipe(callFrame, AirDeviceStatus.WAN);
                            });
                        }
                        break;
                    case AirMsgType.ClickStatusView:
						if (!airSocket.IsForceUpdate)
                        {
							// A desktop share that is connecting, running or reconnecting makes
							// the status bar click do nothing; the return leaves the whole
							// callback.
							if(airSocket.ShareClicent!=null)
							{
                            	switch(airSocket.ShareClicent.MirrorObject.Status)
								{
                                	case SeldeVia.StatusEnum.Connecting:
                                	case SeldeVia.StatusEnum.Running:
                                	case SeldeVia.StatusEnum.Reconnecting:
                                    	return;
                                	default:
	                                    break;
								}
							}
                            // Without arguments this brings forward an empty cast window or
                            // creates one.
                            ShowCastMainWindow();
                        }
                        break;
                    case AirMsgType.ForceUpdate:
                        forceUpdate();
                        break;
                    case AirMsgType.RemoteSupportConnect:
                        remoteSupportConnect(e);
                        break;
                    case AirMsgType.RtcUserCancelConnect:
                        if (e.Device != null)
                        {
                            airSocket.RemoveCastDevice(e.Device.RS_Key);
                        }
                        break;
                    case AirMsgType.Knockout:
                    case AirMsgType.KnockoutByJToken:
                    case AirMsgType.Unbind:
                    case AirMsgType.DeleteAccount:
                    case AirMsgType.ViolationsAccount:
                    case AirMsgType.PwdChange:
                    case AirMsgType.SwitchAccount:
                    case AirMsgType.Logout:
                        // All of these end the session the same way: local logout, Switch Account
                        // disabled and the trial tip closed; knockout decides whether a notice
                        // window appears.
                        knockout(e.Type);
                        DisableSwitchAccount = true;
                        closeCastReceviceMember();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "airSocket_Callback");
            }
        }

        /// <summary>
        /// Always logs out locally. SwitchAccount and Logout only clear and save the token and show
        /// nothing. Every other type maps to a knockout window type; plain Knockout and any
        /// unmapped type use Normal.
        /// </summary>
        void knockout(AirMsgType msgType)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread((() =>
                {
                    knockout(msgType);
                }));
                return;
            }

            airSocket.Logout(true);
            if (msgType==AirMsgType.SwitchAccount|| msgType == AirMsgType.Logout)
            {
                AirConfig.Shares.MainToken.Clear();
                AirConfig.Shares.SaveSetting();
                return;
            }

            KnockoutTypeEnum knockoutType = KnockoutTypeEnum.Normal;
            switch (msgType)
            {
                case AirMsgType.ViolationsAccount:
                    knockoutType = KnockoutTypeEnum.ViolationsAccount;
                    break;
                case AirMsgType.PwdChange:
                    knockoutType = KnockoutTypeEnum.ChangedPwd;
                    break;
                case AirMsgType.KnockoutByJToken:
                    knockoutType = KnockoutTypeEnum.RefreshTokenFail;
                    break;
                case AirMsgType.Unbind:
                    knockoutType = KnockoutTypeEnum.UnBind;
                    break;
                case AirMsgType.DeleteAccount:
                    knockoutType = KnockoutTypeEnum.DeleteAccount;
                    break;
                default:
                    break;
            }

            showKnockout(knockoutType);
        }

        /// <summary>
        /// Only one knockout window exists at a time, and its type is fixed when it is created, so
        /// a second knockout while one is open reuses the window with the first type. On close a
        /// Login response reopens the main window with auto-login, and the field is cleared.
        /// </summary>
        void showKnockout(KnockoutTypeEnum knockoutType)
        {
            if (_knockoutController == null)
            {
                _knockoutController = new KnockoutController(knockoutType);
                _knockoutController.Window.WillClose += delegate (object sender, EventArgs e)
                {
                    switch ((KnockoutResponse)_knockoutController.CloseWindowMode)
                    {
                        case KnockoutResponse.Login:
                            ShowMainWindow(true);
                            break;
                        case KnockoutResponse.CheckLoginError:
                            break;
                        case KnockoutResponse.CheckLoginOK:
                            break;
                        case KnockoutResponse.SecondCheck:
                            break;
                        default:
                            break;
                    }
                    _knockoutController = null;
                };
            }
            _knockoutController.ShowWindow(this);
        }

        /// <summary>
        /// The loop does not stop at the first match, so win is the last open cast window in
        /// window-list order, or null.
        /// </summary>
        public bool IsExistsCastMainController (out CastMainController win)
        {
            bool isExists = false;
            win = null;
            foreach (var aitem in Windows)
            {
                if (!aitem.Identifier.IsEmpty() && aitem.Identifier.Compare("castmain"))
                {
                    CastMainController ctrl = aitem.WindowController.ToObject<CastMainController>();
                    if (ctrl != null && !ctrl.IsClosed)
                    {
                        win = ctrl;
                        isExists = true;
                    }
                }
            }
            return isExists;
        }

        /// <summary>
        /// Returns the last cast window that has no device or holds a share device; IsClosed is not
        /// checked here.
        /// </summary>
        public bool IsExistsEmptyCastMainController (out CastMainController win)
        {
            bool isExists = false;
            win = null;
            foreach (var aitem in Windows)
            {
                if (!aitem.Identifier.IsEmpty() && aitem.Identifier.Compare("castmain"))
                {
                    CastMainController ctrl = aitem.WindowController.ToObject<CastMainController>();
                    if (ctrl != null)
                    {
                        if (ctrl.CurrentDevice == null || ctrl.CurrentDevice.IsShareDevice)
                        {
                            win = ctrl;
                            isExists = true;
                        }
                    }
                }
            }
            return isExists;
        }

        /// <summary>
        /// New windows start Floating when any cast window floats, so they are not hidden behind
        /// it. The window is shown, centered and brought front without touching the level; on an
        /// exception the method returns null, which callers using ?. tolerate.
        /// </summary>
        CastMainController showCastMainController(bool refreshQrCode)
        { 
            try
            {
                var ctrl = new CastMainController(ExistsCastWindowLevelIsFloating ? NSWindowLevel.Floating : NSWindowLevel.Normal, refreshQrCode);
                ctrl.ShowWindow(this);
                ctrl.ToCenter();
                BrightWindowFront(ctrl.Window, false);
                return ctrl;
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"showCastMainController");
            }

            return null;
        }

        /// <summary>
        /// Resets the tick count and starts a 10-second repeating timer that calls
        /// tmrMain_FireMethod.
        /// </summary>
        void runMainTimer()
        {
            _tmrMainFireTimes = 0;
            _tmrMain = NSTimer.CreateScheduledTimer(10, this, new Selector("tmrMain_FireMethod"), null, true);
        }

        /// <summary>
        /// Elapsed seconds derived from ticks: the 30th tick gives 300.
        /// </summary>
        long runSeconds
        {
            get
            {
                return _tmrMainFireTimes * 10;
            }  
        }

        /// <summary>
        /// Schedule by elapsed seconds: notify data at 40 seconds and every 600, operate data and
        /// an unknown-trial query every 300, the next-day check every 3600, user info and the
        /// update check every 86400, and the token check on every tick. Example: the 60th tick is
        /// 600 seconds, so both the notify and operate uploads run.
        /// </summary>
        [Export("tmrMain_FireMethod")]
        void tmrMain_FireMethod()
        {
            _tmrMainFireTimes++;
            long diff = runSeconds;
            if (diff == 40 || diff % 600 == 0)
            {                
                try
                {
                    AirDataCollector.Shares.AddTask(AirNotifyCollector.GetInstance().Send);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tmrMain_FireMethod");
                }
            }

            if (diff % 300 == 0) {
                startToSendOperateData(false);
                if (!AirConfig.Shares.TrialDays.HasValue)
                {
                    doGetTrialTask();
                }
             }//5分钟上传一次

            if (diff % 3600 == 0) {
                throwNextdayData();
            }
                
            if (diff % 86400 == 0){// 24 * 3600
                //check user info
                if (airSocket.IsValid())
                {
                    AirHelper.CheckUserInfo(airSocket.User?.AccountId??"", "AppDelegate.tmrMain_FireMethod");
                }
                AirHelper.CheckSoftUpdate(false, null, false, false, null, "AppDelegate.tmrMain_FireMethod");
            }

            var tokenInfo = AirConfig.Shares.MainToken;
            // Refreshes the token once at most 20 seconds of its lifetime remain. Example:
            // TokenExpired 7200 refreshes once 7180 seconds have passed since LastTokenTime; the
            // check repeats on every tick while the condition holds.
            if (airSocket.IsConnected && DateTimeHelper.CurrentUnixSeconds - tokenInfo.LastTokenTime >= tokenInfo.TokenExpired - 20)
            {
                ThreadManager.Shares.Start("refresh.jtoken", () =>
                {
                    airSocket.RefreshJToken(false);
                }, null, ThreadPriority.Normal);
            }
        }

        /// <summary>
        /// The first call stores the current time as OtherDayTime. Later calls compare only the day
        /// of month with the stored one; when it differs, the stamp is updated and a startup stat
        /// of type "3" is sent with the saved launch time and TerminateTime minus LaunchTime.
        /// </summary>
        void throwNextdayData()
        {
            try
            {
                DateTime otherDay = DateTime.Now;
                long LaunchTime = AirConfig.Shares.LaunchTime;
                long TerminateTime = AirConfig.Shares.TerminateTime;
                long OtherDayTime = AirConfig.Shares.OtherDayTime;
                if (OtherDayTime.Equals(0))
                {
                    AirConfig.Shares.OtherDayTime = DateTimeHelper.ToUnixMilliseconds(otherDay);
                }
                else
                {
                    otherDay = DateTimeHelper.ToLocaltimeFromMilliseconds(OtherDayTime);
                }

                if (DateTime.Now.Day != otherDay.Day)
                {
                    AirConfig.Shares.OtherDayTime = DateTimeHelper.CurrentUnixMilliseconds;

                    AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendPCStartUpStat, new object[] { LaunchTime, TerminateTime - LaunchTime, "3" });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "runCheckUpdate.OtherDayTime");
            }
        }

        /// <summary>
        /// Picks the bundled "garrovik" script archive unless a downloaded copy also exists and its
        /// CreationTime is newer.
        /// </summary>
        string getLastResourceFile()
        {
            string cacheResources = ResourcesHelper.GetFile("Script", "garrovik");          
            string localDownload = Path.Combine(Folder.ResourceCacheFolder, "garrovik");
            if (File.Exists(cacheResources) && File.Exists(localDownload))
            {
                FileInfo cache = new FileInfo(cacheResources);
                var localDownsed = new FileInfo(localDownload);
                if(localDownsed.CreationTime > cache.CreationTime)
                {
                    cacheResources = localDownload;
                }
            }
            return cacheResources;
        }

        /// <summary>
        /// The archive's CreationTime formatted yyMMddHHmmss is a fixed-width 12-digit stamp, so
        /// comparing stamps as strings follows time order. Extraction is skipped when the folder
        /// exists, its stored stamp is not older and the HTML version is non-empty; otherwise the
        /// folder is deleted, recreated and extracted again, and the new stamp is saved. A missing
        /// folder goes straight to extraction.
        /// </summary>
        void unzipResourceFile(string resourceFile)
        {   
            bool unzipedResource = true;
            //根据资源修改时间来判断是否需要重新解压缩。          
            string cacheResource = resourceFile.IsEmpty() ? getLastResourceFile() : resourceFile;
            string unizpFolder = Folder.ExtendResourceFolder;
            string cacheResourceTime = string.Empty;
            string htmlVersion = ResourcesHelper.GetHtmlVersion();
            FileInfo fileInfo = new FileInfo(cacheResource);
            if(fileInfo != null) {
                cacheResourceTime = fileInfo.CreationTime.ToString("yyMMddHHmmss");
            }
            if (Directory.Exists(unizpFolder))
            {
                if (string.Compare(AirConfig.Shares.ExtendCreationTime, cacheResourceTime, StringComparison.CurrentCulture) >= 0 &&
                    !htmlVersion.IsEmpty())
                {
                    unzipedResource = false;
                }
                else
                {
                    AirHelper.DoTaskWaitUntilExit("/bin/rm", new string[] { "-R", unizpFolder });
                    unzipedResource = true;
                    Folder.CreateFolder(unizpFolder);
                }
            }
            if (unzipedResource == true)
            {
                // unzip -n never overwrites files that already exist in the target folder.
                AirHelper.DoTaskWaitUntilExit("/usr/bin/unzip", unizpFolder, new string[] { "-n", cacheResource });
                AirConfig.Shares.ExtendCreationTime = cacheResourceTime;
            }            
        }
        /// <summary>
        /// Skips when collection is closed or an upload is still running; the worker is created
        /// once, and the first-launch flag goes through RunWorkerAsync.
        /// </summary>
        void startToSendOperateData(bool blnIsFirst)
        {
            if (TD.Shares.CollectClose)
            {
                return;
            }
            if (_bgwSendOperateData == null)
            {
                _bgwSendOperateData = new System.ComponentModel.BackgroundWorker();
                _bgwSendOperateData.DoWork += bgwSendOperateData_DoWork;
            }

            if (_bgwSendOperateData.IsBusy == true)
            {
                return;
            }

            _bgwSendOperateData.RunWorkerAsync(blnIsFirst);
        }

        /// <summary>
        /// Reads up to 20 rows and collects their Json column. Outside the first launch a batch
        /// with fewer than 20 actions is not sent and only the table is saved; e.g. 12 actions on a
        /// timer run wait for later. Data is converted with the client IP and posted; only a "1"
        /// response deletes the sent rows and saves.
        /// </summary>
        private void bgwSendOperateData_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                bool isFirst = Convert.ToBoolean(e.Argument);
                int readCountOnce = 20;
                var readData = AirActionCollectDB.ShareInstance.GetRows(readCountOnce);
                List<string> readDatas = new List<string>();
                foreach (var dataRow in readData)
                {
                    readDatas.Add(dataRow["Json"].ToString());
                }

                bool blnIsUpload = true;
                if (isFirst == false && TD.Shares.GetActionCount(readDatas) < readCountOnce)
                {
                    blnIsUpload = false;
                }
                if (blnIsUpload == false)//不是第一次启动app，数据不够20条，不处理了
                {
                    AirActionCollectDB.ShareInstance.SaveDataTable();
                    return;
                }

                string strClientInfo = Common.GetIPAddress();
                string strContent = AirActionCollectProtobuf.ConvertJsonToProtobuf(readDatas, strClientInfo);
                if (strContent.IsEmpty()){
                    return;
                }

                var postUrl = string.Format( AirSetting.UrlPostActionData, Common.GetSoftVersion());
                var postStatus = WebHelper.Shares.PostData(postUrl, strContent, 20, 1, "application/x-www-form-urlencoded");

                if (postStatus.ToString() == "1")
                {
                    AirActionCollectDB.ShareInstance.DeleteRow(readData);
                    AirActionCollectDB.ShareInstance.SaveDataTable();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "bgwSendWebOperateData_DoWork");
            }
        }
        /// <summary>
        /// Account, the verbose-log item and Open Log Folder are always hidden; Switch Mode and
        /// Upload Log are visible only when tbCommon.IsDevelop is true.
        /// </summary>
        void hideSubMenuItems ()
        {
            var items = mainMenu.ItemAt(0).Submenu.ItemArray();
            items[_mnuAccount/*3*/].Hidden = true;
            items[_mnuVerboseLog/*6*/].Hidden =true;
            items[_mnuSwitchMode/*7*/].Hidden = !tbCommon.IsDevelop;
            items[_mnuOpenLogFloder /*8*/].Hidden = true;
            items[_mnuUploadLog /*9*/].Hidden = !tbCommon.IsDevelop;
        }
        
        /// <summary>
        /// Registered for the get-URL Apple Event in DidFinishLaunching; it only logs the event
        /// object.
        /// </summary>
        [Export("handleUrlEvent:")]
        void handleUrlEvent(NSObject obj)
        {
            try
            {
                Log.Verbose("handleUrlEvent: "+obj);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "handleUrlEvent");
            }
        }

        /// <summary>
        /// Closes running cast windows whose device is WAN, AirPlay or USB and not a PC; LAN
        /// network casts and PC devices stay open.
        /// </summary>
        public void CloseCastMainWindow ()
        {
            foreach (var win in Windows)
            {
                if (!win.Identifier.IsEmpty() && win.Identifier.Compare("castmain"))
                {
                    CastMainController ctrl = win.WindowController.ToObject<CastMainController>();
                    if (ctrl.CurrentDevice != null && (ctrl.CurrentDevice.Status == AirDeviceStatus.WAN || ctrl.CurrentDevice.IsAirPlay || ctrl.CurrentDevice.IsUsbPlay ))
                    {
                        if (ctrl.IsRunning && !ctrl.CurrentDevice.IsPC())
                        {
                            ctrl.CloseWindow(false, ctrl.IsRunning, false, false);
                        }                        
                    }                        
                }
            }
        }

        /// <summary>
        /// Scans every cast window and reports whether any is running an AirPlay device.
        /// </summary>
        public bool ExistsAirPlayWindow()
        {
            bool isExists = false;
            foreach (var win in Windows)
            {
                if (!win.Identifier.IsEmpty() && win.Identifier.Compare("castmain"))
                {
                    CastMainController ctrl = win.WindowController.ToObject<CastMainController>();
                    if (ctrl.CurrentDevice != null && ctrl.CurrentDevice.IsAirPlay && ctrl.IsRunning )
                    {
                        isExists = true;
                    }
                }
            }
            return isExists;
        }

        /// <summary>
        /// Re-posts to the main thread, then under the lock either fronts the first cast window
        /// (createNewWindow true) or fronts an empty or share window; a new window is created only
        /// when no such window is found.
        /// </summary>
        public void ShowCastMainWindow(bool createNewWindow=false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    ShowCastMainWindow(createNewWindow);
                });
                return;
            }

            lock (_lockNewCastMainWindow)
            {
                if (createNewWindow)
                {
                    NSWindow window = null;
                    foreach (var aitem in Windows)
                    {
                        if (!aitem.Identifier.IsEmpty() && aitem.Identifier.Compare("castmain"))
                        {                            
                            window = aitem;
                            break;
                        }
                    }
                    if (window == null)
                    {
                        showCastMainController(true);
                    }
                    else
                    {
                        BrightWindowFront(window, false);
                    }                    
                }
                else
                {                    
                    CastMainController ccm;
                    if ( !IsExistsEmptyCastMainController(out ccm))
                    {
                        showCastMainController(true); 
                    }
                    else
                    {
                        BrightWindowFront(ccm?.Window, false);
                    }                    
                }
            }
        }

    }
}
