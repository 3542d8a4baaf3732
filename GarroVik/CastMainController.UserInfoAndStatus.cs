/*
 * Covers the account and status parts of the cast window. It renders the signed-in user's avatar
 * and a popover card sized to its content, rotates received screen images, and shows alerts when
 * the peer disconnects. It also runs a one-shot 30-second timer that reports a failure when no
 * screen image arrives, and reacts to network, logout, add-on and audio-sync events. Event
 * callbacks that arrive off the main thread re-post themselves there before touching views. The
 * parts share `_device`, `airSocket.User` and the closing flags. `_isWillClose`, set by the
 * disconnect alert, makes a pending receive-image timer do nothing.
 */
using System;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ImageIO;
using AppKit;
using SeldeVia;

namespace GarroVik
{
    public partial class CastMainController : NSWindowController, ICWindow
    {
        #region 内部方法

        /// <summary>
        /// Scales the image by `_screenZoomScale` and draws it rotated onto a new canvas. A null or
        /// empty image returns null. If an exception is thrown, it is logged, and the result is
        /// whatever `newImage` held at that point, possibly null.
        /// </summary>
        private NSImage getRotateImage(NSImage image, ScreenRotationEnum rotation, string fromModule)
        {
            if (image == null || image.Size.IsEmpty)
            {
                return null;
            }

            NSImage newImage = null;
            try
            {
                // Rounds the scaled size to whole numbers. For example, a 100x200 image at zoom 2
                // gives a 200x400 draw rect.
                var drawRect = new CGRect(CGPoint.Empty, new CGSize(image.Size.Width * _screenZoomScale, image.Size.Height * _screenZoomScale)).ToInt();
                var angle = 0f;
                var canvasRect = drawRect;

                // Any rotation not listed, such as plain portrait, keeps angle 0 and a canvas the
                // same size as the draw rect.
                switch (rotation)
                {
                    case ScreenRotationEnum.Landscape:
                        angle = 90;
                        // A quarter turn swaps the canvas dimensions, so the 200x400 draw rect
                        // gets a 400x200 canvas.
                        canvasRect = new CGRect(0, 0, drawRect.Height, drawRect.Width);
                        break;
                    case ScreenRotationEnum.ReversePortrait:
                        // A half turn keeps the canvas size, because width and height stay in
                        // place.
                        angle = -180;
                        break;
                    case ScreenRotationEnum.ReverseLandScape:
                        angle = -90;
                        canvasRect = new CGRect(0, 0, drawRect.Height, drawRect.Width);
                        break;
                }
                newImage = new NSImage(canvasRect.Size);
                // Centres the unrotated draw rect on the canvas so that the rotation about the
                // canvas centre lands it exactly on the canvas. With a 400x200 canvas and a
                // 200x400 rect, X = 200 - 100 = 100 and Y = 100 - 200 = -100. After turning 90°
                // about (200,100), the rect covers 0..400 by 0..200.
                drawRect.X = (canvasRect.X + canvasRect.Width) / 2 - drawRect.Width / 2;
                drawRect.Y = (canvasRect.Y + canvasRect.Height) / 2 - drawRect.Height / 2;

                using (NSAffineTransform transform = new NSAffineTransform())
                {
                    // Moving to the centre, rotating, then moving back makes the turn happen about
                    // the canvas centre instead of the bottom-left origin.
                    transform.Translate(canvasRect.Width / 2, canvasRect.Height / 2);
                    transform.RotateByDegrees(angle);
                    transform.Translate(-1 * canvasRect.Width / 2, -1 * canvasRect.Height / 2);

                    // The transform can only be concatenated once `newImage` is the focused
                    // drawing target. `UnlockFocus` must follow the draw so that later drawing
                    // does not go into this image.
                    newImage.LockFocus();
                    transform.Concat();
                    // An empty source rect draws the whole source image. The Copy operation
                    // replaces canvas pixels rather than blending with them.
                    image.DrawInRect(drawRect, CGRect.Empty, NSCompositingOperation.Copy, 1.0f);
                    newImage.UnlockFocus();
                }

            }
            catch (Exception e)
            {
                Log.Warning(e, nameof(getRotateImage));
            }

            return newImage;
        }

        /// <summary>
        /// Created on first read and cached in `_guidSpecial`, so every caller shares one instance.
        /// </summary>
        private GuidTipController guidSpecial
        {
            get
            {
                if (_guidSpecial == null)
                {
                    _guidSpecial = new GuidTipController();
                }

                return _guidSpecial;
            }
        }

        private GuidTipController guidNormal
        {
            get
            {
                if (_guidNormal == null)
                {
                    _guidNormal = new GuidTipController();
                }

                return _guidNormal;
            }
        }

