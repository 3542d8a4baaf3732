/*
 * Formats a share-code text field and starts desktop sharing from it, and also handles the USB
 * device tiles of the main cast window. Editing commands and Command+V set flags on the
 * ActionTextField. The formatter callback then reads those flags to strip non-digits, insert
 * dashes as in 123-456-789, and place the caret. A 9-digit code goes to startShareDesktop when
 * typing completes it, when the app resigns active, or (with 9 or more digits) on Return. USB tile
 * clicks go through connectUsbDevice, which runs several checks before connecting. The
 * share-desktop button first settles screen capture permission, then opens or reuses the share
 * window.
 */
using System;
using AppKit;
using CoreGraphics;
using SeldeVia;
using Foundation;
using Serilog;
using System.Drawing;
using System.IO;

namespace GarroVik
{
    public partial class CastMainController : NSWindowController, ICWindow
    {
        /// <summary>
        /// Configures the code field in one pass: its style and placeholder, the command hook, text
        /// and key handlers, an app-deactivation observer, and the 11-character formatter.
        /// </summary>
        void inittxtInputShareCode()
        {
            clearInputShareCode();

            txtInputShareCode.TextColor = ThemeColor.BlackTextColor;
            txtInputShareCode.Font = ThemeFont.SystemFontOfSize(22);
            txtInputShareCode.Cell.PlaceholderAttributedString = WinHelper.GetPlaceholderAttributedString(txtInputShareCode, LocalizationExtensions.LocalString("Cast_PCcast_Input"), NSTextAlignment.Center, 12, ThemeColor.GrayTextColor, 21, true, NSLineBreakMode.Clipping);
            // Runs for editing commands and records which delete happened and where, so the
            // formatter callback can adjust around the dashes. Returning false at the end tells
            // AppKit the command was not handled here, so the text view still carries out Return
            // and the deletes itself.
            txtInputShareCode.DoCommandBySelector = delegate (NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector)
            {
                try
                {
                    var render = txtInputShareCode.ToObject<ActionTextField>();
                    render.Clear();
                    switch (commandSelector.Name)
                    {
                        case "deleteBackward:":
                        case "deleteForward:":
                            if (commandSelector.Name == "deleteForward:")
                            {
                                render.IsDeleteForward = true;
                                render.CurrentRange = render.CurrentEditor.SelectedRange;
                            }
                            else
                            {
                                render.IsDeleteBackward = true;
                                // A backward delete leaves the caret one place to the left; for
                                // example, caret 5 becomes 4.
                                render.CurrentRange = new NSRange(render.CurrentEditor.SelectedRange.Location - 1, 0);
                            }

                            break;
                        case "insertNewline:":
                            // Return submits the code with spaces and dashes removed, so
                            // '123-456-789' becomes '123456789'. Unlike the text-change path,
                            // which needs exactly 9 digits, this accepts 9 or more.
                            var code = render.StringValue.Replace(" ", "").Replace("-", "");
                            if (code.Length >= 9)
                            {
                                startShareDesktop(code);
                            }

                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "txtSharingCode.DoCommandBySelector");
                }

                return false;
            };

            var renderTextField = txtInputShareCode.ToObject<ActionTextField>();
            renderTextField.CanChangeRange = true;
            renderTextField.KeyEquivalentEvent += txtInputShareCode_KeyEquivalent;
            renderTextField.DidTextChange += txtInputShareCode_DidTextChange;
            // When the app loses focus, the field is treated as deactivated, so a complete code is
            // submitted even without Return. The handler is skipped while _isWillClose is set.
            NSNotificationCenter.DefaultCenter.AddObserver(NSApplication.DidResignActiveNotification, notify => { if (!_isWillClose) txtInputShareCode_Activated(txtInputShareCode, new tbNSEventArgs(notify, EventTypeEnum.Deactivated)); });
            renderTextField.InsertionPointColor = ThemeColor.GrayTextColor.ToAlpha(.5f);

            // MaxLength is 3 + 1 + 3 + 1 + 3 = 11, which holds nine digits and two dashes as in
            // '123-456-789'.
            CustomTextFieldFormatter formatter = new CustomTextFieldFormatter(txtInputShareCode, 3 + 1 + 3 + 1 + 3);
            formatter.IsPartialStringValidEvent += txtInputShareCode_IsPartialStringValidEvent;
            txtInputShareCode.Formatter = formatter;
        }

