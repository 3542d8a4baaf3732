/*
 * Lays out the main window's vertical tool column and handles its speaker menu, user popover,
 * login button and a few other tool buttons. resetToolButtons hops to the main thread, strips
 * every button and box from viewTools, rebuilds an ordered list for the device type and stacks it
 * downward from just under imgPerson, resizing the window when the column no longer fits. Both
 * speaker "more" buttons build the same two-item popup menu, whose keys route to
 * btnVoiceMoreMenuItem_Activated; that handler disables the voice button, hands the speaker change
 * to ThreadManager with a second delegate that re-enables it, and finally refreshes the icons
 * through setbtnVoice. The assist and user popovers are created on first use and kept in fields;
 * _popoverUser is disposed and rebuilt when _hasRefreshUserInfo is set. setbtnLogin stores an
 * ActionCode on btnLogin that btnLogin_Activated later switches on.
 */
using System;
using SeldeVia;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using CoreAnimation;
using Serilog.Events;

namespace GarroVik
{
    public partial class CastMainController : NSWindowController,ICWindow
    {
        #region -- Local function --

        /// <summary>
        /// Rebuilds the whole tool column from scratch: isVip decides whether the privilege badge
        /// is shown and showControl appends the device-control group. Every position is derived
        /// from viewTools' current frame, so it has to run after viewTools has its final size.
        /// </summary>
        void resetToolButtons(bool isVip, bool showControl = false)
        {
            // Views may only be changed on the main thread, so a call from another thread
            // re-queues itself with the same arguments and returns at once; the layout then
            // happens asynchronously.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(delegate () {
                    resetToolButtons(isVip, showControl);
                });
                return;
            }
            try
            {
                // The badge is removed every time and re-added only for VIP users, so repeated
                // calls never add it twice and a non-VIP call hides it.
                imgToolPrivilege.RemoveFromSuperview();
                if(isVip)
                {
                   viewTools.AddSubview(imgToolPrivilege);
                }
                nfloat selectedFSize = _cntSelectedFontSize;
                // Centers imgPerson horizontally with a gap of one selected font size from the
                // top. Example: a 60x600 viewTools, a 40x40 imgPerson and a font size of 12 give
                // the origin (10, 548).
                imgPerson.SetFrameOrigin((new CGPoint((viewTools.Frame.Width - imgPerson.Frame.Width) / 2, viewTools.Frame.Height - imgPerson.Frame.Height - selectedFSize)).ToInt());
                // The badge keeps its own x and sits 6 points below imgPerson's y.
                imgToolPrivilege.SetFrameOrigin(new CGPoint(imgToolPrivilege.Frame.Left, imgPerson.Frame.Y-6));


                // The order of this list is the top-to-bottom order of the column, and it is what
                // decides where separators fall.
                List<NSView> views = new List<NSView>();
                views.Add(btnAddForm);
                views.Add(btnSetting);
                views.Add(lineTools);
                views.Add(btnControl);
                views.Add(btnVoice);
                views.Add(btnMicrophone);
                views.Add(btnTurnLeft);

                // The screen-off button is only offered for Android devices playing over USB.
                if (_device.IsAndroid() && _device.IsUsbPlay)
                {
                    views.Add(btnAndroidScrOff);
                }
                if (_device.IsPC())
                {
                    // PC devices have no control or turn-left buttons; RemoveAll drops every
                    // occurrence that compares equal.
                    views.RemoveAll(aa => aa.Equals(btnControl));
                    views.RemoveAll(aa => aa.Equals(btnTurnLeft));
                }
                // The control group always starts with the lineControl separator. Android gets a
                // back button and adds assist only in cast play. Every other device, PC included,
                // takes the else branch with phone settings, assist and help, and the
                // coordinate-switch button is added only for iOS 16.
                if (showControl)
                {
                    if (_device.IsAndroid())
                    {
                        if (_device.IsCastPlay)
                        {
                            views.AddRange(new NSView[] { lineControl, btnBack, btnHome, btnRecent, btnNotify, btnDownArrow, btnUpArrow, btnAssist });
                        }
                        else
                        {
                            views.AddRange(new NSView[] { lineControl, btnBack, btnHome, btnRecent, btnNotify, btnDownArrow, btnUpArrow });
                        }
                    }
                    else
                    {
                        if (_device.IsiOS() && _device.IsiOS16())
                        {
                            views.AddRange(new NSView[] { lineControl, btnHome, btnRecent, btnPhoneSetting, btnNotify, btnDownArrow, btnUpArrow, btnAssist, lineHelp, btnSwitchCoordinates, btnHelp });
                        }
                        else
                        {
                            views.AddRange(new NSView[] { lineControl, btnHome, btnRecent, btnPhoneSetting, btnNotify, btnDownArrow, btnUpArrow, btnAssist, lineHelp, btnHelp });
                        }
                    }
                }
                
                // Ordinary items are separated by one font size; the gaps just before and just
                // after a separator box shrink to 8 points.
                nfloat minSpacing = _cntSelectedFontSize;
                nfloat smallSpacing = 8f;

                // y is the edge from which the next view hangs. Each view's origin y is y minus
                // its height, and y then moves to that view's Top minus a gap.
                nfloat y = (imgPerson.Frame.Top - selectedFSize);
                nfloat x = 0;
                // Removes all buttons and separator boxes, including the "more" buttons and items
                // not in the new list, so anything dropped for this device disappears; subviews of
                // other types stay where they are.
                foreach(var view in viewTools.Subviews)
                {
                    if(view.IsEqualOrSubclassOf<NSButton>())
                    {
                        view.RemoveFromSuperview();
                    }
                    else if(view.IsEqualOrSubclassOf<NSBox>())
                    {
                        view.RemoveFromSuperview();
                    }
                }
                for (int i = 0; i < views.Count;i++ )
                {
                    NSView view = views[i];

                    // Each view is centered on its own width, so items of different sizes still
                    // share one vertical axis.
                    x = (viewTools.Frame.Width - view.Frame.Width) / 2;

                    viewTools.AddSubview(view);
                    CGRect frame = view.Frame;
                    // Example: with y = 500 and a 30-point-high button, the frame's y becomes 470.
                    view.Frame = new CGRect(x, y - frame.Height, frame.Width, frame.Height).ToInt();
                    // The two "more" arrows are not in the list; each is attached right after its
                    // main button, overlapping 5 points into its right edge and centered
                    // vertically. Example: btnVoice at x 15, width 30 and height 30 puts a
                    // 10-point-high arrow at x 40, 10 points above btnVoice's Top.
                    if (view == btnVoice)
                    {
                        viewTools.AddSubview(btnVoiceMore);
                        frame = btnVoiceMore.Frame;
                        btnVoiceMore.Frame = new CGRect(view.Frame.Right - 5, view.Frame.Top + (view.Frame.Height - frame.Height)/2, frame.Width, frame.Height).ToInt();
                    }else if(view == btnMicrophone)
                    {
                        viewTools.AddSubview(btnMicrophoneMore);
                        frame = btnMicrophoneMore.Frame;
                        btnMicrophoneMore.Frame = new CGRect(view.Frame.Right - 5, view.Frame.Top + (view.Frame.Height - frame.Height) / 2, frame.Width, frame.Height).ToInt();

                    }
                    // && binds tighter than ||, so the small gap applies when the next item is a
                    // box or when the current item is one. The separator is then tight on both
                    // sides, and every other pair gets minSpacing.
                    if ((i + 1) < views.Count && views[i + 1].IsEqualOrSubclassOf<NSBox>() || view.IsEqualOrSubclassOf<NSBox>())
                    {
                        y = view.Frame.Top - smallSpacing;
                    }
                    else
                    {
                        y = view.Frame.Top - minSpacing;
                    }
                }
                // Only in windowed mode with controls shown: if the column now needs more height
                // than the window has, the window is reset to currScreenDisplay and the screenshot
                // view is laid out again for the current rotation.
                if (showControl && !_isFullScreen)
                {
                    if (getMinToolHeight() > Window.Frame.Height)
                    {
                        CGRect minFrame = currScreenDisplay;
                        setWindowFrame(minFrame, CGSize.Empty, false,"resetToolButtons");
                        showviewScreenshot(minFrame, RealRotation, "resetToolButtons", !_isFullScreen);
                    }
                }
                // Only the local list is cleared; the views stay in viewTools.
                views.Clear();
            }
            catch(Exception ex)
            {
                // A failure is only logged, so the column can be left partly laid out.
                Log.Warning(ex, "resetToolButtons");
            }
        }

        /// <summary>
        /// Full-screen counterpart of btnVoiceMore_Activated. Because menu starts as null, the menu
        /// is rebuilt on every click and always shows the current speaker state.
        /// </summary>
        void btnFullVoiceMore_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickFullSpeakerMore);
            NSMenu menu = null;
            NSButton btn = sender as NSButton;
            if (menu == null)
            {
                // The first entry toggles this device (mute if it currently allows sound) and the
                // second toggles the global setting. The key string mirrors the "|-|" layout with
                // an empty middle slot, so the keys line up with the items by position.
                var menustr = "";
                var eventkey = "";
                menustr = _device.MirrorObject.AllowsSpeaker ? LocalizationExtensions.LocalString("Device_Speaker_Mute") : LocalizationExtensions.LocalString("Device_Speaker_Recevie_Sound");
                eventkey = _device.MirrorObject.AllowsSpeaker ? "disable" : "enable";
                menustr += "|-|" + (AirConfig.Shares.AllowsSpeaker == false ? LocalizationExtensions.LocalString("Device_Speaker_Recevie_All") : LocalizationExtensions.LocalString("Device_Speaker_Disable_Mute_All"));
                eventkey += "||" + (AirConfig.Shares.AllowsSpeaker == false ? "enable_all" : "disable_all");
                menu = WinHelper.CreatePopupMenu("btnPopup.menuitem",
                                                        menustr,
                                                        new EventHandler(btnVoiceMoreMenuItem_Activated),
                                                        -1,
                                                        eventkey
                                                                  );
            }

            // A synthetic application-defined event anchors the menu at btnFullVoice's left edge
            // inside viewFullTools, at viewFullTools' Top.
            NSEvent evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined, new CGPoint(viewFullTools.Frame.Left + btnFullVoice.Frame.Left, viewFullTools.Frame.Top), (NSEventModifierMask)0, 0, btn.Window.WindowNumber, btn.Window.GraphicsContext, 15, 0, 0);

            NSMenu.PopUpContextMenu(menu, evt, btn);
        }

        /// <summary>
        /// Closes the window first; only when the button's ActionCode is the camera-access error
        /// does it then open the camera privacy settings.
        /// </summary>
        private void btnRetry_Activated(object sender, EventArgs e)
        {
            CloseWindow(true,true);

            if(sender.ToObject<tbHanderButton>().ActionCode == (int)AirConnectError.cameraAccessFailed){
                AirHelper.OpenPrivacy_Camera();
            }
        }

        private void btnShowDevices_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Records the click, then opens settings with -1 and this window as the owner.
        /// </summary>
        private void btnSetting_Activated(object sender,EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.GoSetting);
            AppDelegate.Shares.ShowSetting(-1,Window);

        }

        private void btnPopupQrCode_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the trial popover if one exists and clears the field either way, so the next use
        /// creates a fresh one.
        /// </summary>
        void closeTrialPopover(){
            if (_popoverTrial != null)
            {
                _popoverTrial.Close();
            }
            _popoverTrial = null;
        }

        /// <summary>
        /// Order matters here. The one-shot trial request runs first, then the trial popover is
        /// closed. A user popover that is already showing ends the handler before anything else
        /// happens. Otherwise a pending refresh disposes the cached popover before showUserCenter,
        /// so that call builds a new one. The account check runs last and only for a non-empty
        /// user.
        /// </summary>
        private void imgPerson_Activated(object sender, EventArgs e)
        {
            if (_doGetTrial) {
                _doGetTrial = false;
                AppDelegate.Shares.GetTrial ();
            }

            TD.Shares.Collect(_device, AirModelKey.MainWindow,AirModelKey.UserCenter);
            closeTrialPopover ();
            if (_popoverUser != null && _popoverUser.Shown)
            {
                return;
            }
            if (_hasRefreshUserInfo)
            {
                _hasRefreshUserInfo = false;
                _popoverUser?.Dispose();
                _popoverUser = null;
                refreshUserInfo(true);
            }
            this.showUserCenter();

            if (!airSocket.User.IsEmpty)
            {
                AirHelper.CheckUserInfo(airSocket.User?.AccountId,  "imgPerson_Activated");
            }
        }

        /// <summary>
        /// The six shortcut buttons, the view controller and the popover are built only on the
        /// first call; later calls reuse the cached popover and show it to the right of btnAssist.
        /// Transient behavior closes it on a click outside.
        /// </summary>
        void showAssistPopover(){
            if (_popoverAssist == null)
            {
                    setbtnAssist(btnAssistControlSpace, "cast_assist.png", "Cmd + Space");
                    setbtnAssist(btnAssistCmdA, "cast_assist.png", "Cmd + A");
                    setbtnAssist(btnAssistCmdC, "cast_assist.png", "Cmd + C");
                    setbtnAssist(btnAssistCmdV, "cast_assist.png", "Cmd + V");
                    setbtnAssist(btnAssistCmdX, "cast_assist.png", "Cmd + X");
                    setbtnAssist(btnAssistCmdZ, "cast_assist.png", "Cmd + Z");

                    _popoverAssist = new tbNSPopover();
                    NSViewController vc = new NSViewController();

                    var theme = ThemeColor.WhiteColor;

                    viewPopupAssist.ToObject<WhiteView>().BackgroundColor = theme;
                    vc.View = new tbPopoverView(viewPopupAssist.Frame, theme);
                    vc.View.AddSubview(viewPopupAssist);
                _popoverAssist.ContentViewController = vc;
                _popoverAssist.Behavior = NSPopoverBehavior.Transient;
                _popoverAssist.Animates = true;
            }
            _popoverAssist.Show(btnAssist, NSRectEdge.MaxXEdge);
        }

        /// <summary>
        /// Same lazy pattern as the assist popover: viewUser is placed in a themed tbPopoverView
        /// once and then reused until imgPerson_Activated discards it. The popover opens on
        /// imgPerson's left side.
        /// </summary>
        void showUserCenter(){

            if (_popoverUser == null)
            {
                    _popoverUser = new tbNSPopover();

                    NSViewController vc = new NSViewController();

                    var theme = ThemeColor.WhiteColor;

                    viewUser.ToObject<WhiteView>().BackgroundColor = theme;
                    viewUserBg.ToObject<WhiteView>().BackgroundColor = ThemeColor.UserPopverBackgroundColor;

                    vc.View = new tbPopoverView(viewUser.Frame, theme);

                    vc.View.AddSubview(viewUser);


                _popoverUser.ContentViewController = vc;

                _popoverUser.Behavior = NSPopoverBehavior.Transient;
                _popoverUser.Animates = true;
            }

            _popoverUser.Show(imgPerson, NSRectEdge.MinXEdge);
        }

        /// <summary>
        /// The ActionCode stored by setbtnLogin selects the action: 0 login window, 1 renewal, 2
        /// upgrade, 3 cancel recurring payment, 4 account summary. Any other code only closes the
        /// popover.
        /// </summary>
        void btnLogin_Activated(object sender, EventArgs e)
        {
            _popoverUser?.Close();
            switch (btnLogin.ToObject<tbHanderButton>().ActionCode)
            {
                case 0://Login
                    TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickPopupLogin);
                    AppDelegate.Shares.ShowMainWindow (false, Window);
                    break;
                case 1:
                    TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickPopupRenewal);
                    AirHelper.GoGarroVikPremium(AirPayFromType.GoVip);
                    break;
                case 2:
                    TD.Shares.Collect(_device, AirModelKey.MainWindow,AirModelKey.ClickPopupUpgrade);
                    AirHelper.GoGarroVikPremium(AirPayFromType.RemoteUpgrade);
                    break;
                case 3:
                    AirHelper.CancelCurringPay(airSocket.User?.AccountId);
					TD.Shares.Collect(_device, AirModelKey.MainWindow,AirModelKey.ClickCancelCyclePay);
                    break;
                case 4:
                    TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickAccountManager);
                    AirHelper.GotoCastSummary();
                    break;
            }
        }

        /// <summary>
        /// The title is set first because the width is measured from AttributedTitle. If the
        /// background image is invalid the method returns with the new title but leaves the old
        /// frame, image and ActionCode in place.
        /// </summary>
        void setbtnLogin(string title,int actionCode,NSColor textColor,nfloat maxWidth,string imageName = "bg_round.png"){

            btnLogin.Title = title;
            nfloat width = 0;
            nfloat height = 20;
            nfloat y = 10;
            NSImage image = imageName.LocalImage();
            if (!image.IsValid())
            {
                return;
            }
            // Width is the title width plus 20, clamped to at least 100 and at most maxWidth, then
            // centered within maxWidth. Example: a 150-point title with maxWidth 140 gives 170,
            // clamped to 140 at x 0; a 50-point title gives 70, raised to 100 at x 20. When
            // maxWidth is under 100 the width stays 100 and x goes negative.
            width = btnLogin.AttributedTitle.Size.Width + 20;

            if (width < 100)
            {
                width = 100;
            }
            else if (width > maxWidth)
            {
                width = maxWidth;
            }

            btnLogin.Frame = new CGRect((maxWidth - width) / 2, y, width, height).ToInt();
            // The frame is set before the image because the nine-part image is generated for that
            // frame's size, with 10-point fixed edges on all sides.
            btnLogin.Image = image.GetNinePartImage(btnLogin.Frame, "10,10,10,10");
            btnLogin.SetTextColor(textColor, false);

            btnLogin.NeedsDisplay = true;
            btnLogin.ToObject<tbHanderButton>().ActionCode = (actionCode);
        }

        /// <summary>
        /// Sizes the link to its title width plus 14 while keeping the existing height, then gives
        /// it the link color.
        /// </summary>
        void setbtnHowto(){
            btnHowto.Title = LocalizationExtensions.LocalString("Cast_Code_Link_How_To_Cast");
            var titlesize = ((tbFlatButton)btnHowto).TitleSize;
            btnHowto.SetFrameSize (new CGSize(titlesize.Width + 14, btnHowto.Frame.Height).ToInt());
            var color = ThemeColor.LinkUrlColor;
            btnHowto.Font = ThemeFont.SystemFontOfSizeThin(_cntNormalFontSize);
            btnHowto.ToObject<tbFlatButton>().SetStyle(color,color
                ,false,false,true);
        }

        /// <summary>
        /// The ActionCode is always updated; the title, size, font and color change only for a
        /// non-empty title, so an empty title keeps the previous text.
        /// </summary>
        void setbtnCtrlGuidDescriptLink(string title,int actionCode){
            var onlineLink = btnCtrlGuidDescriptLink.ToObject<tbHanderButton>();
            onlineLink.ActionCode = actionCode;
            if (title.IsNotEmpty ())
            {
                onlineLink.Title = title;
                onlineLink.SizeToFit ();
                onlineLink.Font = ThemeFont.SystemFontOfSize(12);
                onlineLink.SetTextColor (ThemeColor.WhiteColor, true);
            }
        }

        /// <summary>
        /// Disables the default pressed and hover backgrounds so that only the supplied hover,
        /// normal and disabled images show the button's state.
        /// </summary>
        private void setbtnLogout(){
            tbSpecialButton button = btnLogout as tbSpecialButton;
            button.AllowMouseDownBackground = false;
            button.AllowMouseHoverBackground = false;
            button.MouseHoverImage = ResourcesHelper.GetImage("cast_exit_full_hover.png");
            button.MouseExitImage = ResourcesHelper.GetImage("cast_exit_full.png");
            button.DisabledImage = "cast_exit_full_disable.png".LocalImage();
            button.ToolTip = LocalizationExtensions.LocalString("cast_pc_logout");
            button.NeedsDisplay = true;
        }

        void setviewUser(){
        }

        /// <summary>
        /// Builds the same menu as the full-screen handler on every click, anchored 5 points below
        /// the button's frame origin.
        /// </summary>
        private void btnVoiceMore_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSpeakerMore);
            NSMenu menu = null;
            NSButton btn = sender as NSButton;
            if (menu == null)
            {
                var menustr = "";
                var eventkey = "";
                menustr = _device.MirrorObject.AllowsSpeaker ? LocalizationExtensions.LocalString("Device_Speaker_Mute") : LocalizationExtensions.LocalString("Device_Speaker_Recevie_Sound");
                eventkey = _device.MirrorObject.AllowsSpeaker ? "disable" : "enable";
                menustr += "|-|" + (AirConfig.Shares.AllowsSpeaker == false ? LocalizationExtensions.LocalString("Device_Speaker_Recevie_All") : LocalizationExtensions.LocalString("Device_Speaker_Disable_Mute_All"));
                eventkey += "||" + (AirConfig.Shares.AllowsSpeaker == false ? "enable_all" : "disable_all");
                menu = WinHelper.CreatePopupMenu("btnPopup.menuitem",
                                                        menustr,
                                                        new EventHandler(btnVoiceMoreMenuItem_Activated),
                                                        -1,
                                                        eventkey
                                                                  );
            }
            CGPoint pt = btn.Frame.Location;
            NSEvent evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined, new CGPoint(pt.X, pt.Y - 5), (NSEventModifierMask)0, 0, btn.Window.WindowNumber, btn.Window.GraphicsContext, 15, 0, 0);

            NSMenu.PopUpContextMenu(menu, evt, btn);
        }

        /// <summary>
        /// The voice button is disabled before any work starts and re-enabled by the second
        /// delegate passed to ThreadManager in every branch, which keeps a second change from being
        /// started while one is running.
        /// </summary>
        void btnVoiceMoreMenuItem_Activated(object sender, EventArgs e)
        {
            setbtnVoiceState(false);

            switch ((sender as tbNSMenuItem).MenuKey)
            {                    
                // "enable" and "disable" change only this device, through setSpeaker on the
                // worker.
                case "enable":
                    showGuidTip("btnVoiceMoreMenuItem_Activated", viewScreenshot);

                    if (_isFullScreen)
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickFullSpeakerMenu1);
                    }
                    else
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSpeakerMenu1);
                    }
                    ThreadManager.Shares.Start("setSpeaker",
                                               delegate
                                               {
                                                   setSpeaker(true, true);

                                               },
                                               delegate
                                               {
                                                   setbtnVoiceState(true);
                                               });
                    break;
                case "disable":
                    showGuidTip("btnVoiceMoreMenuItem_Activated", viewScreenshot);

                    if (_isFullScreen)
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickFullSpeakerMenu2);
                    }
                    else
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSpeakerMenu2);

                    }
                    ThreadManager.Shares.Start("setSpeaker",
                                               delegate
                                               {
                                                   setSpeaker(false, true);

                                               },
                                               delegate
                                               {
                                                   setbtnVoiceState(true);
                                               });
                    break;
                // The global flag is changed at once on the calling thread. The worker then sends
                // the mic status to every cast-play device that is connected.
                case "disable_all":
                    if (_isFullScreen)
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickFullSpeakerMenu3);
                    }
                    else
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSpeakerMenu3);
                    }
                    AirConfig.Shares.AllowsSpeaker = false;
                    ThreadManager.Shares.Start("disable_all",
                                               delegate
                                               {
                                                   foreach (AirDevice device in airSocket.CastDevices)
                                                   {
                                                       bool isCurrentDevice = device.Equals(_device, false);
                                                       if (device.IsCastPlay &&
                                                           device.MirrorObject.Status == StatusEnum.Connected)
                                                       {
                                                            if(isCurrentDevice)
                                                                BeginInvokeOnMainThread(() => showGuidTip("btnVoiceMoreMenuItem_Activated", viewScreenshot));

                                                           // A result of 1 means the device accepted the
                                                           // change; only then are its mirror object and the
                                                           // SetSpeaker callback updated. Returning when the
                                                           // window is closing ends the loop for all remaining
                                                           // devices.
                                                           int result = airSocket.CastClient.PipeWebSocket.SendRemoteSupportMicStatus(0, device.RS_Key);
                                                           if (_isWillClose)
                                                               return;
                                                           
                                                           if(isCurrentDevice)
                                                                hideNormalGuid("VoiceMore.disable_all");
                                                           if (result == 1)
                                                           {
                                                               device.MirrorObject.SetSpeaker(false);
                                                               airSocket.OnCallBack(AirMsgType.SetSpeaker, "fromWindow", device);
                                                           }
                                                       }
                                                   }

                                               },
                                               delegate
                                               {
                                                   setbtnVoiceState(true);

                                               });
                    break;
                case "enable_all":
                    if (_isFullScreen)
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickFullSpeakerMenu4);
                    }
                    else
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickSpeakerMenu4);
                    }
                    // Mirrors disable_all with status 1. In addition, a refusal from this window's
                    // own device is reported through SetSpeakerEnableStatus along with the result
                    // code.
                    AirConfig.Shares.AllowsSpeaker = true;
                    ThreadManager.Shares.Start("enable_all",
                                               delegate
                                               {
                                                   foreach (AirDevice device in airSocket.CastDevices)
                                                   {
                                                       bool isCurrentDevice = device.Equals(_device, false);
                                                       if (device.IsCastPlay &&
                                                           device.MirrorObject.Status == StatusEnum.Connected)
                                                       {
                                                            if(isCurrentDevice)
                                                                BeginInvokeOnMainThread(() => showGuidTip("btnVoiceMoreMenuItem_Activated", viewScreenshot));
                                                           int result = airSocket.CastClient.PipeWebSocket.SendRemoteSupportMicStatus(1, device.RS_Key);
                                                           if (_isWillClose)
                                                               return;
                                                           
                                                           if(isCurrentDevice)
                                                                hideNormalGuid("VoiceMore.enable_all");
                                                           if (result == 1)
                                                           {
                                                               device.MirrorObject.SetSpeaker(true);
                                                               airSocket.OnCallBack(AirMsgType.SetSpeaker, "fromWindow", device);
                                                           }
                                                           else if (device.Equals(_device, false))
                                                           {
                                                               airSocket.OnCallBack(AirMsgType.SetSpeakerEnableStatus, "fromWindow", device, "", result);
                                                           }
                                                       }
                                                   }
                                               },
                                               delegate
                                               {
                                                   setbtnVoiceState(true);
                                               });
                    break;
            }
            // Runs after the switch on the calling thread. In the "_all" cases the global flag has
            // already changed above, so the icons combine the new global flag with this device's
            // current AllowsSpeaker.
            setbtnVoice(_device.MirrorObject.AllowsSpeaker);
        }

        /// <summary>
        /// Maps to three icon states for both the normal and the full-screen button: 2 when the
        /// global flag and the device are both off, 0 when the device allows sound, 1 otherwise.
        /// Example: global off with the device on gives 0.
        /// </summary>
        void setbtnVoice(bool allowsSpeaker){
            if (AirConfig.Shares.AllowsSpeaker == false && !allowsSpeaker)
            {
                setbtnVoice(2);
            }
            else {            
                setbtnVoice(allowsSpeaker ? 0 : 1);
            }

            if (AirConfig.Shares.AllowsSpeaker == false && !allowsSpeaker)
            {
                setbtnFullVoice(2);
            }
            else {
                setbtnFullVoice(allowsSpeaker ? 0 : 1);
            }
        }   

        /// <summary>
        /// A showTimer of 0 picks guidSpecial and any other value picks guidNormal. The chosen
        /// controller hides its current tip first, so each controller shows one tip at a time.
        /// </summary>
        private NSView showGuidTip(NSView subView, string title, string descripText, string imageName,
            CGSize displaySize, CGSize imageSize, int showTimer = 0, string fromModule = "", bool showDisplayTimer = false, Action action = null,
            bool allowClose = false, bool fillSuperView = false, NSView belowView = null)
            {
            GuidTipController guidController = showTimer == 0 ? guidSpecial : guidNormal;
            guidController.HideTip($"showGuidTip.{fromModule}");
            var titleStyle = new GuidTextStyle() { Text = title };
            var descriptionStyle = new GuidTextStyle() { Text = descripText, TextAlignment = NSTextAlignment.Center };

            // allowClose forces the timer to 0 and adds a close button, so a closable tip stays
            // until it is dismissed instead of timing out.
            guidController.ShowTip(subView, titleStyle, descriptionStyle, imageName, displaySize, imageSize, 6,
                allowClose ? 0 : showTimer, action, null,
                allowClose? GuidTipStyleEnum.LeftWhiteStyle | GuidTipStyleEnum.ShowCloseButton : GuidTipStyleEnum.LeftWhiteStyle,
                showDisplayTimer, fillSuperView, belowView);
            // Returns the chosen controller's view, so callers can position or remove the tip.
            return guidController.View;
        }
        #endregion
    }
}