        /// <summary>
        /// The setter only acts on null: it disposes the cached instance and clears the field, so
        /// the next read builds a fresh one. Assigning a non-null value is ignored.
        /// </summary>
        private GuidTipController guidOptimize
        {
            get
            {
                if (_guidOptimize == null)
                {
                    _guidOptimize = new GuidTipController();
                }

                return _guidOptimize;
            }
            set
            {
                if (value == null)
                {
                    _guidOptimize?.Dispose();
                    _guidOptimize = value;
                }
            }
        }

        #endregion

        #region 关闭窗体
        /// <summary>
        /// Clearing the field after closing makes a second call a no-op.
        /// </summary>
        private void closeShareConnectTip()
        {
            if (_shareConnectTip != null)
            {
                _shareConnectTip.OnCloseWindow(false);
                _shareConnectTip = null;
            }
        }
        #endregion

        #region 提示框


        /// <summary>
        /// 断联提示
        /// </summary>
        private void showUserDisconnectedAlter(bool isCastDevice, AirMsgType msgType, bool closeBySourceLogout = false, bool closeAirService = false, bool allowAlert = true)
        {
            // The flag is raised before anything else so that the receive-image timer, which
            // checks `_isWillClose`, stops reporting failures while the alert is pending.
            _isWillClose = true;
            closeShareConnectTip();

            if (allowAlert)
            {
                var message = "";
                var allowCloseWin = true;
                // For a cast device the window always closes after the alert. For other devices, a
                // user-cancel message (`RtcUserCancelConnect`) leaves the window open.
                if (isCastDevice)
                {
                    message = msgType == AirMsgType.RtcUserDisconnected ? string.Format("Cast_Message_Exit_Content".LocalString(), _device?.DisplayName ?? "") :
                        "Cast_UserCancelConnect_Tip".LocalString();
                }
                else
                {
                    message = msgType == AirMsgType.RtcUserDisconnected ? "Remote_Connect_Support_Cancel".LocalString() :
                        "rs_connect_support_cancel".LocalString();
                    allowCloseWin = msgType != AirMsgType.RtcUserCancelConnect;
                }
                // Resets the flag to match the outcome. When the window stays open, `_isWillClose`
                // returns to false and the timer may fire again.
                _isWillClose = allowCloseWin;
                // 免费领取会员标签
                var allow = AppDelegate.Shares.AllowsGetTrial;
                // The trial caption is passed only when `AllowsGetTrial` is set. Otherwise an
                // empty string is passed in its place.
                var alertController = new AlertController(Common.GetApplicationName(), "Common_OK".LocalString(), "",
                    allow ? "Cast_FreeReceviceMember_Text".LocalString() : "", message)
                {
                    Action = code =>
                        {
                            // Both the OK button and the trial button close the window when
                            // `allowCloseWin` is set. The trial button additionally opens the
                            // trial web page and records an analytics event. Any other code does
                            // nothing.
                            if (code == AlertController.DefaultButtonCode)
                            {
                                if (allowCloseWin)
                                {
                                    CloseWindow(false, closeAirService, false, closeBySourceLogout);
                                }
                            }
                            else if (code == AlertController.OtherButtonCode)
                            {
                                AirHelper.GoWebGetTrial(AirPayFromType.Applytrial, 10);
                                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickCancelCastFreeReceive);

                                if (allowCloseWin)
                                {
                                    CloseWindow(false, closeAirService, false, closeBySourceLogout);
                                }
                            }
                        },
                    Configuration = (code, title) =>
                    {
                        // Supplies the custom icon button only for the trial button's code. Every
                        // other code gets null.
                        if (code == AlertController.OtherButtonCode)
                        {
                            return getFreeReceviceMemberButton(title);
                        }
                        return null;
                    }
                };
                ShowAlert(alertController);
                // Starts the alert's auto-close countdown using the configured `AutoCloseTimes`.
                alertController.StartAutoClose(AirConfig.Shares.AutoCloseTimes);
            }
            else
            {
                // With alerts suppressed, the window closes at once using the same arguments the
                // OK button would use.
                CloseWindow(false, closeAirService, false, closeBySourceLogout);
            }
        }

        private NSButton getFreeReceviceMemberButton(string title)
        {
            // Borderless button with the premium icon on the left of the title, pinned to the left
            // and bottom margins when resized.
            var btn = new NSButton
            {
                ImagePosition = NSCellImagePosition.ImageLeft,
                Bordered = false,
                Image = NSImage_Extension.LocalImage("ic_free_premium.tiff"),
                Title = title,
                AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin,
                FocusRingType = NSFocusRingType.None
            };
            btn.SizeToFit();
            // Replaces the fitted width with the title width plus 30 to leave room for the icon,
            // and fixes the height at 25. A 120-wide title gives a 150x25 button.
            btn.SetFrameSize(new CGSize(btn.AttributedTitle.Size.Width + 30, 25));
            btn.SetTextColor(ThemeColor.BlueColor);
            return btn;
        }