        /// <summary>
        /// Fires after an edit. At exactly 9 digits the share starts at once, and the clear and
        /// history buttons follow the current digit count.
        /// </summary>
        void txtInputShareCode_DidTextChange(object sender, EventArgs e)
        {
            var textField = sender.ToObject<NSTextField>();
            var code = textField.StringValue.Replace(" ", "").Replace("-", "");
            if (code.Length == 9)
            {

                startShareDesktop(code);
            }
            setShareCodeHistoryState(code.Length);
        }

        /// <summary>
        /// Rewrites every edit into the dashed form and moves the caret. It returns true only when
        /// the text needs no change. Otherwise it returns false with the replacement in newString,
        /// cut to MaxLength. A dash is inserted whenever more than three digits remain, so any text
        /// with more than three digits always takes the false path.
        /// </summary>
        bool txtInputShareCode_IsPartialStringValidEvent(CustomTextFieldFormatter formatter, string partialString, out string newString)
        {
            var renderTextField = txtInputShareCode.ToObject<ActionTextField>();
            var oldString = txtInputShareCode.StringValue;
            // This is the editor's selection when the callback runs. Positions 3 and 7 are where
            // the dashes sit in '123-456-789'.
            var currentLocation = txtInputShareCode.CurrentEditor.SelectedRange;
            var isChange = false;
            newString = "";


            try
            {
                // A forward delete at a dash position has already removed the dash. Cutting the
                // character at that index as well removes the digit behind it, so the re-inserted
                // dash does not simply undo the delete. Example: '123-456-789' with the caret at 3
                // arrives as '123456-789', becomes '12356-789', and is reformatted below to
                // '123-567-89'.
                if (renderTextField.IsDeleteForward)
                {
                    if (currentLocation.Location == 3 || currentLocation.Location == 7)
                    {
                        //删除符号后面一位.
                        partialString = (partialString.Substring(0, (int)currentLocation.Location)) + (partialString.Length > (int)currentLocation.Location ? (partialString.Substring((int)currentLocation.Location + 1)) : "");
                        isChange = true;
                    }
                }
                else if (renderTextField.IsDeleteBackward)
                {
                    // A backward delete at a dash position flags the text as changed, so the
                    // reformatted string is handed back through newString.
                    if (currentLocation.Location == 3 || currentLocation.Location == 7)
                    {
                        //删除后一位
                        partialString = (partialString.Substring(0, (int)currentLocation.Location)) + (partialString.Length > (int)currentLocation.Location ? (partialString.Substring((int)currentLocation.Location)) : "");
                        isChange = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Substring throws when the caret index lies past the end of the text. The error
                // is logged and formatting continues with partialString as it stood.
                Log.Warning(ex, "txtSharingCode_IsPartialStringValidEvent");
            }

            // Only digits are kept. Any other character is dropped and marks the edit as changed,
            // so a pasted 'ab12' ends up as '12'.
            partialString = partialString.Replace(" ", "").Replace("-", "");
            foreach (var c in partialString)
            {
                if ("0123456789".IndexOf(c) >= 0)
                {
                    newString += c;
                }
                else
                {
                    isChange = true;
                    continue;
                }
            }
            partialString = newString;
            newString = "";

            // Spaces were stripped above, so these checks are in effect length tests. Past three
            // digits a dash goes at index 3. Once the text, now including that dash, exceeds seven
            // characters, a second dash goes at index 7. For example, '12345678' becomes
            // '123-45678' and then '123-456-78'.
            if (partialString.Length > 3 && partialString[3] != ' ')
            {
                partialString = (partialString.Substring(0, 3)) + "-" + (partialString.Length > 3 ? (partialString.Substring(3)) : "");
                isChange = true;
            }
            if (partialString.Length > 7 && partialString[7] != ' ')
            {
                partialString = (partialString.Substring(0, 7)) + "-" + (partialString.Substring(7).Replace(" ", "").Replace("-", ""));
                isChange = true;
            }

            // At a dash position, a forward delete moves the caret one place right and a backward
            // delete one place left. Plain typing moves it two places right to step over the new
            // dash. For example, typing a fourth digit with the caret at 3 gives '123-4' with the
            // caret at 5.
            if (currentLocation.Location == 3 || currentLocation.Location == 7)
            {
                if (renderTextField.IsDeleteForward)
                {
                    renderTextField.CurrentRange = new NSRange(currentLocation.Location + 1, 0);
                }
                else if (renderTextField.IsDeleteBackward)
                {
                    renderTextField.CurrentRange = new NSRange(currentLocation.Location - 1, 0);
                }
                else
                {
                    renderTextField.CurrentRange = new NSRange(currentLocation.Location + 2, 0);
                }
            }
            else if (renderTextField.IsPaste)
            {
                if (oldString.IsEmpty() || currentLocation.Length == formatter.MaxLength)
                {
                    renderTextField.CurrentRange = new NSRange(formatter.MaxLength, 0);
                }
                else if (oldString.IsNotEmpty() && currentLocation.Length > 0)
                {
                    renderTextField.CurrentRange = new NSRange(currentLocation.Location + currentLocation.Length, 0);
                }
                else
                {
                    renderTextField.CurrentRange = new NSRange(formatter.MaxLength, 0);
                }
            }
            else if (!renderTextField.IsDeleteForward && !renderTextField.IsDeleteBackward)
            {
                // Any other insertion moves the caret one place right; for example, typing at 1
                // moves it to 2.
                renderTextField.CurrentRange = new NSRange(currentLocation.Location + 1, 0);
            }

            // Changed text comes back through newString, cut to MaxLength, with false returned.
            // For example, 12 digits are formatted to '123-456-789012' (14 characters) and cut to
            // '123-456-789'.
            if (isChange)
            {
                if (partialString.Length > formatter.MaxLength)
                {
                    newString = partialString.Substring(0, formatter.MaxLength);
                }
                else
                {
                    newString = partialString;
                }
                return false;
            }

            if (partialString.Length > formatter.MaxLength)
            {
                newString = partialString.Substring(0, formatter.MaxLength);
                return false;
            }

            Console.WriteLine("partialString={0},newString={1}", partialString, newString);
            return true;
        }

        /// <summary>
        /// Acts only on the Deactivated event raised by the observer in inittxtInputShareCode. It
        /// uses the same exactly-9-digits rule as the text-change handler.
        /// </summary>
        private void txtInputShareCode_Activated(object sender, tbNSEventArgs e)
        {
            if (e.EventType == EventTypeEnum.Deactivated)
            {
                var textField = sender.ToObject<NSTextField>();
                var code = textField.StringValue.Replace(" ", "").Replace("-", "");
                if (code.Length == 9)
                {
                    startShareDesktop(code);
                }
                setShareCodeHistoryState(code.Length);
            }
        }

        /// <summary>
        /// Marks Command+V as a paste, so the formatter places the caret for pasted text. The mask
        /// keeps only modifier bits 16 to 31. The value 1048576 is 1 &lt;&lt; 20, AppKit's Command
        /// flag, so Command+Shift+V does not match. The method always returns false.
        /// </summary>
        bool txtInputShareCode_KeyEquivalent(object sender, NSEvent theEvent)
        {
            try
            {
                if (((long)theEvent.ModifierFlags & (UInt32.MaxValue << 16)) == 1048576)
                {
                    var pasteKey = theEvent.CharactersIgnoringModifiers;

                    if (pasteKey == "v")
                    {
                        var renderTextField = txtInputShareCode.ToObject<ActionTextField>();
                        renderTextField.IsPaste = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "txtSharingCode_KeyEquivalent");
            }

            return false;
        }



        /// <summary>
        /// True while a share client exists and its mirror is waiting to continue, started,
        /// connecting or waiting for acceptance. A null ShareClicent makes every comparison false.
        /// </summary>
        bool isShareDesktop => airSocket.ShareClicent?.MirrorObject.Status == StatusEnum.ReadyToContinue ||
                       airSocket.ShareClicent?.MirrorObject.Status == StatusEnum.Started ||
                       airSocket.ShareClicent?.MirrorObject.Status == StatusEnum.Connecting ||
                       airSocket.ShareClicent?.MirrorObject.Status == StatusEnum.WaitForAccepting;

        /// <summary>
        /// Enables or disables the code field together with its clear and history buttons.
        /// </summary>
        void settxtInputShareCodeStatus(bool state)
        {
            txtInputShareCode.Enabled = state;
            btnClearShareCode.Enabled = state;
            btnShowShareCodeHistory.Enabled = state;
        }

        /// <summary>
        /// Starts a desktop share for a digits-only code, and does nothing while a share is already
        /// in progress. A code matching airSocket.CastClient's TargetID shows an error sheet
        /// instead. The ShareDesktop call runs synchronously on the calling thread and is timed for
        /// the log. The inputs are disabled before that call and re-enabled here only when no
        /// device comes back. On success they stay disabled and a connection tip window opens.
        /// </summary>
        void startShareDesktop(string shareCode)
        {
            if (isShareDesktop)
            {
                return;
            }
            // State for the new attempt is reset before the TargetID check, so it is reset even
            // when that check rejects the code.
            _isLiving = false;
            _isDisconnect = false;
            _connectStatus = StatusEnum.Initialization;
            if (LocalizationExtensions.Compare(shareCode, airSocket.CastClient?.TargetID))
            {
                AirAlert alert = new AirAlert(SeldeVia.Common.App_Name, LocalizationExtensions.LocalString("Common_OK"), LocalizationExtensions.LocalString("Cast_PCcast_WrongCode"));
                alert.Alert.BeginSheetForResponse(Window, null);
                return;
            }
            _runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
            Log.Information("startShareDesktop->shareCode={0},runTimestamp={1}", shareCode, _runTimestamp);
            settxtInputShareCodeStatus(false);
            AirWatch airWatch = new AirWatch();
            airWatch.Start();
            var device = AirSocket.Shares.ShareDesktop(shareCode, _runTimestamp);
            airWatch.Finish();
            Log.Information("startShareDesktop connect use time = {0}", airWatch.TotalSeconds);
            if (device is not null)
            {
                _device = device;
                AirSocket.Shares.ShareClicent = device;
                // The remark comes from a saved entry for this code, or is empty when there is
                // none.
                device.Remark = AirConfig.Shares.GetShareCode(shareCode)?.Remark ?? "";
                device.MirrorObject.MicrophoneStatusIsOk = AirHelper.CheckMicrophoneState();
                _shareConnectTip = new ShareConnectTipController(_device, this);
                // The tip window is attached as a child of the main window and centered on it.
                Window.AddChildWindow(_shareConnectTip.Window, NSWindowOrderingMode.Above);
                _shareConnectTip.ToCenter(Window);
            }
            else
            {
                settxtInputShareCodeStatus(true);
            }
        }

        /// <summary>
        /// Starts a live share without a code. It switches to the connect view, takes the device
        /// from StartLiving, and starts that device's mirror with the new timestamp. ShareClicent
        /// is assigned even when StartLiving returns null.
        /// </summary>
        void startLiving()
        {
            _isLiving = true;
            _runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
            Log.Information("startLiving->runTimestamp={0}", _runTimestamp);
            currentView = viewConnect;
            AirDevice device = AirSocket.Shares.StartLiving(_runTimestamp);
            AirSocket.Shares.ShareClicent = device;
            if (device is not null)
            {
                device.MirrorObject.MicrophoneStatusIsOk = AirHelper.CheckMicrophoneState();
                device.MirrorObject.OnStart(AirFeatureTypeEnum.Share, _runTimestamp);
            }
        }


        /// <summary>
        /// Shows the clear button whenever digits are present. The history button and its divider
        /// line appear only for an empty field with saved codes. For example, 0 digits with saved
        /// codes shows both, and 4 digits hides both.
        /// </summary>
        void setShareCodeHistoryState(int codeLength = 0)
        {
            btnClearShareCode.Hidden = codeLength == 0;
            if (codeLength == 0)
            {
                btnShowShareCodeHistory.Hidden = !AirConfig.Shares.ExistsShareCode;
                lineShareCodeHistory.Hidden = !AirConfig.Shares.ExistsShareCode;
                if (!btnShowShareCodeHistory.Hidden)
                {
                    btnShowShareCodeHistory.ToObject<tbSpecialButton>().CheckMouseInRect();
                }
            }
            else
            {
                btnShowShareCodeHistory.Hidden = true;
                lineShareCodeHistory.Hidden = true;
            }
        }

        /// <summary>
        /// Asks the user about screen capture permission on the main thread, re-posting itself when
        /// called from another thread such as the permission callback. Response 1000
        /// (NSAlertFirstButtonReturn) calls OpenPrivacy_ScreenCapture. Response 1002, the third
        /// button, stores access as allowed and runs action. Other responses do nothing.
        /// </summary>
        void showScreencaptureAlert(Action action)
        {
            if (!Foundation.NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showScreencaptureAlert(action);
                });
                return;
            }
            AirAlert alert = new AirAlert(SeldeVia.Common.App_Name, LocalizationExtensions.LocalString("Cast_OpenSysSetting_Button"), LocalizationExtensions.LocalString("Common_close"), LocalizationExtensions.LocalString("AirCloud_setting_guid_done"), LocalizationExtensions.LocalString("Cast_ScreenPermission_Text"));
            alert.DocWindow = Window;
            alert.Action = (code, showAgain) =>
            {
                if (code == 1000)
                {
                    AirHelper.OpenPrivacy_ScreenCapture();
                }
                else if (code == 1002)
                {
                    AirConfig.Shares.ScreenCaptureAccessGranted = TCC_AccessGrantedEnum.Allowed;
                    action?.Invoke();
                }
            };
            ShowAlert(alert);
        }


        /// <summary>
        /// Opens the share-desktop window, asking for screen capture access first unless the stored
        /// setting already says allowed. The request callback stores the result. If access is
        /// granted it opens the window; if denied it shows the permission alert with the window as
        /// its follow-up. Both of those methods switch to the main thread themselves.
        /// </summary>
        void btnShareDesktop_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.ClickShareDesktopWindow, "");

