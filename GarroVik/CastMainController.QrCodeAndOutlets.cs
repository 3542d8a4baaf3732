/*
 * Drives part of the cast main window: the share code and its QR image, the AirPlay status line,
 * screen rotation, the exit-control tip, the trial popover, and the window's ICWindow members and
 * outlets. The QR flow runs getShareCode, then airSocket.RefreshShareCode when a new code is
 * needed, then setShareCode, which uses the cached QR image or calls getQrCodeImageThread, and
 * each path ends in setimgQrCode. setprgGetQrCode shows the spinner while a code is requested, and
 * setimgQrCode hides it again. Most UI setters can be called from any thread, because each
 * re-invokes itself on the main thread before touching views.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using Serilog;
using SeldeVia;
using CoreAnimation;
using System.Text;
using System.Web;
using System.Timers;
using System.Runtime.CompilerServices;
using ObjCRuntime;

namespace GarroVik
{
	public partial class CastMainController : NSWindowController, ICWindow
	{
        #region Methods

        /// <summary>
        /// Sets the AirPlay status text and icon, then lays them out centred in viewAirPlay. Pass
        /// isInitial once to style the text view and wire its link handler before the first status
        /// is shown.
        /// </summary>
        void settxtAirPlayService(CastPlayStateEnum airPlayStatus, bool isInitial = false)
        {
            // Off the main thread the call is repeated through the text view's InvokeOnMainThread,
            // which waits for the UI work, unlike the BeginInvokeOnMainThread used by the other
            // setters here.
            if (!NSThread.IsMain)
            {
                txtAirPlayService.InvokeOnMainThread(delegate
                {
                    settxtAirPlayService(airPlayStatus, isInitial);
                });
                return;
            }

            if (isInitial)
            {
                txtAirPlayService.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
                txtAirPlayService.BackgroundColor = ThemeColor.ControlColor;
                txtAirPlayService.TextColor = ThemeColor.SmokeBlackColor;
                txtAirPlayService.AutomaticDataDetectionEnabled = true;
                txtAirPlayService.SetParagraphStyle(4.0f, NSTextAlignment.Center, null, null, _cntNormalFontSize, true);

                // The delegate raises CustomLinkAction for links in the attributed text. Only a
                // link whose key is "link" logs the click and opens settings page 2 over this
                // window.
                var textViewDelegate = new TBTextViewDelegate(txtAirPlayService);
                textViewDelegate.CustomLinkAction += delegate (object sender, CustomLinkActionEventArgs e)
                {
                    if (e.CellNode.Key.Compare("link"))
                    {
                        TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickAirPlaySerivce);
                        AppDelegate.Shares.ShowSetting(2, Window);
                    }
                };

                // The helper image is taken out of the view tree during initial setup, so a later
                // initial call has nothing left to remove.
                imgAirPlayHelper.RemoveFromSuperview();
            }

            // Mirroring maps to the open text and Abnormal to the abnormal text. Every other
            // state, including any future enum value, falls through to the closed text.
            string airPlayStatusText = "";
            if (airPlayStatus == CastPlayStateEnum.Mirroring)
            {
                airPlayStatusText = "Cast_AirPlayStatus_Open";
            }
            else if (airPlayStatus == CastPlayStateEnum.Abnormal)
            {
                airPlayStatusText = "Cast_AirPlayStatus_Abnormal";
            }
            else
            {
                airPlayStatusText = "Cast_AirPlayStatus_Close";
            }

            // Makes sure a TBTextViewDelegate is attached before the attributed text is built, for
            // the case where setup with isInitial was skipped.
            if (txtAirPlayService.Delegate?.ToObject<TBTextViewDelegate>() == null)
            {
                new TBTextViewDelegate(txtAirPlayService);
            }

            // The key is localised first, so the text shown follows the current UI language.
            txtAirPlayService.CreateAttributes(airPlayStatusText.LocalString(), 0);

            if (airPlayStatus == CastPlayStateEnum.Mirroring)
            {
                imgAirPlayService.Image = NSImage.LocalImage("cast_airplaystatus_open.tiff");
            }
            else if (airPlayStatus == CastPlayStateEnum.Abnormal)
            {
                imgAirPlayService.Image = NSImage.LocalImage("cast_airplaystatus_abnormal.tiff");
            }
            else
            {
                imgAirPlayService.Image = NSImage.LocalImage("cast_airplaystatus_close.tiff");
            }

            var textView = txtAirPlayService.ToObject<tbTextView>();
            // The text view sits in a clip view inside a scroll view, so the scroll view is two
            // superviews up. The as cast gives null if that nesting changes.
            var scrollView = txtAirPlayService.Superview.Superview as NSScrollView;

            // Measured first with no width limit. If the single line would be wider than the panel
            // minus 100, it is measured again wrapped to that width. For example, in a 400-wide
            // panel a 350-wide line wraps at 300.
            var size = textView.GetContentSize(tbTextView.FLT_MAX);
            var frame = viewAirPlay.Frame;
            if (size.Width > frame.Width - 100)
            {
                size = textView.GetContentSize(frame.Width - 100);
            }

            textView.AllowsDrawInsertionPoint = false;

            // Six extra points of width are added to the scroll view beyond the measured text
            // width. It is then centred horizontally at y = 20.
            scrollView.SetFrameSize(new CGSize(size.Width + 6, size.Height).ToInt());
            textView.FitHeight();
            scrollView.SetFrameOrigin(new CGPoint((frame.Width - size.Width) / 2, 20).ToInt());

            frame = scrollView.Frame;
            // The icon's right edge meets the scroll view's left edge, and the icon is centred on
            // the scroll view's vertical midpoint.
            var imgFrameOrigin = new CGPoint(frame.Left - imgAirPlayService.Frame.Width, frame.Y + (frame.Height - imgAirPlayService.Frame.Height) / 2);
            imgAirPlayService.SetFrameOrigin(imgFrameOrigin.ToInt());
        }

        /// <summary>
        /// Shows a share code as three groups, for example "123456789" becomes "123-456-789". An
        /// empty code shows "--- --- ---" in green with the failure picture.
        /// </summary>
        void setShareCode(string shareCode)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    setShareCode(shareCode);
                });
                return;
            }

            // A non-empty code must have at least nine characters, or Substring throws. Characters
            // after the ninth are not shown.
            string formatCode = shareCode.IsEmpty() ? "--- --- ---" : string.Format("{0}-{1}-{2}", shareCode.Substring(0, 3), shareCode.Substring(3, 3), shareCode.Substring(6, 3));

            if (shareCode.IsEmpty())
            {
                txtQrCode.TextColor = ThemeColor.GreenColor;
                txtPopupQC.TextColor = ThemeColor.GreenColor;
            }
            else
            {
                txtQrCode.TextColor = ThemeColor.BlackTextColor;
                txtPopupQC.TextColor = ThemeColor.BlackTextColor;
            }

            settxtQrCode(formatCode);
            txtPopupQC.StringValue = formatCode;

            if (shareCode.IsEmpty())
            {
                imgQrCode.Image = NSImage.LocalImage("pic_code_failed.png");
                imgPopupQC.Image = NSImage.LocalImage("pic_code_failed.png");
                return;
            }

            // A valid image in AirConfig.Shares.QRCodeImage is reused as it is, and is not rebuilt
            // from shareCode. Only when the cache is invalid is a new image made on a worker
            // thread.
            if (AirConfig.Shares.QRCodeImage.Invalid())
            {
                getQrCodeImageThread(shareCode, null);
            }
            else
            {
                setimgQrCode(true, AirConfig.Shares.QRCodeImage);
            }
        }

        /// <summary>
        /// Builds the QR image for code on a named ThreadManager thread. Action is passed to
        /// ThreadManager.Start with the work. Every branch, including an exception, ends in
        /// setimgQrCode, so the spinner is always stopped.
        /// </summary>
        void getQrCodeImageThread(string code, Action action)
        {
            ThreadManager.Shares.Start("getQrCode", () =>
            {
                try
                {
                    string codeStr = string.Format("garrovikCast-code={0}", code);

                    // On systems older than macOS 10.11 the image is downloaded. The requested
                    // size doubles on HD screens (416 instead of 208, margin 12 instead of 6). The
                    // call passes a 15 that is most likely a timeout.
                    if (Common.IsLessMacOS10x11())
                    {
                        int height = Window.Screen.IsHD() ? 416 : 208;
                        int margin = Window.Screen.IsHD() ? 12 : 6;
                        string url = string.Format(AirSetting.UrlGetQRCode, height, margin, codeStr);

                        var value = WebHelper.Shares.GetString(url, 15, false, "", 1, false, false, true);

                        if (value != null)
                        {
                            // The returned bytes are turned into an NSImage. An image that fails
                            // the Invalid check is passed on with state false, so the failure
                            // picture replaces it.
                            NSImage image = new NSImage(value.Value.ToObject<NSData>());
                            if (!image.Invalid())
                            {
                                setimgQrCode(true, image);
                            }
                            else
                            {
                                setimgQrCode(false, image);
                            }
                        }
                        else
                        {
                            setimgQrCode(false, null);
                        }
                    }
                    else
                    {
                        // On newer systems the image is made locally at 312 by 312. Only this path
                        // stores the result in the shared cache that setShareCode checks.
                        NSImage image = AirHelper.GetQRCodeImage(codeStr, new CGSize(312, 312));
                        if (!image.Invalid())
                        {
                            AirConfig.Shares.QRCodeImage = image;
                            setimgQrCode(true, image);
                        }
                        else
                        {
                            setimgQrCode(false, image);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "getQrCodeThread");
                    setimgQrCode(false, null);
                }
            }, action);
        }

        /// <summary>
        /// Ends a QR load. It stops and hides the spinner, then shows the same image in the main
        /// and popup views, or the failure picture for a false or null state.
        /// </summary>
        void setimgQrCode(bool? state = null, NSImage image = null)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    setimgQrCode(state, image);
                });
                return;
            }

            prgGetQrCode.StopAnimation(null);
            prgGetQrCode.Hidden = true;

            if (state == true)
            {
                imgQrCode.Image = image;
                imgPopupQC.Image = image;
            }
            else
            {
                imgQrCode.Image = NSImage.LocalImage("pic_code_failed.png");
                imgPopupQC.Image = NSImage.LocalImage("pic_code_failed.png");
            }

            // Hidden only when the result is true. A false or null state (a failed image or a failed
            // code fetch) shows the refresh button, so the user can retry.
            btnRefreshQrImage.Hidden = state == true;
        }

        /// <summary>
        /// True starts the spinner and hides the refresh button. False only stops the spinner and
        /// leaves the button as it is, because setimgQrCode decides the button afterwards.
        /// </summary>
        void setprgGetQrCode(bool state)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    setprgGetQrCode(state);
                });
                return;
            }

            if (state)
            {
                prgGetQrCode.StartAnimation(null);
            }
            else
            {
                prgGetQrCode.StopAnimation(null);
            }

            prgGetQrCode.Hidden = !state;

            //==加载二维码时，不显示刷新按钮
            if (state)
            {
                btnRefreshQrImage.Hidden = true;
            }
        }

        /// <summary>
        /// A refresh clears the current QR image at once. A new code is requested when refresh is
        /// set, when there is no cast client, or when the client has no TargetID. Otherwise the
        /// code already held is shown again.
        /// </summary>
        void getShareCode(bool refresh = false, string accountId = "")
        {
            if (refresh)
            {
                imgQrCode.Image = null;
            }

            if (refresh || airSocket.CastClient == null || airSocket.CastClient.TargetID.IsEmpty())
            {
                setprgGetQrCode(true);
                // The completion callback does nothing once the window is closing (_isWillClose).
                // If the client is still missing it passes an empty code, which shows the failure
                // state.
                airSocket.RefreshShareCode(false, (s, e) =>
                {
                    if (_isWillClose)
                    {
                        return;
                    }

                    var code = airSocket.CastClient?.TargetID ?? "";
                    setShareCode(code);
                    // The spinner is turned off after setShareCode. Any image work setShareCode
                    // started on a worker thread finishes later and calls setimgQrCode itself.
                    setprgGetQrCode(false);
                }, accountId);
            }
            else
            {
                setShareCode(airSocket.CastClient.TargetID);
            }
        }

        #endregion
        /// <summary>
        /// Fetches AirSocket.Shares on first use and keeps it in _socket, so later reads return the
        /// same instance.
        /// </summary>
        AirSocket airSocket
        {
            get
            {
                if (_socket == null)
                {
                    _socket = AirSocket.Shares;
                }

                return _socket;
            }
        }

        #region ICWindow

        /// <summary>
        /// ICWindow members. Most are plain stored properties. WindowController returns this
        /// controller.
        /// </summary>
        public AirDevice CurrentDevice
        {
            get
            {
                return _device;
            }
        }
        public string Url { get; set; }
        public string Identify { get; set; }
        public NSView View { get; set; }
        public bool ShowPushFailedView { get; set; }

        public NSWindowController WindowController
        {
            get
            {
                return this;
            }
        }
        public NSViewController ViewController { get; set; }

        #endregion

        /// <summary>
        /// Logs the click, then toggles between fit size and the other size mode by passing the
        /// negated current state.
        /// </summary>
        void btnFixScreen_Activated(object sender, EventArgs e)
        {
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickFullFixSize);
            SetFitSize(!_isFitSize);
        }

        void btnFullClose_Activated(object sender, EventArgs e)
        {
            // _exitFullMode is set before toggleFullScreen is called, so the toggle sees the new
            // mode.
            _exitFullMode = 0; //默认退出全屏
            TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickExitFullScreen);
            toggleFullScreen();
        }

        /// <summary>
        /// Enables or disables the rotate and fullscreen buttons in both the windowed and
        /// fullscreen bars, plus the control buttons and window fullscreen buttons, as one group.
        /// </summary>
        void setDisplayButtonState(bool state)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    setDisplayButtonState(state);
                });
                return;
            }

            btnTurnLeft.Enabled = state;
            btnFullTurnLeft.Enabled = state;
            btnFullscreen.Enabled = state;
            setControlButtonState(state);
            setWindowFullscreenButtonsState(state);
        }

        /// <summary>
        /// The sender tells the windowed rotate button from the fullscreen one, but only for the
        /// analytics key. Both then rotate the same way.
        /// </summary>
        void btnTurnLeft_Activated(object sender, EventArgs e)
        {
            if (sender == btnTurnLeft)
            {
                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickTurnLeft);
            }
            else
            {
                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickFullTurnLeft);
            }

            // No rotation happens until an image has been received. The click is still logged.
            if (!recvImage)
            {
                return;
            }

            try
            {
                // processingCount is a counter rather than a flag, so nested or overlapping rotations
                // balance out. The finally block always undoes the increment, even when the
                // rotation throws.
                processingCount++;

                if (recvImage)
                {
                    // Steps the manual rotation to the next of four values and wraps with modulo,
                    // so after 3 comes 0.
                    changeRotaion((ScreenRotationEnum)((((int)_manualRotation) + 1) % 4));
                }
            }
            catch (Exception er)
            {
                Log.Warning(er, "btnTurnLeft_Activated");
            }
            finally
            {
                processingCount--;
            }
        }

        /// <summary>
        /// Applies a new manual rotation. It recomputes the unscaled display rectangle, resizes the
        /// window when not in fullscreen, updates the screenshot view, and redraws the last frame.
        /// </summary>
        void changeRotaion(ScreenRotationEnum newRotation)
        {
            var oldRotation = RealRotation;

            manualRotation = newRotation;

            // Cast-play devices use the mirror's output resolution. Other devices use _rtDisplay.
            var resolution = _device.IsCastPlay ? _device.MirrorObject.OutputResolution : _rtDisplay;

            // For Left or Right the width and height are swapped. For example, 1920x1080 becomes
            // 1080x1920, so the window takes portrait shape.
            if (RealRotation == ScreenRotationEnum.Right || RealRotation == ScreenRotationEnum.Left)
            {
                _rtScreenDisplay = new CGRect(0, 0, resolution.Height, resolution.Width);
            }
            else
            {
                _rtScreenDisplay = new CGRect(0, 0, resolution.Width, resolution.Height);
            }

            // currScreenDisplay scales the swapped size by _changedRate, so the window keeps its
            // zoom level after the turn.
            var frame = currScreenDisplay;

            if (!_isFullScreen)
            {
                setWindowFrame(frame, CGSize.Empty, true, "TurnLeft_Activated", 0f, 0f, false);
            }

            showviewScreenshot(frame, RealRotation, "btnTurnLeft_Activated", !_isFullScreen);
            //重绘一次，解决旋转后图片大小不对的问题
            if (displayImageObject.IsValid())
            {
                displayImage(displayImageObject);
            }
        }

        /// <summary>
        /// The display rectangle scaled by _changedRate. For example, 1080x1920 at a rate of 0.5
        /// gives 540x960 at origin 0,0.
        /// </summary>
        CGRect currScreenDisplay
        {
            get
            {
                return new CGRect(0f, 0f, _rtScreenDisplay.Width * _changedRate, _rtScreenDisplay.Height * _changedRate);
            }
        }

        /// <summary>
        /// Sets whether the refresh button is enabled. Whether it is visible is set separately by
        /// setimgQrCode, setprgGetQrCode and setlblRefreshQrCodeFail.
        /// </summary>
        void setbtnRefreshQrImage(bool state)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    setbtnRefreshQrImage(state);
                });
                return;
            }

            btnRefreshQrImage.Enabled = state;
        }

        /// <summary>
        /// Both refresh buttons share this handler and differ only in the analytics key. It hides
        /// the failure message, then calls getShareCode without refresh, so an existing TargetID is
        /// shown again and not replaced.
        /// </summary>
        void btnRefreshQrCode_Activated(object sender, EventArgs e)
        {
            if (sender == btnRefreshQrCode)
            {
                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickRefreshQRCode1);
            }
            else
            {
                TD.Shares.Collect(_device, AirModelKey.MainWindow, AirModelKey.ClickRefreshQRCode2);
            }

            setlblRefreshQrCodeFail(true, "");
            getShareCode(false);
        }

        /// <summary>
        /// Shows or hides the failure label and the refresh button together. A hidden label gets an
        /// empty title, so its old message is cleared.
        /// </summary>
        void setlblRefreshQrCodeFail(bool hidden, string title = "")
        {
            if (!NSThread.IsMain)
            {
                lblRefreshQrCodeFail.InvokeOnMainThread(delegate
                {
                    setlblRefreshQrCodeFail(hidden, title);
                });
                return;
            }

            lblRefreshQrCodeFail.Hidden = hidden;
            btnRefreshQrImage.Hidden = hidden;

            setlblRefreshQrCodeFailStringValue(hidden ? "" : title);
        }

        /// <summary>
        /// Must run on the main thread, which setlblRefreshQrCodeFail provides. A non-empty title
        /// is wrapped to the superview width minus 12 on each side, with a height limit of 34. For
        /// example, a 300-wide superview gives 276.
        /// </summary>
        void setlblRefreshQrCodeFailStringValue(string title)
        {
            nfloat margin = (nfloat)12;
            CGRect rtSuperView = lblRefreshQrCodeFail.Superview.Frame;
            lblRefreshQrCodeFail.StringValue = title;
            if (title.IsNotEmpty())
            {
                nfloat textWidth = rtSuperView.Width - margin * 2;
                var bounds = lblRefreshQrCodeFail.TextBounds(textWidth, 34, 0);
                lblRefreshQrCodeFail.SetFrameSize(new CGSize(bounds.Width, bounds.Height).ToInt());
                // The label is centred horizontally and placed 12 points below the y of
                // viewQRCodeSub2 by its own height, so the text ends a margin away from that view.
                lblRefreshQrCodeFail.SetFrameOrigin(new CGPoint((rtSuperView.Width - bounds.Width) / 2, viewQRCodeSub2.Frame.Y - bounds.Height - margin).ToInt());

                lblRefreshQrCodeFail.TextColor = ThemeColor.RedColor;
            }

            // The how-to button is placed again after every label change, even when the title is
            // empty.
            setbtnHowtoFrameOrigin();
        }

        /// <summary>
        /// Centres btnHowto horizontally in viewCastPlay at y = 20.
        /// </summary>
        void setbtnHowtoFrameOrigin()
        {
            var rt = viewCastPlay.Frame;
            btnHowto.SetFrameOrigin(new CGPoint((rt.Width - btnHowto.Frame.Width) / 2, 20).ToInt());
        }

        /// <summary>
        /// isInitial only styles the tip. Other calls attach the tip to the display view, lay it
        /// out as a 50-high bar inset 12 points from the sides, and start a five-second timer that
        /// removes it.
        /// </summary>
        void showExitControlTip(bool isInitial = false)
        {
            var tipView = viewExitControlTip.ToObject<WhiteView>();
            if (isInitial)
            {
                tipView.BackgroundColor = ThemeColor.ExitControlTipColor;
                tipView.CornerRadius = 4.0f;
            }
            else
            {
                var rt = displayImageView.Frame;
                displayImageView.AddSubview(tipView);

                nfloat height = 50;
                nfloat margin = 12;
                tipView.Frame = new CGRect(margin, rt.Height - height - margin, rt.Width - margin * 2, height);

                setlblExitControlTip();

                // Any running timer is invalidated first, so showing the tip again restarts the
                // full five seconds and does not leave an earlier timer to hide it early.
                if (_tmrExitControlTip != null)
                {
                    _tmrExitControlTip.Invalidate();
                    _tmrExitControlTip = null;
                }

                _tmrExitControlTip = NSTimer.CreateScheduledTimer(5, delegate (NSTimer obj)
                {
                    // The field is checked when the timer fires, so a timer whose field was
                    // cleared does nothing.
                    if (_tmrExitControlTip == null)
                    {
                        return;
                    }

                    hideExitControlTip();
                });
            }
        }

        void hideExitControlTip()
        {
            if (!NSThread.IsMain)
            {
                // Off the main thread it is queued with BeginInvokeOnMainThread and returns at
                // once.
                this.BeginInvokeOnMainThread(hideExitControlTip);
                return;
            }

            viewExitControlTip.RemoveFromSuperview();
        }

        /// <summary>
        /// Fills the tip with the unlock-mouse hotkey and falls back to "ESC" when no hotkey string
        /// is set. The label is inset by the icon's right edge plus 10 on both sides and centred
        /// vertically.
        /// </summary>
        void setlblExitControlTip()
        {
            var exitText = AirConfig.Shares.GetHotKeys("UnlockMouse");
            var frame = viewExitControlTip.Frame;
            var marginLeft = imgExitControlInfo.Frame.Right + 10;

            exitText = AirHotKeys.GetHotKeyString(exitText, true);
            if (exitText.IsEmpty())
            {
                exitText = "ESC";
            }

            lblExitControlTip.StringValue = "Cast_ExitTouchControl_Tip".LocalString().Format(exitText);
            lblExitControlTip.TextColor = ThemeColor.WhiteColor;
            lblExitControlTip.Font = ThemeFont.SystemFontOfSizeThin(_cntPageTitleFontSize);
            // The text is measured 10 points narrower than the label will be, and the height gets
            // 1 point extra, which leaves some room so the wrapped text is not clipped.
            var rt = lblExitControlTip.TextBounds(frame.Width - marginLeft * 2 - 10, 100, 0);
            lblExitControlTip.SetFrameSize(new CGSize(frame.Width - marginLeft * 2, rt.Height + 1).ToInt());
            lblExitControlTip.SetFrameOrigin(new CGPoint(marginLeft, ((frame.Height - rt.Height) / 2)).ToInt());
        }

        /// <summary>
        /// Lays out the trial popover content in a 320-wide view, stacked from y = 20: the button,
        /// then the description 20 points past the button's Bottom, then the image 6 points past
        /// the label.
        /// </summary>
        void initviewGetTrialGuid(int trialDays)
        {
            nfloat btnMarginTop = 18;
            nfloat lblMarginTop = 20;
            nfloat viewHeitht = 0;
            nfloat width = 320;
            CGSize thicklineSize = CGSize.Empty;

            var margin = 6;
            var margin2 = 12;
            var margin3 = 20;
            var btnHeight = 24;

            btnGetTrial.Title = "Cast_Recevice_Button".LocalString();
            btnGetTrial.SizeToFit();

            // The button is at least 120 wide. A wider fitted title gets 24 points of padding, so
            // 100 gives 120 and 130 gives 154.
            var btnWidth = btnGetTrial.Frame.Width < 120 ? 120 : btnGetTrial.Frame.Width + 24;
            var img = NSImage.LocalImage("bg_round_24.png").GetThreePartImage(btnWidth, "8,8,8,8");

            imgGetTrialGuid.Image = NSImage.LocalImage("cast_diamond.tiff");
            btnCloseTrial.Image = NSImage.LocalImage("pop_ic_close.tiff");

            btnGetTrial.Image = img;
            btnGetTrial.SetTextColor(ThemeColor.WhiteColor);

            lblGetTrialGuid.SetAttribute(4, "Cast_Recevice_Description_Text".LocalString().Format(trialDays), ThemeColor.LightBlackColor, NSTextAlignment.Center, ThemeFont.SystemFontOfSize(_cntNormalFontSize, NSFontWeight.Thin));
            var guidSize = lblGetTrialGuid.TextBounds(width - margin2 * 2, 1000, 0);

            thicklineSize = new CGSize(75, _cntGuidTextSplitWidth);
            // Total height is the image height + 6 + text height + 20 + button height, plus 20
            // above and 18 below.
            viewHeitht = thicklineSize.Height + margin + guidSize.Height + margin3 + btnGetTrial.Frame.Height;
            viewGetTrialGuid.SetFrameSize(new CGSize(width, viewHeitht + lblMarginTop + btnMarginTop).ToInt());
            // The frame uses a fixed height of 24, while viewHeitht used the fitted height from
            // SizeToFit.
            btnGetTrial.Frame = new CGRect((width - btnWidth) / 2, lblMarginTop, btnWidth, btnHeight).ToInt();
            lblGetTrialGuid.Frame = new CGRect(margin2, btnGetTrial.Frame.Bottom + margin3, guidSize.Width, guidSize.Height).ToInt();
            imgGetTrialGuid.Frame = new CGRect((width - thicklineSize.Width) / 2, lblGetTrialGuid.Frame.Bottom + margin, thicklineSize.Width, thicklineSize.Height).ToInt();
        }

        /// <summary>
        /// Makes the broken-connection guide button look like a link. Its width is the title width
        /// plus 14 and its height stays as it was.
        /// </summary>
        void setbtnBrokenGuid()
        {
            var btn = btnBrokenGuid.ToObject<tbFlatButton>();
            btn.Title = "Cast_KeepAliveGuid_Button".LocalString();
            var size = btn.TitleSize;
            btn.SetFrameSize(new CGSize(size.Width + 14, btn.Frame.Height).ToInt());
            var linkColor = ThemeColor.LinkUrlColor;
            btn.Font = ThemeFont.SystemFontOfSizeThin(_cntNormalFontSize);
            btn.SetStyle(linkColor, linkColor, false, false, true);
        }

        #region ICWindow

        /// <summary>
        /// Sets the link-style button, the trial button and the localised tooltips. The windowed
        /// and fullscreen versions of each button get the same text.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            setbtnBrokenGuid();
            setbtnGetTrialForPopoverUser();

            btnAddForm.ToolTip = "Cast_NewWindow".LocalString();
            btnSetting.ToolTip = "MainMenu_Preference".LocalString();
            btnVoice.ToolTip = "stream_biz_dialogue_device_title".LocalString();
            btnFullVoice.ToolTip = "stream_biz_dialogue_device_title".LocalString();
            btnMicrophone.ToolTip = "Common_microphone".LocalString();
            btnFullMicrophone.ToolTip = "Common_microphone".LocalString();
            btnTurnLeft.ToolTip = "Common_AirMirror_Rotating_Tip".LocalString();//print Rotation in mirror window when AirMirror.
            btnFullTurnLeft.ToolTip = "Common_AirMirror_Rotating_Tip".LocalString();//print Rotation in mirror window when AirMirror.
            btnFullscreen.ToolTip = "Common_AirMirror_FullScreen_Tip".LocalString();//print Full Screen in mirror window when AirMirror.
            btnVip.ToolTip = "Vip";
        }

        public void Resize(ICWindowEventArgs e)
        {
        }

        public void Reload(ICWindowEventArgs e)
        {
        }

        public void WhenClose(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Records that the window is active and resets any Bluetooth device. An Android device
        /// with accessibility on also makes the window take keyboard focus.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            _isActivated = true;

            if (_device != null)
            {
                if (_device.BluetoothDevice != null)
                {
                    _device.BluetoothDevice.Reset();
                }

                if (_device.IsAndroid() && _device.MirrorObject.IsAccessibilityOn)
                {
                    BecomeResponder();
                }
            }
        }

        public void Deactivate(ICWindowEventArgs e)
        {
            _isActivated = false;

            // Deactivation resets the Bluetooth device but does not change focus.
            if (_device != null && _device.BluetoothDevice != null)
            {
                _device.BluetoothDevice.Reset();
            }
        }

        public void Load(ICWindowEventArgs e)
        {
        }

        public void SendAction(string actionName, params object[] args)
        {

        }

        #endregion

        /// <summary>
        /// The popover is built only on the first call, so trialDays only affects the first text.
        /// Later calls show the same popover again.
        /// </summary>
        public void ShowTrialPopover(int trialDays)
        {
            if (_popoverTrial == null)
            {
                initviewGetTrialGuid(trialDays);

                _popoverTrial = new tbNSPopover();
                var vc = new NSViewController();
                var backColor = ThemeColor.WhiteColor;
                viewGetTrialGuid.ToObject<WhiteView>().BackgroundColor = backColor;
                vc.View = new tbPopoverView(viewGetTrialGuid.Frame, backColor);
                vc.View.AddSubview(viewGetTrialGuid);
                _popoverTrial.ContentViewController = vc;
                // ApplicationDefined behaviour leaves closing the popover to the app, so clicks
                // outside it do not dismiss it.
                _popoverTrial.Behavior = NSPopoverBehavior.ApplicationDefined;
                _popoverTrial.Animates = false;
            }

            // Shown at imgPerson, opening from its minimum-X edge.
            _popoverTrial.Show(imgPerson, NSRectEdge.MinXEdge);
        }

        #region Outlets

        /// <summary>
        /// Outlets marked with the Outlet attribute are bound to interface-file views when the
        /// window loads. They are not set before that point.
        /// </summary>
        [Outlet]
        NSButton btnAddForm { get; set; }

        [Outlet]
        NSButton btnAnchor { get; set; }

        [Outlet]
        NSButton btnAndroidScrOff { get; set; }

        [Outlet]
        NSButton btnAssist { get; set; }

        [Outlet]
        NSButton btnAssistCmdA { get; set; }

        [Outlet]
        NSButton btnAssistCmdC { get; set; }

        [Outlet]
        NSButton btnAssistCmdV { get; set; }

        [Outlet]
        NSButton btnAssistCmdX { get; set; }

        [Outlet]
        NSButton btnAssistCmdZ { get; set; }

        [Outlet]
        NSButton btnAssistControlSpace { get; set; }

        [Outlet]
        NSButton btnBack { get; set; }

        [Outlet]
        NSButton btnBrokenGuid { get; set; }

        [Outlet]
        NSButton btnClearShareCode { get; set; }

        [Outlet]
        NSButton btnCloseTrial { get; set; }

        [Outlet]
        NSButton btnControl { get; set; }

        [Outlet]
        NSButton btnCtrlGuid { get; set; }

        [Outlet]
        NSButton btnCtrlGuidDescriptLink { get; set; }

        [Outlet]
        NSButton btnCtrlOk { get; set; }

        [Outlet]
        NSButton btnDownArrow { get; set; }

        [Outlet]
        NSButton btnExitControlTip { get; set; }

        [Outlet]
        NSButton btnFullAndroidScrOff { get; set; }

        [Outlet]
        NSButton btnFullAssist { get; set; }

        [Outlet]
        NSButton btnFullBack { get; set; }

        [Outlet]
        NSButton btnFullClose { get; set; }

        [Outlet]
        NSButton btnFullControl { get; set; }

        [Outlet]
        NSButton btnFullDownArrow { get; set; }

        [Outlet]
        NSButton btnFullFixScreen { get; set; }

        [Outlet]
        NSButton btnFullHelp { get; set; }

        [Outlet]
        NSButton btnFullHome { get; set; }

        [Outlet]
        NSButton btnFullMicrophone { get; set; }

        [Outlet]
        NSButton btnFullMicrophoneMore { get; set; }

        [Outlet]
        NSButton btnFullNotify { get; set; }

        [Outlet]
        NSButton btnFullPhoneSetting { get; set; }

        [Outlet]
        NSButton btnFullRecent { get; set; }

        [Outlet]
        NSButton btnFullscreen { get; set; }

        [Outlet]
        NSButton btnFullSwitchCoordinates { get; set; }

        #endregion
    }
}