        #endregion


        #region 用户信息

        /// <summary>
        /// Builds "prefix: tier". Control and AirPlay together give the enterprise title, and
        /// AirPlay alone gives the ultimate title. Any other feature mix leaves only the prefix. No
        /// space follows the colon when the UI language contains "zh".
        /// </summary>
        private void setlblUserAcctType(CastFeatureTypeEnum feature, nfloat maxWidth)
        {
            var text = "footer.go_premium".LocalString() + "Common_colon".LocalString() + (AirConfig.Shares.CurrentUILanguage.Contains("zh") ? "" : " ");
            if ((feature & CastFeatureTypeEnum.Control) == CastFeatureTypeEnum.Control && (feature & CastFeatureTypeEnum.AirPlay) == CastFeatureTypeEnum.AirPlay)
            {
                text += "cast_pricing_title_enterprise".LocalString();
            }
            else if ((feature & CastFeatureTypeEnum.AirPlay) == CastFeatureTypeEnum.AirPlay)
            {
                text += "cast_pay_pricing_title_ultimate".LocalString();
            }
            lblUserAcctType.SetAttribute(text, ThemeColor.GrayTextColor, ThemeFont.SystemFontRegular, NSLineBreakMode.ByWordWrapping, 0, NSTextAlignment.Center);
            // Text is measured at `maxWidth - 20`, capped at 100 high, and only the measured
            // height is used. With `maxWidth` 236 the label becomes 216 wide.
            var bounds = lblUserAcctType.TextBounds(maxWidth - 20, 100);
            lblUserAcctType.SetFrameSize(new CGSize(maxWidth - 20, bounds.Height));
        }

        /// <summary>
        /// A non-empty `replaceText` selects the overload that styles that part in bold and a
        /// darker colour. Otherwise the whole text uses the plain silver style. Sizing follows the
        /// same `maxWidth - 20` rule as the account-type label.
        /// </summary>
        private void setlblUserState(string text, string replaceText, nfloat maxWidth)
        {
            if (replaceText.IsNotEmpty())
            {
                lblUserState.SetAttribute(text, ThemeColor.SilverColor, ThemeFont.SystemFontRegular,
                    replaceText, ThemeColor.SmokeBlackColor, ThemeFont.BoldSystemFontOfSize(_cntNormalFontSize),
                    NSLineBreakMode.ByWordWrapping, 4, NSTextAlignment.Center);
            }
            else
            {
                lblUserState.SetAttribute(text, ThemeColor.SilverColor, ThemeFont.SystemFontRegular,
                    NSLineBreakMode.ByWordWrapping, 4, NSTextAlignment.Center);
            }
            var bounds = lblUserState.TextBounds(maxWidth - 20, 100);
            lblUserState.SetFrameSize(new CGSize(maxWidth - 20, bounds.Height));
        }


        /// <summary>
        /// True only when a device exists and its mirror object reports accessibility on. An iOS
        /// device also needs a connected Bluetooth device. Every other platform returns false.
        /// </summary>
        private bool isUseControl
        {
            get
            {
                var isUseControl = false;
                if (_device != null)
                {
                    if (_device.IsiOS() && _device.BluetoothDevice != null && _device.BluetoothDevice.IsConnected)
                    {
                        isUseControl = _device.MirrorObject.IsAccessibilityOn;
                    }
                    else if (_device.IsAndroid())
                    {
                        isUseControl = _device.MirrorObject.IsAccessibilityOn;
                    }
                }

                return isUseControl;
            }
        }