            if (AirConfig.Shares.ScreenCaptureAccessGranted != TCC_AccessGrantedEnum.Allowed)
            {
                TCC.CheckAccess("kTCCServiceScreenCapture");
                TCC.AccessRequest((granted) =>
                {
                    Log.Debug("AccessRequest.granted={0}", granted);
                    AirConfig.Shares.ScreenCaptureAccessGranted = granted ? TCC_AccessGrantedEnum.Allowed : TCC_AccessGrantedEnum.Denied;
                    if (granted)
                    {
                        showShareDesktopWindow();
                    }
                    else
                    {
                        showScreencaptureAlert(showShareDesktopWindow);
                    }
                }, "kTCCServiceScreenCapture");
            }
            else
            {
                showShareDesktopWindow();
            }

        }

        /// <summary>
        /// Looks for an existing window whose Identifier is 'shareDesktop', so a repeated click
        /// brings that window forward instead of creating another. If none exists, it creates a new
        /// one, centers it on the main window and brings it to the front.
        /// </summary>
        void showShareDesktopWindow()
        {
            if (!Foundation.NSThread.IsMain)
            {
                BeginInvokeOnMainThread(showShareDesktopWindow);
                return;
            }
            NSWindow window = null;
            foreach (NSWindow item in AppDelegate.Shares.Windows)
            {
                if (item.Identifier.IsNotEmpty() && LocalizationExtensions.Compare(item.Identifier, "shareDesktop"))
                {
                    window = item;
                    break;
                }
            }
            if (window is null)
            {
                CastDesktopController castDesktopController = new CastDesktopController();
                castDesktopController.ShowWindow(null);
                castDesktopController.ToCenter(Window);
                AppDelegate.Shares.BrightWindowFront(castDesktopController.Window,true);
            }
            else
            {
                    AppDelegate.Shares.BrightWindowFront(window,true);
            }
        }