        /// <summary>
        /// Always refreshes the avatar and toolbar. When `refreshviewUser` is true, it also
        /// rebuilds the user popover in three steps: it sets visibility and texts, sums the content
        /// height to size `viewUser`, then stacks the visible controls downward from the icon. Any
        /// exception is logged and leaves the views as far as they got.
        /// </summary>
        private void refreshUserInfo(bool refreshviewUser = true)
        {
            try
            {
                var isLogin = !airSocket.User.IsEmpty;
                var isVip = airSocket.User?.IsVip ?? false;
                // The lifted comparison is false when `User` is null, so a missing user never
                // shows the account-type label.
                var isCastAcct = airSocket.User?.FeatureType > CastFeatureTypeEnum.Formal;

                refreshUserImage();
                resetToolButtons(isVip, isUseControl);

                imgPerson.ToolTip = isLogin ? "" : "Common_signin".LocalString();

                if (refreshviewUser)
                {
                    var frame = CGRect.Empty;
                    nfloat height = 0;
                    // Fixed card width. Spacing 54 is extra height added to the card, 4 is the gap
                    // between stacked rows, and 10 is the larger section gap.
                    var vwWidth = (nfloat)236;
                    var spacing = (nfloat)54;
                    var spacing2 = (nfloat)4;
                    var spacing3 = (nfloat)10;

                    lblMail.ToolTip = "";
                    lblUserName.ToolTip = "";

                    lblMail.Hidden = !isLogin;
                    // Provisional. For signed-in users this is re-evaluated after the
                    // remaining-day count is known.
                    lblUserState.Hidden = isLogin;
                    btnLogout.Hidden = !isLogin;
                    imgUserPrivilege.Hidden = !isVip;
                    lblUserAcctType.Hidden = !isCastAcct;
                    imgUserPrivilege.ToolTip = isLogin ? "Vip" : "";
                    btnGetTrialForPopoverUser.Hidden = !AppDelegate.Shares.AllowsGetTrial;

                    // Centres the icon horizontally and places the badge at the icon's right edge,
                    // overhanging it by 4.
                    imgUserIcon.SetFrameOrigin(new CGPoint((vwWidth - imgUserIcon.Frame.Width) / 2, imgUserIcon.Frame.Y).ToInt());
                    imgUserPrivilege.SetFrameOrigin(new CGPoint(imgUserIcon.Frame.Right - imgUserPrivilege.Frame.Width + spacing2, imgUserPrivilege.Frame.Y));

                    if (isLogin)
                    {
                        lblUserName.StringValue = airSocket.User.Name.IsEmpty() ? airSocket.User.NickName : airSocket.User.Name;
                        // A tooltip repeats the text only when it is wider than the label and so
                        // gets cut off.
                        if (lblUserName.AttributedStringValue.Size.Width > lblUserName.Frame.Width)
                        {
                            lblUserName.ToolTip = lblUserName.StringValue;
                        }

                        lblMail.StringValue = airSocket.User.Account;
                        if (lblMail.AttributedStringValue.Size.Width > lblMail.Frame.Width)
                        {
                            lblMail.ToolTip = lblMail.StringValue;
                        }

                        // Remaining days are shown only while some days remain and the plan is not
                        // recurring.
                        lblUserState.Hidden = airSocket.User.Left_Day <= 0 || airSocket.User.IsRecurring;

                        // Base height for a signed-in user: icon, gap 10, name, gap 4, mail. For
                        // example, 64 + 10 + 20 + 4 + 16 = 114.
                        height = imgUserIcon.Frame.Height + spacing3 + lblUserName.Frame.Height + spacing2 + lblMail.Frame.Height;
                        if (airSocket.User.IsVip)
                        {
                            // VIP users get the tier label. Non-recurring plans also get the day
                            // count, with the number in bold.
                            setlblUserAcctType(airSocket.User.FeatureType, vwWidth);

                            if (!airSocket.User.IsRecurring)
                            {
                                setlblUserState("Premium_Available_Days".LocalString(), airSocket.User.Left_Day.ToString(), vwWidth);
                            }

                            if (airSocket.User.IsRecurring)
                            {
                                // A recurring plan gets the account-management button. A
                                // non-recurring plan gets the renew button, so only one button
                                // style applies.
                                setbtnLogin("Cast_Account_Manage".LocalString(), 4, ThemeColor.BlackTextColor, vwWidth, "btn_whitebg.png");
                            }
                            else
                            {
                                setbtnLogin("Common_Renew".LocalString(), 1, ThemeColor.WhiteColor, vwWidth, "bg_round.png");
                            }

                            // A hidden state label adds nothing. Otherwise its height plus 4 is
                            // added, alongside the tier label height and the closing gap of 10.
                            height += spacing2 + (lblUserState.Hidden ? 0 : lblUserState.Frame.Height + spacing2) + lblUserAcctType.Frame.Height + spacing3;
                        }
                        else
                        {
                            // Non-VIP users only get the upgrade button and a closing gap. The
                            // tier label's visibility still follows `isCastAcct`.
                            setbtnLogin("Transfer_Upgrade_Button".LocalString(), 2, ThemeColor.WhiteColor, vwWidth, "bg_round.png");
                            height += spacing3;
                        }
                    }
                    else
                    {
                        // The signed-out card shows a sign-in button, a placeholder name and a
                        // hint text in place of mail and account details.
                        setbtnLogin("Common_signin".LocalString(), 0, ThemeColor.WhiteColor, vwWidth, "bg_round.png");

                        lblUserName.StringValue = "Common_UnLogin".LocalString();
                        setlblUserState("Common_UnLogin_Tips".LocalString(), "", vwWidth);

                        height = imgUserIcon.Frame.Height + spacing3 + lblUserName.Frame.Height + spacing2 + lblUserState.Frame.Height + spacing3;
                    }

                    // 添加免费领取按钮
                    height += AppDelegate.Shares.AllowsGetTrial ? btnGetTrialForPopoverUser.Frame.Height + spacing2 : 0;

                    //重新设置用户视图大小
                    frame = new CGRect(0, 0, vwWidth, height + spacing);
                    // Sets the card size. Controls are then placed from the icon's Y downward:
                    // each one goes 4 below the previous control's bottom, and hidden ones are
                    // skipped so no gap is left.
                    viewUser.Frame = frame;

                    var lastY = imgUserIcon.Frame.Y;
                    var temFrame = lblUserName.Frame;
                    // With the icon at Y 150 and a name 20 high, the name's Y becomes 150 - 20 - 4
                    // = 126. The X value centres it in the 236-wide card.
                    lblUserName.Frame = new CGRect((vwWidth - temFrame.Width) / 2, lastY - temFrame.Height - spacing2, temFrame.Width, temFrame.Height).ToInt();
                    lastY = lblUserName.Frame.Y;

                    if (!lblMail.Hidden)
                    {
                        temFrame = lblMail.Frame;
                        lblMail.Frame = new CGRect((vwWidth - temFrame.Width) / 2, lastY - temFrame.Height - spacing2, temFrame.Width, temFrame.Height).ToInt();
                        lastY = lblMail.Frame.Y;
                    }

                    if (!lblUserAcctType.Hidden)
                    {
                        temFrame = lblUserAcctType.Frame;
                        lblUserAcctType.Frame = new CGRect((vwWidth - temFrame.Width) / 2, lastY - temFrame.Height - spacing2, temFrame.Width, temFrame.Height).ToInt();
                        lastY = lblUserAcctType.Frame.Y;
                    }

                    if (!lblUserState.Hidden)
                    {
                        temFrame = lblUserState.Frame;
                        lblUserState.Frame = new CGRect((vwWidth - temFrame.Width) / 2, lastY - temFrame.Height - spacing2, temFrame.Width, temFrame.Height).ToInt();
                        lastY = lblUserState.Frame.Y;
                    }

                    // The trial button is always last, so `lastY` is not advanced after it.
                    if (AppDelegate.Shares.AllowsGetTrial)
                    {
                        temFrame = btnGetTrialForPopoverUser.Frame;
                        btnGetTrialForPopoverUser.Frame = new CGRect((vwWidth - temFrame.Width) / 2, lastY - temFrame.Height - spacing2, temFrame.Width, temFrame.Height).ToInt();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so a half-updated card can remain.
                Log.Warning(e.ToString(), "MCController.loadPersonImage");
            }
        }


        private void setbtnGetTrialForPopoverUser()
        {
            // Sets the trial caption, shrinks the button to fit it and colours it as a link.
            var btn = btnGetTrialForPopoverUser;
            btn.Title = "Cast_FreeReceviceMember_Text".LocalString();
            btn.SizeToFit();
            btn.SetTextColor(ThemeColor.LinkUrlColor);
        }

        /// <summary>
        /// Picks the local placeholder pair (gray when signed out). When signed in, it loads the
        /// user's picture twice so that the toolbar and popover copies can each be composed at
        /// their own size.
        /// </summary>
        private void refreshUserImage()
        {

            try
            {
                var isLogin = !airSocket.User.IsEmpty;
                var headImg = isLogin ? NSImage_Extension.LocalImage("ic_cast_user.png") : NSImage_Extension.LocalImage("ic_cast_user_gray.png");
                var viewHeadImg = isLogin ? NSImage_Extension.LocalImage("ic_cast_user_big.png") : NSImage_Extension.LocalImage("ic_cast_user_gray_big.png");

                NSImage personImage = null;
                NSImage userIcon = null;

                if (isLogin)
                {
                    personImage = NSImage_Extension.GetNSImage(airSocket.User.PersonImageFile, false);
                    userIcon = NSImage_Extension.GetNSImage(airSocket.User.PersonImageFile, false);
                    // An invalid picture becomes null so that the placeholder is used below.
                    if (personImage.IsValid())
                    {
                        personImage = getPersonImage(personImage, "pic_head_bg.tiff", imgPerson.Frame.Size);
                    }
                    else
                    {
                        personImage = null;
                    }
                    if (userIcon.IsValid())
                    {
                        userIcon = getPersonImage(userIcon, "pic_popup_head_bg.tiff", imgUserIcon.Frame.Size);
                    }
                    else
                    {
                        userIcon = null;
                    }
                }

                imgPerson.Image = personImage ?? headImg;
                imgUserIcon.Image = userIcon ?? viewHeadImg;
            }
            catch (Exception e)
            {
                Log.Warning(e, nameof(refreshUserImage));
            }
        }


        #endregion

        #region 返回login

        /// <summary>
        /// Draws the avatar stretched to `size`, then the frame image `bgImageName` over it at the
        /// same size. The frame's transparent parts let the avatar show through. On an exception,
        /// the image created so far is returned.
        /// </summary>
        private NSImage getPersonImage(NSImage image, string bgImageName, CGSize size)
        {
            NSImage newImage = null;
            try
            {
                var borderImage = NSImage_Extension.LocalImage(bgImageName);
                newImage = new NSImage(size);

                newImage.LockFocus();

                var context = NSGraphicsContext.CurrentContext;
                if (context != null)
                {
                    // Medium interpolation and antialiasing smooth the downscaled avatar.
                    context.ImageInterpolation = NSImageInterpolation.Medium;
                    context.ShouldAntialias = true;
                }

                image.DrawInRect(new CGRect(CGPoint.Empty, size), new CGRect(0, 0, image.Size.Width, image.Size.Height), NSCompositingOperation.SourceOver, 1.0f);

                borderImage.DrawInRect(new CGRect(CGPoint.Empty, size), new CGRect(0, 0, borderImage.Size.Width, borderImage.Size.Height), NSCompositingOperation.SourceOver, 1.0f);

                newImage.UnlockFocus();
                // The frame image is disposed once drawn, because it is loaded fresh on every
                // call.
                borderImage.DisposeEx();
            }
            catch (Exception e)
            {
                Log.Warning(e, nameof(getPersonImage));
            }

            return newImage;
        }


        #endregion


        #region 截图界面
        /// <summary>
        /// 添加设备到截屏界面
        /// </summary>
        private void addDeviceToFullscreen(AirDevice device)
        {
            // Nothing happens without a device or a device data source.
            if (device == null || _dsCastDevices == null)
            {
                return;
            }

            // Adds only devices not already present. Duplicates leave the table untouched.
            var exists = _dsCastDevices.Items.Exists(aa => aa.Equals(device, false));
            if (exists == false)
            {
                _dsCastDevices.Items.Add(device);

                // The table reloads on the main thread. The new device is appended at the end, so
                // the previously selected row index still points to the same item and is
                // reselected. -1 means nothing was selected.
                tbvDevices.InvokeOnMainThread(() =>
                {
                    var selectedRow = tbvDevices.SelectedRow;
                    tbvDevices.ReloadData();

                    if (selectedRow != -1)
                    {
                        tbvDevices.SelectRow(selectedRow, false);
                    }
                });
            }
        }

        private void updatetbvDevice(AirDevice device)
        {
        }

        #endregion

        #region 视图自动关闭（等待箭头动画）
        private void addviewAuth(NSView sView, bool resetSize = false)
        {
            // The waiting view takes the host's frame, shows the waiting text and the animated
            // connecting image, and is centred.
            sView.AddSubview(viewAuth);
            viewAuth.Frame = sView.Frame;

            var text = "Common_cast_waiting_confirm".LocalString();
            lblAuthTip.SetAttribute(4, text,
                ThemeColor.BlackTextColor, NSTextAlignment.Center, ThemeFont.SystemFontOfSize(_cntPageTitleFontSize));

            var img = NSImage_Extension.LocalGifImage("gif_connect_2.gif", true);
            imgAuth.Image = img;
            imgAuth.Animates = true;
            viewAuth.ToCenter();
        }

        private void removeviewAuth()
        {
            // Hops to the main thread synchronously before touching views. The animation is
            // stopped before the view is detached.
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(removeviewAuth);
                return;
            }
            imgAuth.Animates = false;
            viewAuth.RemoveFromSuperview();
        }
        #endregion

        #region 停止分享
        private void setbtnStopShareDesktop()
        {
            // Applies the red style, then centres the button horizontally in its superview while
            // keeping its Y.
            var btn = btnStopShareDesktop.ToObject<tbButton>();

            btn.ToRedStyle("Cast_PCcast_Stop_Btn".LocalString(), 30, 0, 76, 136);
            var superFrame = btn.Superview.Frame;
            var btnFrame = btn.Frame;
            btn.Frame = new CGRect((superFrame.Width - btnFrame.Width) / 2, btnFrame.Y, btnFrame.Width, btnFrame.Height).ToInt();
        }

        #endregion

        #region 获取设备分享码

        private bool shareCodeIsEmpty()
        {
            // Treats both an empty field and the `_cntEmptyShareCode` placeholder as "no code
            // yet".
            return txtQrCode.StringValue.IsEmpty() || txtQrCode.StringValue.Compare(_cntEmptyShareCode);
        }

        #endregion

        #region 网络状态
        /// <summary>
        /// 网络连接通知
        /// </summary>
        private void networkConnected(string fromModule)
        {
            // Re-posts itself asynchronously when called from another thread, then hides the
            // special guide, resets the refresh-failure label and requests a share code only if
            // none is shown.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    networkConnected(fromModule);
                });
                return;
            }

            hideSpecialGuid(fromModule);
            setlblRefreshQrCodeFail(true);

            if (shareCodeIsEmpty())
            {
                getShareCode();
            }
        }

        /// <summary>
        /// 设备网络断开通知
        /// </summary>
        private void networkDisconnected()
        {
            if (!NSThread.IsMain)
            {
                // Re-invokes on the main thread synchronously. The screenshot view gets a guide
                // message. Other views reveal the QR refresh-failure label with the same text.
                lblRefreshQrCodeFail.InvokeOnMainThread(networkDisconnected);
                return;
            }

            if (currentView == viewScreenshot)
            {
                showGuidInfo("Common_Network_disconnection".LocalString(), 3, _device?.IsPC() ?? false);
            }
            else
            {
                lblRefreshQrCodeFail.Hidden = false;
                setlblRefreshQrCodeFailStringValue("Common_Network_disconnection".LocalString());
            }
        }
        #endregion

        #region 截屏接收超时定时器
        /// <summary>
        /// 关闭截屏接收定时器
        /// </summary>
        private void stopReceiveImageTimer()
        {
            // This is the only place the timer is invalidated. A running timer must be stopped
            // here before `startReceiveImageTimer` replaces the field, or the old one still fires.
            if (_tmrReceiveImage != null)
            {
                _tmrReceiveImage.Invalidate();
                _tmrReceiveImage = null;
            }
        }

        /// <summary>
        /// 开启截屏接收定时器，30s未接收到图片，断联提示
        /// </summary>
        private void startReceiveImageTimer()
        {
            // One-shot timer that fires after 30 seconds. It reports a failure unless the window
            // is closing or closed, or the device is gone.
            _tmrReceiveImage = NSTimer.CreateScheduledTimer(30, obj =>
            {
                if (_isWillClose || _isClosedWindow || _device == null)
                {
                    return;
                }

                // USB playback reports `usbPlayFailed`, and for iOS also calls
                // `tbCaptureSetting.ShellTccutilResetCamera` with the app SKU. Every other
                // connection reports the generic failure.
                if (_device.IsUsbPlay)
                {
                    SetFail(AirConnectError.usbPlayFailed, AirMsgType.RtcCantRecvImage, true, true);
                    if (_device.IsiOS())
                    {
                        tbCaptureSetting.ShellTccutilResetCamera(Common.GetAppSKU());
                    }
                }
                else
                {
                    SetFail(AirConnectError.fail, AirMsgType.RtcCantRecvImage, true, true);
                }
            });
        }

        #endregion

        #region 设备端登出处理
        private void sourceLogoutCallback(AirEventArgs e, string fromModule)
        {

            // Runs on the main thread. It acts only for a free user on a WAN cast device: it
            // disconnects, then shows the disconnect alert with source-logout and service-close
            // both set.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    sourceLogoutCallback(e, fromModule);
                });
                return;
            }
            var isFree = airSocket.User.IsFree;
            if (_device != null && _device.IsWAN() && isFree && _device.IsCastDevice)
            {
                disConnectDevice(false, 0, true);
                showUserDisconnectedAlter(_device.IsCastDevice, AirMsgType.RtcUserDisconnected, true, true, true);
            }
        }

        #endregion

        #region Addon状态处理
        private void addonStatusCallback(AirEventArgs e, string fromModule)
        {
            // Runs on the main thread and only once control has been tried. The payload's code is
            // recorded before the range check, so codes outside 0..4 are still logged but
            // otherwise ignored.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    addonStatusCallback(e, fromModule);
                });
                return;
            }

            if (e.Value != null && _device.MirrorObject.HasTriedControl)
            {
                var json = e.Value.ToObject<JsonObject>();
                var code = (AddonStatusEnum)json.GetInt("code");
                var gestureMode = json.GetInt("gesture_mode");

                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.AddOnControlState, ((int)code).ToString());
                hideCtrlGuid();

                if ((int)code < 0 || (int)code > 4)
                {
                    return;
                }

                var accepted = code == AddonStatusEnum.Accept;
                // Gestures are enabled only on Accept. Any other code sends a failure log of 1000
                // plus the code, so code 2 sends 1002.
                screenshotView.AllowGestures = accepted;
                if (!accepted)
                {
                    if (_device.MirrorObject.HasTriedControl)
                    {
                        _device.MirrorObject.SendControlLog(ControlStatusEnum.Fail, 1000 + (int)code);
                    }
                }
                // Gesture support is set only when `gesture_mode` is exactly 1.
                _device.MirrorObject.IsSupportGesture = gestureMode == 1;

                switch (code)
                {
                    // The install and authorization cases switch control off and show a hint only
                    // when `isUseControl` holds. Accept always enables control, and Refused always
                    // shows its notice.
                    case AddonStatusEnum.NotInstall:
                    {
                        if (isUseControl)
                        {
                            setControlStatus(false, true);
                            showNotInstallPlugins();
                        }

                        break;
                    }
                    case AddonStatusEnum.NeedUpdate:
                    {
                        if (isUseControl)
                        {
                            setControlStatus(false, true);
                            showNoAuthorizeAuxiliary();
                        }

                        break;
                    }
                    case AddonStatusEnum.NoAuthorizeAuxiliary:
                    {
                        if (isUseControl)
                        {
                            setControlStatus(false, true);
                            showNoAuthorizeAuxiliary();
                        }

                        break;
                    }
                    case AddonStatusEnum.Accept:
                    {
                        initBThDevice(new BluetoothDevice());
                        setControlStatus(true, true);
                        showGuidInfo("ad_biz_permission_remotecontrol_normal_title".LocalString(), 3, false);
                        break;
                    }
                    case AddonStatusEnum.Refused:
                    {
                        showAddonRefuse();
                        break;
                    }
                }
            }
        }
        #endregion
        #region Addon错误处理

        /// <summary>
        /// Addon错误处理
        /// </summary>
        private void addonErrorCallback(AirEventArgs e, string fromModule)
        {
            // Runs on the main thread once control has been tried. Every error code is recorded,
            // but only the two listed codes show an error toast, each with its own message. The
            // fifth `showGuidError` argument is true only for `NeedPermissions`.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    addonErrorCallback(e, fromModule);
                });
                return;
            }

            if (e.Value != null && _device.MirrorObject.HasTriedControl)
            {
                var code = (AddonErrorEnum)e.Value.ToObject<int>();
                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.AddOnError, ((int)code).ToString());
                hideCtrlGuid();

                switch (code)
                {
                    case AddonErrorEnum.NotSupportIme:
                        showGuidError("Cast_AddonVersionLow_Tip".LocalString(), "pic_toast_error.png", 5, false, null, false, false);
                        break;
                    case AddonErrorEnum.NeedPermissions:
                        showGuidError("Cast_Addon_Nosupport_Keyboard".LocalString(), "pic_toast_error.png", 5, false, null, true, false);
                        break;
                    default:
                        break;
                }
            }
        }


        #endregion

        #region 音视频同步状态

        /// <summary>
        /// Ignored unless the connection status is `Connected`. Code 1 shows a sync-failure alert,
        /// and every other code is dropped.
        /// </summary>
        private void setMicrophoneStatusCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setMicrophoneStatusCallback(e, fromModule);
                });
                return;
            }

            if (_connectStatus != StatusEnum.Connected)
            {
                Log.Information("ice connected is stoped, {0}", _device?.Info ?? "");
                return;
            }

            if (e.Value != null)
            {
                var code = e.Value.ToObject<int>();
                switch (code)
                {
                    case 1:
                        showOkAlert("Cast_Sync_Fail".LocalString());
                        break;
                }
            }
        }

        /// <summary>
        /// Ignored unless connected. Codes -1, -2 and -3 map to specific messages. Any other code,
        /// including 0, shows the generic sync failure as a guide message.
        /// </summary>
        private void setSpeakerStatusCallback(AirEventArgs e, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setSpeakerStatusCallback(e, fromModule);
                });
                return;
            }

            if (_connectStatus != StatusEnum.Connected)
            {
                Log.Information("ice connected is stoped, {0}", _device?.Info ?? "");
                return;
            }

            if (e.Value != null)
            {
                var code = e.Value.ToObject<int>();
                string message;
                switch (code)
                {
                    case -1:
                        message = "Microphone_Other_Device_Disabled".LocalString();
                        break;
                    case -2:
                        message = "common_microphone_sync_without_hardware".LocalString();
                        break;
                    case -3:
                        message = "common_microphone_sync_unsupport".LocalString();
                        break;
                    default:
                        message = "Cast_Sync_Fail".LocalString();
                        break;
                }

                showGuidInfo(message, 3, _device?.IsPC() ?? false);
            }
        }
        #endregion

    }
}