        void btnBrokenGuid_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.ClickCastBrokenGuid, "");

            // The FAQ URL is a format string filled in with the configured language name.
            AirHelper.OpenUrl(string.Format(AirSetting.UrlAndroidCastBrokenFAQ, AirConfig.Shares.FilterLanguageName), false);
        }

        private void btnGetTrialForPopoverUser_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.ClickPopoverUserGetTrial, "");
            // The second argument depends on whether airSocket is valid. _doGetTrial is set after
            // the trial page request.
            AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, airSocket.IsValid() ? 13 : 12);
            _doGetTrial = true;
        }

        private void btnGetTrial_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.ClickPopoverGetApplyTrial, "");
            // Same request as the popover-user button but with a fixed 0, and the trial popover is
            // closed first.
            AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, 0);
            closeTrialPopover();
            _doGetTrial = true;
        }

        private void btnCloseTrial_Activated(object sender, EventArgs e)
        {
            closeTrialPopover();
        }

        /// <summary>
        /// Applies the hover state to the sender and clears every other tile among the three device
        /// views. A sender that is not one of the three leaves all three cleared.
        /// </summary>
        void usbDevice_MouseEnterIn(object sender, bool e)
        {
            try
            {
                foreach (NSView item in new NSView[] { viewDevice1, viewDevice2, viewDevice3 })
                {
                    if (item != sender)
                    {
                        setUsbSelectView(item, false);
                        continue;
                    }
                    else
                    {
                        setUsbSelectView(sender, e);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "usbDevice_MouseEnterIn");
            }
        }

        /// <summary>
        /// true turns the background image on and requests a redraw; false turns it off and calls
        /// Reset.
        /// </summary>
        void setUsbSelectView(object sender, bool state)
        {
            var view = sender.ToObject<WhiteView>();
            view.AllowDrawMLayerBackgroundImage = state;
            if (!state)
            {
                view.Reset();
            }
            else
            {
                view.NeedsDisplay = true;
            }
        }

        void btnAndroidScrOff_Activated(object sender, EventArgs e)
        {
            // The analytics key differs in full screen. The screen toggle applies only to an
            // Android device in USB play, and nothing happens when _androidUsbPlay is null.
            TD.Shares.Collect(_device, AirModelKey.MainWindow, _isFullScreen ? AirModelKey.ClickFullAndroidScroff : AirModelKey.ClickAndroidScrOff, "");
            if (_device is  null)
            {
                return;
            }
            if (_device.IsAndroid() && _device.IsUsbPlay)
            {
                _androidUsbPlay?.SetDeviceScreenOnOrOff(_device.DeviceID);
            }
        }

        /// <summary>
        /// A click on a USB tile connects the tile's device if its DeviceID is still in the
        /// detector's USB list. Otherwise it warns that the device was removed, and on response
        /// 1000 tells airSocket to remove that device. Tiles without a TargetObject are ignored.
        /// </summary>
        void usbDevice_Activated(object sender, EventArgs e)
        {
            try
            {
                var render = sender.ToObject<ActionImageView>();
                if (render.TargetObject != null)
                {
                    var device = render.TargetObject.ToObject<AirDevice>();
                    if (device is not null)
                    {

                        TD.Shares.Collect(device, AirModelKey.MainWindow, AirModelKey.ClickUsbDevice, "");
                        if (USBDetector.Share.GetUSBDevices.Exists(aa => aa.Equals(device.DeviceID, true)))
                        {
                            connectUsbDevice(device);
                        }
                        else
                        {
                            AirAlert alert = new AirAlert(SeldeVia.Common.App_Name, LocalizationExtensions.LocalString("Common_OK"), LocalizationExtensions.LocalString("Cast_DeviceHasRemove_Tip"));
                            alert.Action = (code, showAgain) =>
                            {
                                if (code == 1000)
                                {
                                    airSocket.OnCallBack(AirMsgType.RemoveDevice, device);
                                }

                            };
                            ShowAlert(alert);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "usbDevice_Activated");
            }
        }

        /// <summary>
        /// Runs a series of checks, each of which can end the method early. A running window for
        /// the device is brought forward. A failed CanUseCastPlay check is recorded for analytics.
        /// Another device of the same type already in USB play triggers the limit alert. Android
        /// devices also need the bundled SDL library, a known SDK API level, and Android 5 or
        /// later. Only then is the device connected, and only if CheckConnectCount allows it.
        /// </summary>
        void connectUsbDevice(AirDevice device)
        {

            var window = AppDelegate.Shares.GetDeviceWindow(device.DeviceID);
            if (window != null && window.IsRunning)
            {
                AppDelegate.Shares.BrightWindowFront(window.Window, true);
                return;
            }
            else if(!AppDelegate.Shares.CanUseCastPlay(device, true))
            {
                TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.NoUsbPay, "");
                return;
            }
            else
            {
                var deviceType = device.DeviceType;
                if (airSocket.CastDevices.Exists(aa=>aa is not null && !aa.Equals(device, false) && aa.IsUsbPlay && aa.DeviceType == deviceType && aa.HasUsbPlay == true))
                {
                        // The limit message names the platform of the device already in use: when
                        // this device is AndroidUsb it says "Android", otherwise "iOS".
                        AirAlert alert = new AirAlert(SeldeVia.Common.GetApplicationName(), LocalizationExtensions.LocalString("Common_OK"), string.Format(LocalizationExtensions.LocalString("Cast_USBConnectLimit_Text"),deviceType== SeldeVia.AirDeviceType.AndroidUsb?"Android":"iOS"));
                        ShowAlert(alert);
                        return;
                }

                if (device.IsAndroid())
                {
                    // The SDL library is looked up inside the app bundle, and a missing file stops
                    // the connection with an alert.
                    string LIBSDLFILEPATH = "/Contents/MacOS/libSDL2-2.0.0.dylib";
                    string bundlePath = NSBundle.MainBundle.BundlePath;
                    if (!File.Exists($"{bundlePath}{LIBSDLFILEPATH}"))
                    {
                        AirAlert alert = new AirAlert(SeldeVia.Common.GetApplicationName(),
                            LocalizationExtensions.LocalString("Common_OK"), "Android Usb play Dll not find");
                        ShowAlert(alert);
                        return;
                    }

                    // An empty SDKApiLevel is refreshed once. If it is still empty afterwards, the
                    // case is recorded as USB debugging not allowed and the Android USB guide
                    // opens.
                    if (device.SDKApiLevel.IsEmpty())
                    {
                        USBDetector.Share.RefreshDeviceInfo(device);
                    }

                    if (device.SDKApiLevel.IsEmpty())
                    {
                        TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.NotAllowUsbDebug, "");
                        AppDelegate.Shares.ShowAndroidUsbGuid(Window);
                        return;
                    }

                    if (!device.IsAndroidEqualOrGreater5x())
                    {
                        TD.Shares.Collect(null, AirModelKey.MainWindow, AirModelKey.UsbAndroidEqualOrGreater5x, "");
                        AirAlert alert = new AirAlert(SeldeVia.Common.GetApplicationName(), LocalizationExtensions.LocalString("Common_OK"), LocalizationExtensions.LocalString("Cast_OnlySupportAndroid5x_Prompt"));
                        ShowAlert(alert);
                        return;
                    }
                }

                // Any history window for the device is removed and its previous MirrorObject
                // dropped before the connection count check and connect.
                AppDelegate.Shares.RemoveHistoryWindow(device);
                device.MirrorObject = null;
                if (AppDelegate.Shares.CheckConnectCount(device, null))
                {
                    airSocket.AddCastDevice(device);
                    RemoteSupportConnect(device);
                }
            }
        }

        /// <summary>
        /// Switches to the iOS trust view for a device awaiting trust. It records the device and a
        /// WaitForIpauth status, then shows the device's connect error in light gray.
        /// </summary>
        void showviewiPhoneAuth(AirDevice device)
        {
            _device = device;
            _connectStatus = StatusEnum.WaitForIpauth;
            lbliOSError.TextColor = ThemeColor.LightGray;
            lbliOSError.StringValue = device.iPhoneDevice.ConnectError.ToString();
            currentView = viewiOSTrust;
            initviewiOSTrust();
            setTitleView(device, "");
        }

        /// <summary>
        /// Lays out the trust view from the top down, centering each element horizontally. The
        /// order is the connect tip image, the title 45 points below it, the prompt 22 below that,
        /// and the trust image 35 below the prompt. The tip sits at a fixed y of 18. Text is
        /// measured at 326 wide with a 1000-high limit, so each label's height fits its wrapped
        /// text.
        /// </summary>
        void initviewiOSTrust()
        {
            imgiOSTrust.Image = NSImage_Extension.LocalImage("cast_trustthiscomputer.png");
            imgiOSConnectTip.Image = NSImage_Extension.LocalImage("cast_usbconnection.png");
            var boxRect = viewiOSTrust.Frame;
            lbliOSTrustTitle.StringValue = LocalizationExtensions.LocalString("Cast_iOSTrust_Title");
            lbliOSTrustTitle.TextColor = ThemeColor.BlackTextColor;
            lbliOSTrustTitle.Cell.Alignment = NSTextAlignment.Center;

            lbliOSTrustTip.StringValue = LocalizationExtensions.LocalString("Cast_iOSTrust_Tip");
            lbliOSTrustTip.TextColor = ThemeColor.LightGray;
            lbliOSTrustTip.Cell.Alignment = NSTextAlignment.Center;
            lbliOSTrustTip.Font = ThemeFont.SystemFontRegularThin;

            lbliOSTrustPrompt.TextColor = ThemeColor.SmokeBlackColor;
            lbliOSTrustPrompt.Cell.Alignment = NSTextAlignment.Center;
            lbliOSTrustPrompt.SetAttribute(6, LocalizationExtensions.LocalString("Cast_iOSTrust_Prompt"), ThemeColor.SmokeBlackColor, NSTextAlignment.Center,
                         ThemeFont.SystemFontOfSizeThin(_cntNormalFontSize));

            var textFiledwidth = 326;
            var textFiledHeight = 1000;
            // The y value is the box height minus the image height and _cntGuidTextSplitWidth.
            // With AppKit's default bottom-left origin, this puts the image that gap below the top
            // edge.
            imgiOSConnectTip.Frame = new CGRect((boxRect.Width - imgiOSConnectTip.Frame.Width) / 2,
                                                   boxRect.Height - imgiOSConnectTip.Frame.Height - _cntGuidTextSplitWidth,
                                                   imgiOSConnectTip.Frame.Width, imgiOSConnectTip.Frame.Height).ToInt();

            var textSize = lbliOSTrustTitle.TextBounds(textFiledwidth, textFiledHeight);
            // For centering, a 400-wide box and a 326-wide label give x = (400 − 326) / 2 = 37.
            lbliOSTrustTitle.Frame = new CGRect((boxRect.Width - textFiledwidth) / 2,
                                                imgiOSConnectTip.Frame.Y - textSize.Height - 45, textFiledwidth,
                                                textSize.Height).ToInt();

            // Each y is the previous element's y minus this element's height and gap, so frames
            // must be set in this order.
            textSize = lbliOSTrustPrompt.TextBounds(textFiledwidth, textFiledHeight);
            lbliOSTrustPrompt.Frame = new CGRect((boxRect.Width - textFiledwidth) / 2,
                                                lbliOSTrustTitle.Frame.Y - textSize.Height - 22, textFiledwidth,
                textSize.Height).ToInt();


            imgiOSTrust.Frame = new CGRect((boxRect.Width - imgiOSTrust.Frame.Width) / 2,
                                                 lbliOSTrustPrompt.Frame.Y - imgiOSTrust.Frame.Height - 35,
                                                 imgiOSTrust.Frame.Width, imgiOSTrust.Frame.Height).ToInt();


            textSize = lbliOSTrustTip.TextBounds(textFiledwidth, textFiledHeight);
            // The tip ignores the elements above it and is pinned at 20 − 2 = 18 from the bottom.
            lbliOSTrustTip.Frame = new CGRect((boxRect.Width - textFiledwidth) / 2, 20 - 2, textFiledwidth,
                                              textSize.Height).ToInt();
        }
    }
}
