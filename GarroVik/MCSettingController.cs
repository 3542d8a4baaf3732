/*
 * Runs a macOS settings window: it copies each control's value from the shared AirConfig store,
 * writes user changes straight back, and reports most clicks through collectBehavior.
 * WindowDidLoad calls initControls, InitControlTitles and initControlActions in that order, then
 * centres the window. Hotkey recording works as a small state machine. Clicking a key button makes
 * it the capturing button (_currInputKey), and two local key monitors feed keyEvent. A key press
 * then either stores a valid, conflict-free combination or leaves capture running. The controller
 * also handles device renaming, the trusted-device table, the AirPlay service toggle and the
 * Android frame radios, and it refreshes itself when AirConfig raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    public partial class MCSettingController : NSWindowController,ICWindow
    {


        /// <summary>
        /// Holds the window frame as read at the start of initControls, before InitControlTitles
        /// resizes the window.
        /// </summary>
        CGRect _frameWindow = CGRect.Empty;
        /// <summary>
        /// Null when no hotkey is being recorded, and keyEvent ignores key presses while it is
        /// null. It is normally changed through currSetupHotkey, which restores the outgoing
        /// button's title. keyEvent clears it directly after a successful key press so the newly
        /// typed title stays visible.
        /// </summary>
        NSButton _currInputKey = null;//当前响应热键捕获的按钮
        /// <summary>
        /// Set by Active and cleared by Deactivate and by the WillClose handler. keyEvent returns
        /// at once while it is false, so the app-wide local key monitors only act while this window
        /// is active.
        /// </summary>
        bool _isActivated = false;
        /// <summary>
        /// Stays false until loadAirPlayServerSetting first shows the offline description, then
        /// becomes true. This makes settxtAirPlayDescription style the text view and attach its
        /// link handler only on that first pass.
        /// </summary>
        private bool _hasLoadAirPlayServerSetting;
        /// <summary>
        /// Set by showAlert; the WillClose handler closes this alert's window and resets the field
        /// to null.
        /// </summary>
        AirAlert _lastAlert = null;//在系统更新窗口移除键盘监听
        /// <summary>
        /// Rows of the trusted-device table, filled by loadTrustDevices. It is created in
        /// initControls, so no table code may run before that.
        /// </summary>
        TBTableViewDataSourceForTrustDeviceInfo _trustDeviceDB;//信任设备数据源
        tbTableViewDelegateForTrustDevice _trustDeviceDelegate;
        /// <summary>
        /// Used as a width in points, not a character count. settxtDeviceName clamps the name
        /// label's frame width to this value and also uses it as the label width in edit state.
        /// </summary>
        const float _maxInputTextLen = 200f;//文本框输入的最大字符长度
        /// <summary>
        /// Last captured combination per hotkey name, in the "mask^keycode" form built by keyEvent,
        /// for example "1^4^5". A value only reaches AirConfig after it passes the validity and
        /// conflict checks.
        /// </summary>
        Dictionary<string, string> _hotKeys = new Dictionary<string, string>();//热键值

        #region 自定义事件
        /// <summary>
        /// ICWindow member; nothing in this controller reads or writes it.
        /// </summary>
        public AirDevice CurrentDevice
        {
            get;
            set;
        }
        /// <summary>
        /// Exposes the window's content view through ICWindow.
        /// </summary>
        public NSView View
        {
            get { return this.Window.ContentView; }
        }
        public string Url
        {
            get;
            set;
        }
        /// <summary>
        /// Always an empty string for this window.
        /// </summary>
        public string Identify
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Resize, Reload, WhenClose and Load are empty here; the closing logic lives in the
        /// WillClose handler that initControls attaches.
        /// </summary>
        public void Resize(ICWindowEventArgs e)
        {

        }

        public void Reload(ICWindowEventArgs e)
        {

        }

        public void WhenClose(ICWindowEventArgs e)
        {

        }
        public void Load(ICWindowEventArgs e)
        {

        }
        /// <summary>
        /// Marks the window active so that keyEvent starts handling key presses.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            _isActivated = true;
        }
        public void Deactivate(ICWindowEventArgs e)
        {
            // Leaving the window stops any hotkey capture. Setting currSetupHotkey to null
            // restores the capturing button's stored title and turns its state off.
            _isActivated = false;
            currSetupHotkey = null;
        }

        public void SendAction(string actionName, params object[] args)
        {

        }
        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public MCSettingController(IntPtr handle) : base(handle)
        {
            // All three constructors call Initialize, which is empty. Control setup runs later
            // from WindowDidLoad, once the nib outlets are connected.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MCSettingController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to force Load
        public MCSettingController() : base("MCSetting")
        {
            // Loads the window from the nib named "MCSetting".
            Initialize();
        }

        private void Initialize()
        {
        }
        #endregion

        //strongly typed window accessor
        public new MCSetting Window
        {
            get
            {
                // Casts the base window to MCSetting, so the nib's window must be of that class.
                return (MCSetting)base.Window;
            }
        }

        /// <summary>
        /// Always false for this window.
        /// </summary>
        public bool ShowPushFailedView
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// ICWindow members that return null here for both the window controller and the view
        /// controller.
        /// </summary>
        public NSWindowController WindowController => null;

        public NSViewController ViewController => null;

        #region 事件
        /// <summary>
        /// Handles a trust-checkbox click forwarded by the table delegate's ButtonClick. The row
        /// comes from the button's position in the table, and a row of -1 or one past the loaded
        /// data is ignored. It writes "Name^1" or "Name^0" to AirConfig, the same format that
        /// loadTrustDevices splits on '^'. It also mirrors the flag into the row, which decides
        /// whether the WillClose handler keeps or removes the device.
        /// </summary>
        private void chkAlways_Activate(object sender, EventArgs e)
        {
            NSButton checkButton = sender.ToObject<NSButton>();
            nint row = tbvNearby.RowForView(checkButton);
            if (row != -1 && row < _trustDeviceDB.Items.Count)
            {
                TrustDeviceInfo info = _trustDeviceDB.Items[(int)row];
                string remind = info.Name + "^" + (checkButton.State == NSCellStateValue.On ? "1" : "0");
                info.Always = checkButton.State == NSCellStateValue.On;
                AirConfig.Shares.SetTrustCastDevice(info.ID, remind);
            }
        }

        /// <summary>
        /// Gives a hotkey container a 4-point rounded black outer border; the view passed in must
        /// be a WhiteView.
        /// </summary>
        private void setHotKeyViewStyle(NSView objectView)
        {
            WhiteView wv = objectView.ToObject<WhiteView>();
            wv.CornerRadius = 4;
            wv.LineColor = ThemeColor.BlackTextColor;
            wv.DrawOuterBorder = true;
        }
        /// <summary>
        /// The edit-name button shows only images, with no background on hover or press.
        /// setbtnSaveName and setbtnCancelEdit below follow the same pattern with their own images.
        /// </summary>
        private void setbtnEditName()
        {
            tbSpecialButton btn = btnEditName.ToObject<tbSpecialButton>();
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.MouseExitImage = NSImage_Extension.LocalImage("ic_editname.png");
            btn.MouseHoverImage = NSImage_Extension.LocalImage("ic_edit_hover.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("ic_edit_disable.png");
            btn.NeedsDisplay = true;
        }
        private void setbtnSaveName()
        {
            tbSpecialButton btn = btnSaveName.ToObject<tbSpecialButton>();
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.MouseExitImage = NSImage_Extension.LocalImage("btn_rename_save.png");
            btn.MouseHoverImage = NSImage_Extension.LocalImage("btn_rename_save_hover.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("btn_rename_save.png");
            btn.NeedsDisplay = true;
        }
        private void setbtnCancelEdit()
        {
            tbSpecialButton btn = btnCancelEdit.ToObject<tbSpecialButton>();
            btn.AllowMouseDownBackground = false;
            btn.AllowMouseHoverBackground = false;
            btn.MouseExitImage = NSImage_Extension.LocalImage("btn_rename_delete.png");
            btn.MouseHoverImage = NSImage_Extension.LocalImage("btn_rename_delete_hover.png");
            btn.DisabledImage = NSImage_Extension.LocalImage("btn_rename_delete.png");
            btn.NeedsDisplay = true;
        }
        /// <summary>
        /// Lays out the device-name row in one of three states. State 1 shows the edit field with
        /// its save and cancel buttons. States 0 and 2 show the plain label with the edit button,
        /// and only state 0 truncates a long name and adds a tooltip. The row positions depend on
        /// the label's measured width, so every name change goes through here.
        /// </summary>
        void settxtDeviceName(string deviceName = "", int editState = 0)
        {
            // AppKit views must only be touched on the main thread, so a call from another thread
            // re-enters through InvokeOnMainThread and the current call returns.
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    settxtDeviceName(deviceName, editState);
                });
                return;
            }
            //刷新显示文本
            txtDeviceName.StringValue = deviceName;
            // SizeToFit measures the natural width of the name, which the width rule below then
            // clamps.
            txtDeviceName.SizeToFit();
            txtDeviceName.ToolTip = "";
            var txtDeviceNameFrame = txtDeviceName.Frame;
            var width = txtDeviceNameFrame.Width;
            txtDeviceName.LineBreakMode = NSLineBreakMode.Clipping;
            // For example, a name measuring 260 points in state 0 becomes 200 wide, truncated with
            // an ellipsis, with the full name as tooltip. A 120-point name keeps its width and
            // gets no tooltip. In state 1 the label is always set to 200 but clipped, since it is
            // hidden in that state.
            if (width > _maxInputTextLen || editState == 1)
            {
                width = _maxInputTextLen;
                if (editState == 0)
                {
                    txtDeviceName.LineBreakMode = NSLineBreakMode.TruncatingTail;
                    txtDeviceName.ToolTip = deviceName;
                }
            }
            // The height is fixed at 20. The edit button is then placed 2 points right of the
            // label's end and 2 points lower, so it follows the name's length.
            txtDeviceName.Frame = new CGRect(txtDeviceNameFrame.Left, txtDeviceNameFrame.Y, width, 20);
            txtDeviceNameFrame = txtDeviceName.Frame;
            btnEditName.SetFrameOrigin(new CGPoint(txtDeviceNameFrame.Right + 2, txtDeviceNameFrame.Y - 2));//修改按钮靠近设备名字

            //刷新文本编辑状态
            txtEditDeviceName.Frame = new CGRect(txtDeviceNameFrame.Left, txtDeviceNameFrame.Y, 250, 22);
            // The edit field sits at the label's origin with a fixed 250×22 size. The save button
            // starts 2 points after the field's right edge, and the cancel button starts at the
            // save button's right edge.
            txtDeviceNameFrame = txtEditDeviceName.Frame;
            btnSaveName.SetFrameOrigin(new CGPoint(txtDeviceNameFrame.Right + 2, txtDeviceNameFrame.Y - 2));//保存按钮靠近设备名字
            btnCancelEdit.SetFrameOrigin(new CGPoint(btnSaveName.Frame.Right, txtDeviceNameFrame.Y - 2));//取消按钮靠近设备名字
            // Exactly one group is visible: the label and edit button in states 0 and 2, or the
            // edit field with save and cancel in state 1.
            btnEditName.Hidden = editState == 1;
            btnSaveName.Hidden = editState != 1;
            btnCancelEdit.Hidden = editState != 1;
            txtDeviceName.Hidden = editState == 1;
            txtEditDeviceName.Hidden = editState != 1;
            switch (editState)
            {
                // Entering edit mode copies the name into the field, focuses it, and puts the
                // caret after the last character instead of selecting the text.
                case 1:
                    txtEditDeviceName.StringValue = deviceName;
                    Window?.MakeFirstResponder(txtEditDeviceName);
                    if (txtEditDeviceName.CurrentEditor != null)
                        txtEditDeviceName.CurrentEditor.SelectedRange = new NSRange(txtEditDeviceName.StringValue.Length, 0);//将光标移至最末尾
                    break;
                // Leaving edit mode gives focus to the edit button, so the now hidden field no
                // longer holds first responder.
                case 0:
                case 2:
                    Window?.MakeFirstResponder(btnEditName);
                    break;
            }
        }
        /// <summary>
        /// One-time setup, run first from WindowDidLoad. It sets the window chrome, the
        /// trusted-device table's data source and delegate, the name formatter, the button images
        /// and hotkey box styles, and the three toggle images. It then attaches the close handler
        /// and calls loadSetting to copy current values into the controls. It also subscribes to
        /// AirConfig.Shares.PropertyChanged, so later config changes flow back into the window.
        /// </summary>
        void initControls()
        {
            _frameWindow = Window.Frame;
            this.ShouldCascadeWindows = false;
            this.Window.Identifier = "setting";
            this.Window.TitlebarAppearsTransparent = true;
            this.Window.Title = "MainMenu_Preference".LocalString();
            // Only in development builds is chkOutputVideoInfo added to btnLang's superview,
            // placed 13 points below btnLang with the same left edge.
            if (tbCommon.IsDevelop)
            {
                btnLang.Superview.AddSubview(chkOutputVideoInfo);
                chkOutputVideoInfo.SetFrameOrigin(new CGPoint(btnLang.Frame.Left, btnLang.Frame.Y - chkOutputVideoInfo.Frame.Height - 13));
            }
            // Hides the minimize and zoom buttons in the title bar.
            this.Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            this.Window.StandWindowButtonHide(NSWindowButton.ZoomButton);

            _trustDeviceDB = new TBTableViewDataSourceForTrustDeviceInfo();
            // The delegate's ButtonClick feeds chkAlways_Activate, which indexes _trustDeviceDB by
            // table row, so the data source and delegate must serve the same table.
            _trustDeviceDelegate = new tbTableViewDelegateForTrustDevice(tbvNearby);
            _trustDeviceDelegate.ButtonClick += chkAlways_Activate;
            // The formatter passes AirConfig's RemarkLimitLength together with the edit field it
            // is attached to.
            CustomTextFieldFormatter ctfFormatter = new CustomTextFieldFormatter(txtEditDeviceName, AirConfig.Shares.RemarkLimitLength);
            txtEditDeviceName.Formatter = ctfFormatter;
            txtDeviceName.BackgroundColor = ThemeColor.NSViewBackgroudColor;
            tbvNearby.DataSource = _trustDeviceDB;
            tbvNearby.Delegate = _trustDeviceDelegate;
            tbvNearby.BackgroundColor = ThemeColor.WhiteColor;

            // Keeps the window in step with AirConfig; AirConfig_PropertyChanged decides what each
            // changed key refreshes.
            AirConfig.Shares.PropertyChanged += AirConfig_PropertyChanged;

            setbtnEditName();
            setbtnSaveName();
            setbtnCancelEdit();
            setHotKeyViewStyle(viewBackKey);
            setHotKeyViewStyle(viewHomeKey);
            setHotKeyViewStyle(viewRecentKey);
            setHotKeyViewStyle(viewNotifyKey);
            setHotKeyViewStyle(viewControlKey);
            setHotKeyViewStyle(viewUnlockMouseKey);
            setHotKeyViewStyle(viewScrollUpKey);
            setHotKeyViewStyle(viewScrollDownKey);

            // The AirPlay auto-start, AirPlay service and USB-connection toggle images are taken
            // from the current config values.
            setbtnAutoStartAirPlay();
            setbtnAirPlayState(AirConfig.Shares.AirPlayServerStatus);
            setbtnAllowUsbConnectState(AirConfig.Shares.AllowUsbConnect);

            lblTrustTip.TextColor = ThemeColor.LightBlackColor;
            lblTrustTip.Font = ThemeFont.SystemFontOfSize(12);
            lblUnlockMouseTip.Font = ThemeFont.SystemFontOfSize(12);
            lbliosSupport134.Font = ThemeFont.SystemFontOfSize(12);
            
            btnBackKey.Font = ThemeFont.SystemFontOfSize(12);
            btnHomeKey.Font = ThemeFont.SystemFontOfSize(12);
            btnRecentKey.Font = ThemeFont.SystemFontOfSize(12);
            btnNotifyKey.Font = ThemeFont.SystemFontOfSize(12);
            btnControlKey.Font = ThemeFont.SystemFontOfSize(12);
            btnUnlockMouseKey.Font = ThemeFont.SystemFontOfSize(12);
            btnScrollUpKey.Font = ThemeFont.SystemFontOfSize(12);
            btnScrollDownKey.Font = ThemeFont.SystemFontOfSize(12);
            
            btnBackKey.SetTextColor(ThemeColor.BlackTextColor);
            btnHomeKey.SetTextColor(ThemeColor.BlackTextColor);
            btnRecentKey.SetTextColor(ThemeColor.BlackTextColor);
            btnNotifyKey.SetTextColor(ThemeColor.BlackTextColor);
            btnControlKey.SetTextColor(ThemeColor.BlackTextColor);
            btnUnlockMouseKey.SetTextColor(ThemeColor.BlackTextColor);
            btnScrollUpKey.SetTextColor(ThemeColor.BlackTextColor);
            btnScrollDownKey.SetTextColor(ThemeColor.BlackTextColor);

            // On close, an open rename is abandoned by redisplaying the stored name, and hotkey
            // handling is switched off. Any alert sheet from showAlert is closed. Every trusted
            // device whose Always flag is false is then removed from AirConfig before
            // SaveSetting(false). Any exception is only logged.
            Window.WillClose += delegate
            {
                try
                {
                    if (!txtEditDeviceName.Hidden)
                    {
                        settxtDeviceName(AirConfig.Shares.DeviceName);//缓存的设备名字恢复
                    }
                    _isActivated = false;
                    if (_lastAlert != null)
                        _lastAlert.Alert.Window.Close();
                    _lastAlert = null;
                    
                    if (_trustDeviceDB != null)
                    {
                        var items = _trustDeviceDB.Items;
                        // Removal goes by device ID in AirConfig only. The table's Items are left
                        // as they are until the next loadTrustDevices rebuilds them.
                        foreach (var item in items)
                        {
                            if (item.Always == false)
                            {
                                AirConfig.Shares.RemoveTrustDevice(item.ID);
                            }
                        }
                    }
                    AirConfig.Shares.SaveSetting(false);//关闭设置前保存自动解绑的设置，且不保存其他设置项
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "MCSettingController.WillClose");
                }
            };

            // Runs last, so every control it sets has already been styled and given its images.
            loadSetting();
        }
        /// <summary>
        /// Reacts to AirConfig.Shares.PropertyChanged by item key. For "Language" it saves settings
        /// and shows an alert sheet with a restart message. Of the six hotkey names listed, only
        /// "UnlockMouse" refreshes the unlock-mouse tip. The mouse, terminate-time and login keys
        /// are ignored. Any other key, including "ScrollUp" and "ScrollDown", reloads every value
        /// through loadSetting.
        /// </summary>
        void AirConfig_PropertyChanged(object sender, AirEventArgs e)
        {
            var appdelegate = NSApplication.SharedApplication.Delegate;
            var key = e.ItemKey;
            switch (key)
            {
                case "Language":
                    AirConfig.Shares.SaveSetting(false);
                    AirAlert restartAlert = new AirAlert(SeldeVia.Common.GetApplicationName(), "Common_gotit_tip".LocalString(), ResourcesHelper.GetString("Cast_Setting_DoNotDisturb_Restart"));
                    restartAlert.Alert.BeginSheetForResponse(Window, null);
                    break;
                case "Back":
                case "Home":
                case "Recent":
                case "Notice":
                case "ControlCenter":
                case "UnlockMouse":
                    if (e.ItemKey.Compare("UnlockMouse"))
                    {
                        var hotkey = AirConfig.Shares.GetHotKeys("UnlockMouse");
                        setlblUnlockMouseTip(AirHotKeys.GetHotKeyString(hotkey, true));
                    }
                    break;
                case "NormalMouseDirection":
                case "MouseModeClick":
                case "MouseSensity":
                case "MouseWheelSensity":
                case "TerminateTime":
                case "LaunchAtLogin":
                    break;
                default:
                    loadSetting();
                    break;
            }
        }

        /// <summary>
        /// Each show recomputes the AirPlay tab layout and toggle image and returns to the first
        /// tab. The window is shown in the finally block, so it still appears if layout throws; the
        /// error is only logged.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            try
            {
                loadAirPlayServerSetting();
                setbtnAirPlayState(AirConfig.Shares.AirPlayServerStatus);
                tabView.SelectAt(0);
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "ShowWindow");
            }
            finally
            {
                base.ShowWindow(sender);
            }
        }

        /// <summary>
        /// Works like the override but opens the tab at index showPage, where -1 keeps the last
        /// selected tab; base.ShowWindow receives null as sender.
        /// </summary>
        public void ShowWindow(int showPage)
        {
            try
            {
                loadAirPlayServerSetting();
                setbtnAirPlayState(AirConfig.Shares.AirPlayServerStatus);
                if (showPage != -1)
                    tabView.SelectAt(showPage);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ShowWindow");
            }
            finally
            {
                base.ShowWindow(null);
            }

        }
        /// <summary>
        /// Copies AirConfig values into the basic- and control-tab controls, then reloads the
        /// trusted devices. It runs at the end of initControls and for any unlisted key in
        /// AirConfig_PropertyChanged.
        /// </summary>
        void loadSetting()
        {
            btnAllowUsbConnect.State = AirConfig.Shares.AllowUsbConnect ? NSCellStateValue.On : NSCellStateValue.Off;
            // Popup indices map directly to config integers. btnLang's index is the LanguageEnum
            // value, the same mapping btnLang_Action uses when writing it back.
            btnLang.SelectItem((int)AirConfig.Shares.Language);
            btnImageQuality.SelectItem(AirConfig.Shares.ImageQuality);
            btnImageFrames.SelectItem(AirConfig.Shares.ImagePreset);
            btnAndroidImageQuality.SelectItem(AirConfig.Shares.ImageQualityAndroid);
            chkHideDock.State = AirConfig.Shares.HideDock ? NSCellStateValue.On : NSCellStateValue.Off;
            chkAutoStartup.State = AirConfig.Shares.AutoStart ? NSCellStateValue.On : NSCellStateValue.Off;

            // Only one radio is switched on here and the other keeps its state;
            // radClickMode_Activated keeps the pair opposite when the user clicks.
            if (AirConfig.Shares.MouseModeClick)
            {
                radClickMode.State = NSCellStateValue.On;
            }
            else
            {
                radTouch.State = NSCellStateValue.On;
            }
            sliderMouseMove.IntValue = AirConfig.Shares.MouseSensity;
            chkMouseDirect.State = AirConfig.Shares.NormalMouseDirection ? NSCellStateValue.On : NSCellStateValue.Off;
            // Goes through setAndroidFrames, which turns on the radio with the matching title and
            // falls back to 60 when none matches.
            setAndroidFrames = AirConfig.Shares.ImageFpsAndroid;
            
            loadTrustDevices();
        }

        /// <summary>
        /// Rebuilds the trusted-device rows from AirConfig's dictionary of device ID to
        /// "Name^flag". For example, "Desk^1" gives Always true, while "Desk^0" or a bare "Desk"
        /// gives Always false. With a null dictionary the cleared source stays empty, and the table
        /// reloads in either case.
        /// </summary>
        private void loadTrustDevices()
        {
            NSMutableDictionary trustDevices = AirConfig.Shares.TrustDevices;
            _trustDeviceDB.Clear();
            if (trustDevices != null)
            {
                var trustDeviceList = new List<TrustDeviceInfo>();
                for (nuint i = 0; i < trustDevices.Count; i++)
                {
                    string androidID = trustDevices.Keys[i].ToString();
                    string[] nameremind = trustDevices.Values[i].ToString().Split(new char[] { '^' });
                    trustDeviceList.Add(new TrustDeviceInfo
                    {
                        Name = nameremind[0],
                        ID = androidID,
                        Always = nameremind.Length > 1 ? nameremind[1] == "1" : false,
                    });
                }
                _trustDeviceDB.Items = trustDeviceList;
            }
            tbvNearby.ReloadData();
        }
        void initControlImages()
        {

        }
        /// <summary>
        /// Wires every control to its handler after initControls and InitControlTitles have
        /// prepared them. Popups, checkboxes, the slider and the frame radios use selectors
        /// matching the [Export] names below, and the other buttons use C# Activated events.
        /// Calling this method twice would attach every handler and both key monitors a second
        /// time.
        /// </summary>
        void initControlActions()
        {
            btnLang.Action = new Selector("btnLang_Action:");
            btnImageQuality.Action = new Selector("btnImageQuality_Action:");
            btnImageFrames.Action = new Selector("btnImageFrames_Action:");
            chkOutputVideoInfo.Action = new Selector("chkOutputVideoInfo_Action:");
            // All six frame radios share radFrames_Action, which reads the frame rate from the
            // clicked radio's title.
            radFrame20.Action = new Selector("radFrames_Action:");
            radFrame40.Action = new Selector("radFrames_Action:");
            radFrame60.Action = new Selector("radFrames_Action:");
            radFrame80.Action = new Selector("radFrames_Action:");
            radFrame100.Action = new Selector("radFrames_Action:");
            radFrame120.Action = new Selector("radFrames_Action:");
            btnAndroidImageQuality.Action = new Selector("btnAndroidImageQuality_Action:");
            chkHideDock.Action = new Selector("chkHideDock_Action:");
            chkAutoStartup.Action = new Selector("chkAutoStartup_Action:");

            sliderMouseMove.Action = new Selector("sliderMouseMove_Action:");
            radClickMode.Activated += radClickMode_Activated;
            radTouch.Activated += radClickMode_Activated;
            btnBackKey.Activated += btnKey_Activated;
            btnHomeKey.Activated += btnKey_Activated;
            btnRecentKey.Activated += btnKey_Activated;
            btnNotifyKey.Activated += btnKey_Activated;
            btnControlKey.Activated += btnKey_Activated;
            btnUnlockMouseKey.Activated += btnKey_Activated;
            btnScrollUpKey.Activated += btnKey_Activated;
            btnScrollDownKey.Activated += btnKey_Activated;
            btnBackCancel.Activated += btnKeyCancel_Activated;
            btnHomeCancel.Activated += btnKeyCancel_Activated;
            btnRecentCancel.Activated += btnKeyCancel_Activated;
            btnNotifyCancel.Activated += btnKeyCancel_Activated;
            btnControlCancel.Activated += btnKeyCancel_Activated;
            btnUnlockMouseCancel.Activated += btnKeyCancel_Activated;
            btnScrollUpCancel.Activated += btnKeyCancel_Activated;
            btnScrollDownCancel.Activated += btnKeyCancel_Activated;
            btnEditName.Activated += btnEditName_Activated;
            btnSaveName.Activated += btnSaveName_Activated;
            btnCancelEdit.Activated += btnCancelEdit_Activated;
            chkMouseDirect.Activated += chkMouseDirect_Activated;
            tabView.DidSelect += tabView_DidSelect;
            btnAutoStartAirPlay.Activated += btnAutoStartAirPlay_Activated;
            btnAirPlayState.Activated += btnAirPlayState_Activated;
            btnAllowUsbConnect.Activated += btnAllowUsbConnect_Activated;
            //响应设置快捷键时候的按键
            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, (theEvent) =>
            {
                // Local monitors receive key events for this application only. Each returns the
                // event unchanged, so it still reaches the focused control, and keyEvent ignores
                // everything while the window is inactive. The monitor handles are not kept, so
                // nothing here removes them.
                keyEvent(theEvent, NSEventMask.KeyDown);
                return theEvent;
            });
            //捕获按下虚拟按键的时候按键
            NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.FlagsChanged, (theEvent) =>
            {
                // FlagsChanged fires when a modifier alone is pressed or released. This lets
                // keyEvent show a partial combination, such as a lone Control sign, before the
                // main key arrives.
                keyEvent(theEvent, NSEventMask.FlagsChanged);
                return theEvent;
            });
            // Casts the field to ActionTextField to receive key equivalents while the name is
            // being edited.
            ActionTextField txtEditDeviceName_ = txtEditDeviceName.ToObject<ActionTextField>();
            txtEditDeviceName_.CanChangeRange = true;
            txtEditDeviceName_.KeyEquivalentEvent += (sender, theEvent) =>
            {
                // With Control held, key codes 36 and 0x4C are swallowed by returning true, and
                // nothing is saved. Without Control, the same codes save a non-empty, trimmed
                // name, and the handler still returns false so normal handling continues.
                if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
                {
                    if (theEvent.KeyCode == 36 ||
                        theEvent.KeyCode == 0x4C)
                        return true;
                }
                else
                {
                    if (theEvent.KeyCode == 36 ||
                                theEvent.KeyCode == 0x4C)
                    {
                        if (txtEditDeviceName.StringValue.IsNotEmpty())
                        {
                            saveDeviceName(txtEditDeviceName.StringValue.Trim());
                        }
                    }
                }
                return false;
            };
            // Returning true marks insertNewlineIgnoringFieldEditor: as handled, so it never puts
            // a line break into the single-line name. Every other command, including plain
            // insertNewline:, is left to the default behaviour.
            txtEditDeviceName.DoCommandBySelector = (control, textView, commandSelector) =>
            {
                switch (commandSelector.Name)
                {
                    case "insertNewline:":
                        return false;
                    case "insertNewlineIgnoringFieldEditor:":
                        return true;
                    default:
                        return false;

                }
            };
        }


        /// <summary>
        /// Hides any earlier tip first. A name containing any character of tbCommon.InvalidFileName
        /// is rejected with a tip over the name row, and the edit field stays open. Otherwise the
        /// name is stored in AirConfig, the row returns to display state 0, and AirSocket is called
        /// back with DeviceNameChanged.
        /// </summary>
        void saveDeviceName(string newName)
        {
            GuidTipController.Shares.HideTip("saveDeviceName");
            if (newName.IndexOfAny(tbCommon.InvalidFileName.ToCharArray()) >= 0)
            {
                string invalidFileName = string.Format(ResourcesHelper.GetString("Common_rename_formatfailed_cus"), tbCommon.InvalidFileName);
                GuidTipController.Shares.ShowTip("saveDeviceName", txtDeviceName.Superview, invalidFileName, 5, null);
            }
            else
            {
                AirConfig.Shares.DeviceName = newName;
                settxtDeviceName(newName);
                AirSocket.Shares.OnCallBack(AirMsgType.DeviceNameChanged);
            }
        }
        /// <summary>
        /// Maps the selected tab's nib identifier to an AirModelKey and passes it to
        /// collectBehavior. A tab with no identifier, or an identifier not listed, sends nothing.
        /// </summary>
        private void tabView_DidSelect(object sender, NSTabViewItemEventArgs e)
        {
            if (e.Item.Identifier == null) return;
            string identifier = e.Item.Identifier.ToString();
            AirModelKey ak = AirModelKey.None;
            switch (identifier)
            {
                case "base":
                    ak = AirModelKey.SelectedBaseTab;
                    break;
                case "control":
                    ak = AirModelKey.SelectedControlTab;
                    break;
                case "airplay":
                    ak = AirModelKey.SelectedAirPlayTab;
                    break;
                case "usbplay":
                    ak = AirModelKey.SelectedUsbPlayTab;
                    break;
                case "trustdevices":
                    ak = AirModelKey.SelectedTrustDevicesTab;
                    break;
            }
            if (ak != AirModelKey.None)
                collectBehavior(ak);
        }
        /// <summary>
        /// Flips AllowUsbConnect, redraws its toggle image from the new value and reports it as "1"
        /// or "0".
        /// </summary>
        private void btnAllowUsbConnect_Activated(object sender, EventArgs e)
        {
            if (AirConfig.Shares.AllowUsbConnect)
                AirConfig.Shares.AllowUsbConnect = false;
            else
                AirConfig.Shares.AllowUsbConnect = true;

            setbtnAllowUsbConnectState(AirConfig.Shares.AllowUsbConnect);
            collectBehavior(AirModelKey.ClickAllowUsbAutoConnect, AirConfig.Shares.AllowUsbConnect ? "1" : "0");
        }

        /// <summary>
        /// Toggles the AirPlay service. Stopping goes through closeAirPlayService, which may ask
        /// for confirmation first. Starting passes a fresh GUID to iOSAirPlay.StartService and then
        /// records the state through setAirplayServerStatus. If StartService throws, the exception
        /// is logged and the stored state and toggle image are left unchanged.
        /// </summary>
        private void btnAirPlayState_Activated(object sender, EventArgs e)
        {
            try
            {
                if (AirConfig.Shares.AirPlayServerStatus)
                {
                    closeAirPlayService();
                }
                else
                {
                    iOSAirPlay.StartService(SeldeVia.Common.NewGuid());
                    setAirplayServerStatus = true;
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception,"btnAirPlayState_Activated");
            }
        }

        /// <summary>
        /// When an AirPlay window exists, an alert sheet asks first, and only response code 1001
        /// stops the service. In that case every "castmain" window that is running an AirPlay
        /// device is also closed. With no such window the service stops at once. Any other response
        /// leaves the service and config untouched.
        /// </summary>
        private void closeAirPlayService()
        {
            if (AppDelegate.Shares.ExistsAirPlayWindow())
            {
                AirAlert airPlayAlert = new AirAlert(SeldeVia.Common.GetApplicationName(), "Common_Cancel".LocalString(), "Common_close".LocalString(), "Cast_AirPlay_Setting_Close_Text".LocalString(), AirAlertButtonEnum.Alternate);
                airPlayAlert.Alert.BeginSheetForResponse(Window, code =>
                {
                    if (code == 1001)
                    {
                        iOSAirPlay.StopService("MCSettingController.closeAirPlayService");
                        setAirplayServerStatus = false;
                        foreach (var win in AppDelegate.Shares.Windows)
                        {
                            // Windows are matched by their "castmain" identifier, and their
                            // controllers must be CastMainController. Windows that are not
                            // running, or whose device is not AirPlay, stay open.
                            if (!win.Identifier.IsEmpty() && win.Identifier.Compare("castmain"))
                            {
                                CastMainController cmCtrl = win.WindowController.ToObject<CastMainController>();
                                if (cmCtrl.CurrentDevice != null && cmCtrl.CurrentDevice.IsAirPlay && cmCtrl.IsRunning)
                                    cmCtrl.CloseWindow(false, true,false,false);
                            }
                        }
                    }
                });
            }
            else
            {
                iOSAirPlay.StopService("MCSettingController.closeAirPlayService");
                setAirplayServerStatus = false;
            }
        }

        /// <summary>
        /// Write-only helper: one assignment updates AirConfig, the toggle image and the behaviour
        /// report together, keeping them in step after a toggle.
        /// </summary>
        private bool setAirplayServerStatus
        {
            set
            {
                AirConfig.Shares.AirPlayServerStatus = value;
                setbtnAirPlayState(value);
                collectBehavior(AirModelKey.ClickAirPlayServerStatus,value ? "1" : "0");
            }
        }
        /// <summary>
        /// The on state uses a .tiff image and the off state a .png, the same pair used by the USB
        /// and auto-start toggles.
        /// </summary>
        private void setbtnAirPlayState(bool state)
        {
            btnAirPlayState.Image = state ? NSImage_Extension.LocalImage("Cast_Status_On.tiff") : NSImage_Extension.LocalImage("Cast_Status_Off.png");
        }
        private void setbtnAllowUsbConnectState(bool state)
        {
            btnAllowUsbConnect.Image = state ? NSImage_Extension.LocalImage("Cast_Status_On.tiff") : NSImage_Extension.LocalImage("Cast_Status_Off.png");
        }
        /// <summary>
        /// Flips AutoStartAirPlay, redraws the toggle from config through setbtnAutoStartAirPlay
        /// and reports the new value.
        /// </summary>
        private void btnAutoStartAirPlay_Activated(object sender, EventArgs e)
        {
            if (AirConfig.Shares.AutoStartAirPlay)
                AirConfig.Shares.AutoStartAirPlay = false;
            else
                AirConfig.Shares.AutoStartAirPlay = true;

            setbtnAutoStartAirPlay();

            collectBehavior(AirModelKey.ClickAutoStartAirPlay, AirConfig.Shares.AutoStartAirPlay ? "1" : "0");
        }
        private void setbtnAutoStartAirPlay()
        {
            btnAutoStartAirPlay.Image = AirConfig.Shares.AutoStartAirPlay ? NSImage_Extension.LocalImage("Cast_Status_On.tiff") : NSImage_Extension.LocalImage("Cast_Status_Off.png");
        }
        /// <summary>
        /// Any state other than Off, mixed included, counts as enabled.
        /// </summary>
        private void chkMouseDirect_Activated(object sender, EventArgs e)
        {
            AirConfig.Shares.NormalMouseDirection = chkMouseDirect.State != NSCellStateValue.Off;
            collectBehavior(AirModelKey.ClickNormalMouseDirection, AirConfig.Shares.NormalMouseDirection ? "1" : "0");
        }

        /// <summary>
        /// Cancelling a rename hides the tip and redisplays the stored AirConfig name, which also
        /// hides the edit field and discards the typed text.
        /// </summary>
        private void btnCancelEdit_Activated(object sender, EventArgs e)
        {
            GuidTipController.Shares.HideTip("btnCancelEdit_Activated");
            collectBehavior(AirModelKey.ClickCancelDeviceName);
            settxtDeviceName(AirConfig.Shares.DeviceName);//缓存的设备名字恢复
        }

        /// <summary>
        /// An empty field is ignored without feedback; otherwise the trimmed text goes through
        /// saveDeviceName's validation.
        /// </summary>
        private void btnSaveName_Activated(object sender, EventArgs e)
        {
            collectBehavior(AirModelKey.ClickSaveDeviceName);
            if (txtEditDeviceName.StringValue.IsNotEmpty())
            {
                var newName = txtEditDeviceName.StringValue.Trim();
                saveDeviceName(newName);
            }
        }

        /// <summary>
        /// Opens edit mode (state 1), prefilled with the stored name.
        /// </summary>
        private void btnEditName_Activated(object sender, EventArgs e)
        {
            collectBehavior(AirModelKey.ClickEditDeviceName);
            settxtDeviceName(AirConfig.Shares.DeviceName, 1);
        }
        /// <summary>
        /// Maps a cancel button to its hotkey button and config name, and ignores any other sender.
        /// If that hotkey is currently being recorded, cancel only ends recording, and the
        /// currSetupHotkey setter restores the stored title. Otherwise the stored hotkey is set to
        /// "" in AirConfig, and the button shows the record prompt with its cancel button hidden.
        /// </summary>
        private void btnKeyCancel_Activated(object sender, EventArgs e)
        {
            var keyCancel = sender.ToObject<NSButton>();
            NSButton keyBtn = null;
            string keyName = "";
            if (keyCancel == btnBackCancel)
            {
                keyBtn = btnBackKey;
                keyName = "Back";
            }
            else if (keyCancel == btnHomeCancel)
            {
                keyBtn = btnHomeKey;
                keyName = "Home";
            }
            else if (keyCancel == btnRecentCancel)
            {
                keyBtn = btnRecentKey;
                keyName = "Recent";
            }
            else if (keyCancel == btnNotifyCancel)
            {
                keyBtn = btnNotifyKey;
                keyName = "Notice";
            }
            else if (keyCancel == btnControlCancel)
            {
                keyBtn = btnControlKey;
                keyName = "ControlCenter";
            }
            else if (keyCancel == btnUnlockMouseCancel)
            {
                keyBtn = btnUnlockMouseKey;
                keyName = "UnlockMouse";
            }
            else if (keyCancel == btnScrollUpCancel)
            {
                keyBtn = btnScrollUpKey;
                keyName = "ScrollUp";
            }
            else if (keyCancel == btnScrollDownCancel)
            {
                keyBtn = btnScrollDownKey;
                keyName = "ScrollDown";
            }
            else
            {
                return;
            }
            if (currSetupHotkey == keyBtn)
            {
                currSetupHotkey = null;
                return;
            }
            keyBtn.State = NSCellStateValue.Off;
            setHotKeyTitle(keyBtn, "Setting_RecordHotkey_Text".LocalString());
            AirConfig.Shares.SetHotKeys(keyName, "");
        }
        /// <summary>
        /// Switches which hotkey button is recording. The outgoing button is reset first: its title
        /// is rebuilt from the stored combination, or set to the record prompt if none is stored or
        /// it renders empty, and its state goes Off. Order matters, because currSetupKey reads
        /// _currInputKey, so the old key name is looked up before the field is overwritten. The new
        /// button, if any, then shows the input prompt with its cancel button and is switched On.
        /// </summary>
        private NSButton currSetupHotkey
        {
            get
            {
                return _currInputKey;
            }
            set
            {
                if (_currInputKey != null)
                {
                    string hotKeys = AirConfig.Shares.GetHotKeys(currSetupKey);
                    if (hotKeys.IsNotEmpty())
                    {
                        string test = AirHotKeys.GetHotKeyString(hotKeys);
                        if (test.IsNotEmpty())
                        {
                            setHotKeyTitle(_currInputKey, test, true);
                        }
                        else
                        {
                            setHotKeyTitle(_currInputKey, "Setting_RecordHotkey_Text".LocalString());
                        }
                    }
                    else
                    {
                        setHotKeyTitle(_currInputKey, "Setting_RecordHotkey_Text".LocalString());
                    }
                    _currInputKey.State = NSCellStateValue.Off;
                }
                _currInputKey = value;
                if (value != null)
                {
                    setHotKeyTitle(_currInputKey, "Setting_InputHotkey_Text".LocalString(), true);
                    _currInputKey.State = NSCellStateValue.On;
                }
            }
        }
        /// <summary>
        /// Clicking the button that is already recording stops recording. Clicking another button
        /// moves recording to it and resets the previous one.
        /// </summary>
        private void btnKey_Activated(object sender, EventArgs e)
        {
            var keyBtn = sender.ToObject<NSButton>();
            if (currSetupHotkey == keyBtn)
            {
                currSetupHotkey = null;
                return;
            }
            currSetupHotkey = keyBtn;
        }

        /// <summary>
        /// Lays out the AirPlay tab from the top down in AppKit's bottom-up coordinates, so each
        /// element's y is the previous element's y minus its own height and a gap. It uses a
        /// 20-point top margin, a 31-point left inset, 16-point gaps and a 490-point maximum text
        /// width. The tab is first grown to at least the basic tab's size, because the title's
        /// position is measured from the basic tab's height.
        /// </summary>
        private void loadAirPlayServerSetting()
        {
            var leftMST = 20;
            nfloat leftMSTSpan = 31;
            var leftV16 = 16;
            var lblMaxWidth = 490;
            CGRect frame_iosBasic = tviBasic.View.Frame;
            if (tviAirPlay.View.Frame.Width < frame_iosBasic.Width || tviAirPlay.View.Frame.Height < frame_iosBasic.Height)
            {
                tviAirPlay.View.Frame = new CGRect(0, 0, frame_iosBasic.Width, frame_iosBasic.Height);
            }
            lblAirPlayTitle.SetAttribute(3, "Cast_AirPlay_Setting_Title".LocalString(), ThemeColor.BlackTextColor, NSTextAlignment.Left, ThemeFont.SystemFontRegular);
            var ts = lblAirPlayTitle.TextBounds(lblMaxWidth, 1000);
            // The title starts 20 points below the top. For example, with a 400-point tab and a
            // 17-point title, y = 400 - 17 - 20 = 363, and originY becomes 347.
            lblAirPlayTitle.Frame = new CGRect(new CGPoint(leftMSTSpan, frame_iosBasic.Height - ts.Height - leftMST), new CGSize(ts.Width + 20, ts.Height)).ToInt();
            var originY = lblAirPlayTitle.Frame.Y - leftV16;

            // The offline description is shown only when the user's feature flags lack AirPlay.
            // With no user the flags count as None, so the description is shown then too.
            bool iSValidFeatures = (AirSocket.Shares.User?.FeatureType ?? CastFeatureTypeEnum.None).HasFlag(CastFeatureTypeEnum.AirPlay);
            var scrollview = txtAirPlayDescription.Superview.Superview as NSScrollView;
            if (!iSValidFeatures)
            {
                // Only the first pass styles the text view and adds the link handler; later passes
                // just refresh the text and its size.
                bool descriptionIsInitial = !_hasLoadAirPlayServerSetting;
                //显示离线内容
                settxtAirPlayDescription(descriptionIsInitial);
                // The scroll view sits 6 points under the title, and the divider line then moves
                // below the scroll view instead of below the title.
                scrollview.SetFrameOrigin(new CGPoint(leftMSTSpan, lblAirPlayTitle.Frame.Y - scrollview.Frame.Height - 6).ToInt());
                originY = scrollview.Frame.Y - leftV16;
                _hasLoadAirPlayServerSetting = true;

            }
            scrollview.Hidden = iSValidFeatures;
            lineAirPlay.SetFrameOrigin(new CGPoint(lineAirPlay.Frame.X, originY).ToInt());

            lblAutoStartAirPlay.StringValue = "Cast_AirPlay_Setting_AutoStart_Text".LocalString();
            lblAutoStartAirPlay.SizeToFit();
            var st = lblAutoStartAirPlay.Frame;
            if (st.Width > lblMaxWidth - btnAirPlayState.Frame.Width)
            {
                ts = lblAutoStartAirPlay.TextBounds(lblMaxWidth, 1000);
                lblAutoStartAirPlay.Frame = new CGRect(new CGPoint(leftMSTSpan, lineAirPlay.Frame.Y - ts.Height - leftV16), new CGSize(ts.Width, ts.Height)).ToInt();
                st = lblAutoStartAirPlay.Frame;
                btnAutoStartAirPlay.SetFrameOrigin(new CGPoint(leftMSTSpan, st.Y - btnAutoStartAirPlay.Frame.Height - 6).ToInt());
            }
            else
            {
                lblAutoStartAirPlay.Frame = new CGRect(new CGPoint(leftMSTSpan, lineAirPlay.Frame.Y - st.Height - leftV16), new CGSize(st.Width, st.Height)).ToInt();
                st = lblAutoStartAirPlay.Frame;
                btnAutoStartAirPlay.SetFrameOrigin(new CGPoint((nfloat)st.Right + 6, (nfloat)st.Y + (st.Height - btnAutoStartAirPlay.Frame.Height) / 2).ToInt());
            }

            lblAirPlayState.StringValue = "Cast_AirPlay_Setting_Status_Text".LocalString();
            lblAirPlayState.SizeToFit();
            st = lblAirPlayState.Frame;
            if (st.Width > lblMaxWidth - btnAirPlayState.Frame.Width)
            {
                ts = lblAirPlayState.TextBounds(lblMaxWidth, 1000);
                lblAirPlayState.Frame = new CGRect(new CGPoint(leftMSTSpan, btnAutoStartAirPlay.Frame.Y - ts.Height - leftV16), new CGSize(ts.Width, ts.Height)).ToInt();
                st = lblAirPlayState.Frame;
                btnAirPlayState.SetFrameOrigin(new CGPoint(leftMSTSpan, st.Y - btnAirPlayState.Frame.Height - 6).ToInt());
            }
            else
            {
                lblAirPlayState.Frame = new CGRect(new CGPoint(leftMSTSpan, btnAutoStartAirPlay.Frame.Y - st.Height - leftV16), new CGSize(st.Width, st.Height)).ToInt();
                st = lblAirPlayState.Frame;
                btnAirPlayState.SetFrameOrigin(new CGPoint((nfloat)st.Right + 6, (nfloat)st.Y + (st.Height - btnAirPlayState.Frame.Height) / 2).ToInt());

            }
            // Both toggles are finally moved to the larger of their two left edges so they line
            // up. For example, toggles at x 206 and 266 both end up at 266.
            leftMSTSpan = btnAutoStartAirPlay.Frame.Left > btnAirPlayState.Frame.Left ? btnAutoStartAirPlay.Frame.Left : btnAirPlayState.Frame.Left;
            btnAutoStartAirPlay.SetFrameOrigin(new CGPoint(leftMSTSpan, btnAutoStartAirPlay.Frame.Y).ToInt());
            btnAirPlayState.SetFrameOrigin(new CGPoint(leftMSTSpan, btnAirPlayState.Frame.Y).ToInt());
     
        }
        /// <summary>
        /// 设置离线说明
        /// </summary>
        void settxtAirPlayDescription(bool isInitial)
        {
            // On the first call the text view gets its link colour, background, text colour and
            // paragraph style. It also gets a delegate whose "link" action reports ClickControlVip
            // and opens the premium page for the AirPlay upgrade.
            if (isInitial)
            {
                txtAirPlayDescription.SetLinkTextForeColor(ThemeColor.BlueColor);
                txtAirPlayDescription.BackgroundColor = ThemeColor.ControlColor;
                txtAirPlayDescription.TextColor = ThemeColor.SmokeBlackColor;
                txtAirPlayDescription.SetParagraphStyle(2, NSTextAlignment.Left, null, null, 12, true);
                var txtContentDelegate = new TBTextViewDelegate(txtAirPlayDescription, false);
                txtContentDelegate.CustomLinkAction += (sender, e) =>
                {
                    if (e.CellNode.Key.Compare("link"))
                    {
                        collectBehavior(AirModelKey.ClickControlVip);
                        AirHelper.GoGarroVikPremium(AirPayFromType.UpgradeAirPlay);
                    }
                };
            }
            
            string content = "Cast_AirPlay_Setting_Description".LocalString();
            // If no TBTextViewDelegate is attached at this point, one without a link handler is
            // attached before CreateAttributes builds the text.
            if (txtAirPlayDescription.Delegate?.ToObject<TBTextViewDelegate>() == null)
            {
                new TBTextViewDelegate(txtAirPlayDescription, false);
            }
            txtAirPlayDescription.CreateAttributes(content);
            tbTextView txtContent = txtAirPlayDescription.ToObject<tbTextView>();
            var scrContent = txtAirPlayDescription.Superview.Superview as NSScrollView;
            // The text is first measured with no width limit. If it is wider than the divider line
            // minus 60 points, it is measured again at that width so it wraps. The scroll view
            // then gets 6 extra points of width and the exact text height.
            CGSize ts = txtContent.GetContentSize(tbTextView.FLT_MAX);
            var root = scrContent.Superview.Frame;
            txtContent.AllowsDrawInsertionPoint = false;
            if (ts.Width > lineAirPlay.Frame.Width - 60)
            {
                ts = txtContent.GetContentSize(lineAirPlay.Frame.Width - 60);
            }
            scrContent.SetFrameSize(new CGSize(ts.Width + 6, ts.Height).ToInt());
            txtContent.FitHeight();
        }
        /// <summary>
        /// Shared handler for both local key monitors. While the window is active, Escape without
        /// modifiers cancels an open rename. Recording then continues only if a button is capturing
        /// and the control tab is selected. Held modifiers build both a display string and a mask
        /// of digits: Control 1, Option 2, Shift 4 and Command 3, joined with '^' in that order.
        /// </summary>
        private void keyEvent(NSEvent theEvent, NSEventMask eventMask)
        {

            if (!_isActivated) return;
            if (txtEditDeviceName.Hidden == false && eventMask == NSEventMask.KeyDown && (NSKey)theEvent.KeyCode == NSKey.Escape && AirHotKeys.ExistsMaskKey(theEvent) == false)
            {
                settxtDeviceName(AirConfig.Shares.DeviceName);//缓存的设备名字恢复
            }

            if (_currInputKey == null || this.tabView.Selected == null) return;
            if (this.tabView.Selected != this.tviControl) return;//修改快捷键，如果不是选中控制选项卡进入则返回
            string hotKey = "";
            string mask = "";
            // Example: Control+Shift with key code 5 gives the mask "1^4" and stores "1^4^5" in
            // _hotKeys, while key code 5 pressed alone stores "5".
            if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
            {
                hotKey = AirHotKeys.GetHotKeySign(NSEventModifierMask.ControlKeyMask);
                mask = "1";
            }
            if ((theEvent.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
            {
                hotKey += AirHotKeys.GetHotKeySign(NSEventModifierMask.AlternateKeyMask);
                if (mask.Length > 0) mask += "^2";
                else mask = "2";
            }
            if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
            {
                hotKey += AirHotKeys.GetHotKeySign(NSEventModifierMask.ShiftKeyMask);
                if (mask.Length > 0) mask += "^4";
                else mask = "4";
            }
            if ((theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
            {
                hotKey += AirHotKeys.GetHotKeySign(NSEventModifierMask.CommandKeyMask);
                if (mask.Length > 0) mask += "^3";
                else mask = "3";
            }

            // A modifier's own key code adds nothing, so a FlagsChanged event leaves only the
            // modifier signs in hotKey. Any other key appends its display name and records the
            // full combination for the capturing action.
            switch ((NSKey)theEvent.KeyCode)
            {
                case NSKey.RightShift:
                case NSKey.RightControl:
                case NSKey.RightOption:
                case NSKey.RightCommand:
                case NSKey.Shift:
                case NSKey.Control:
                case NSKey.Option:
                case NSKey.Command:
                    break;
                default:
                    if (mask.Length > 0)
                    {
                        hotKey += ((NSKey)theEvent.KeyCode).ToKeyString();
                        _hotKeys[currSetupKey] = mask + (mask.Length > 0 ? "^" : "") + ((int)theEvent.KeyCode);
                    }
                    else
                    {
                        hotKey = ((NSKey)theEvent.KeyCode).ToKeyString();
                        _hotKeys[currSetupKey] = "" + ((int)theEvent.KeyCode);
                    }
                    break;
            }
            // The title shows whatever is held so far. Releasing every modifier leaves an empty
            // string, and the button falls back to its prompt.
            setHotKeyTitle(_currInputKey, hotKey, true);
            //当释放掉虚拟修饰按键的时候发现按键结果为空串，给出预警提示
            if (eventMask == NSEventMask.FlagsChanged && hotKey.IsEmpty())
            {
                setInputKeyDefaultText(_currInputKey);
            }
            // Only a real key press can finish recording. The combination must render to a string
            // that AirHotKeys accepts and must not equal another action's stored combination. On
            // either failure an alert is shown, the prompt is restored, and the method returns
            // with recording still active.
            if (eventMask == NSEventMask.KeyDown)
            {
                if (_hotKeys.ContainsKey(currSetupKey) && _hotKeys[currSetupKey].Length > 0)
                {
                    //重复的快捷键报错，检测无限制的快捷键冲突是否为有效的快捷键
                    string currentHotKey = _hotKeys[currSetupKey];
                    string test = AirHotKeys.GetHotKeyString(currentHotKey);
                    if (AirHotKeys.IsValidHotKey(test))
                    {
                        //如果是除去未定义快捷键，其他快捷键的冲突检测
                        string usedHotKey;
                        if (hasUsedHotKey(currSetupKey, currentHotKey, out usedHotKey))
                        {

                            showInvalidHotKey(usedHotKey, test);
                            // 如果是冲突问题引起的无效快捷键，恢复该快捷键
                            setInputKeyDefaultText(_currInputKey);
                            return;
                        }
                        else
                        {
                            // This is the only place a recorded combination is written to
                            // AirConfig.
                            AirConfig.Shares.SetHotKeys(currSetupKey, currentHotKey);
                        }
                    }
                    else
                    {
                        showInvalidHotKey("", test);
                        setInputKeyDefaultText(_currInputKey);
                        return;
                    }
                }
                // Recording ends by clearing the field directly rather than through
                // currSetupHotkey, so the newly typed title and its cancel button stay visible.
                _currInputKey.State = NSCellStateValue.Off;
                _currInputKey = null;
            }
        }

        /// <summary>
        /// Picks the prompt by the button's state. On means recording is still active, so it shows
        /// the input prompt with the cancel button. Off means it shows the record prompt without
        /// the cancel button.
        /// </summary>
        private void setInputKeyDefaultText(NSButton inputKey)
        {
            //恢复该快捷键的默认值
            if (inputKey.State == NSCellStateValue.On)
            {
                //仍然是输入快捷键的状态
                setHotKeyTitle(inputKey, "Setting_InputHotkey_Text".LocalString(), true);
            }
            else
            {
                //已经失去了输入快捷键的状态
                setHotKeyTitle(inputKey, "Setting_RecordHotkey_Text".LocalString());
            }
        }

        /// <summary>
        /// Compares hotKey with the stored value of each other action and returns the first match
        /// through usedKey. The action being set is skipped, so entering its own current
        /// combination again is not a conflict. usedKey stays "" when the result is false.
        /// </summary>
        private bool hasUsedHotKey(string setupKey, string hotKey, out string usedKey)
        {
            usedKey = "";
            foreach (string key in new string[] { "Back", "Home", "Recent", "Notice", "ControlCenter", "UnlockMouse", "ScrollUp", "ScrollDown" })
            {
                if (!key.Compare(setupKey))
                {
                    string value = AirConfig.Shares.GetHotKeys(key);
                    if (hotKey.Compare(value))
                    {
                        usedKey = key;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Names the conflicting action in the message. When usedKey is "" (an invalid combination)
        /// or not listed, the application name is used instead.
        /// </summary>
        private void showInvalidHotKey(string usedKey, string hotKey)
        {
            var appName = SeldeVia.Common.GetApplicationName();
            switch (usedKey)
            {
                case "Back":
                    appName = "Common_Back".LocalString();
                    break;
                case "Home":
                    appName = "home".LocalString();
                    break;
                case "Recent":
                    appName = "Setting_RecentHotKey_Text".LocalString();
                    break;
                case "Notice":
                    appName = "Common_Notify".LocalString();
                    break;
                case "ControlCenter":
                    appName = "Setting_ControlCenterHotKey_Text".LocalString();
                    break;
                case "UnlockMouse":
                    appName = "Setting_UnlockMouse_Text".LocalString();
                    break;
                case "ScrollUp":
                    appName = "Cast_UpArrow_Text".LocalString();
                    break;
                case "ScrollDown":
                    appName = "Cast_DownArrow_Text".LocalString();
                    break;
            }


            // Both title and text are localized format strings: the title receives the hotkey, and
            // the text receives the hotkey and the action or application name.
            var invalidAlert = new AirAlert(string.Format("Setting_InvalidHotKey_Prompt_Title".LocalString(), hotKey), "Common_OK".LocalString(), string.Format("Setting_InvalidHotKey_Prompt_Text".LocalString(), hotKey, appName));
            showAlert(invalidAlert);
        }

        /// <summary>
        /// Must run on the main thread; other threads post the call with BeginInvokeOnMainThread
        /// and return immediately. The alert is remembered in _lastAlert so the close handler can
        /// dismiss it, and it is shown as a sheet on this window. Its response code is forwarded to
        /// the alert's OnAction before the alert window is ordered out.
        /// </summary>
        private void showAlert(AirAlert alert)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showAlert(alert);
                });
                return;
            }
            _lastAlert = alert;
            alert.Alert.BeginSheetForResponse(Window, code =>
            {
                alert.OnAction(code, 0);
                if (alert.Alert.Window != null || alert.Alert.Window != null)
                {
                    alert.Alert.Window.OrderOut(null);
                }
            });
        }

        /// <summary>
        /// Sets the text in black and sizes the button inside its box at origin (2, 2). With the
        /// cancel button shown, the button is 20 points narrower than the box to leave room for it;
        /// otherwise it is 2 points narrower. For example, a 120-point box gives a width of 100 or
        /// 118.
        /// </summary>
        private void setHotKeyTitle(NSButton hotButton, string title, bool showCancelButton = false)
        {
            hotButton.Title = title;
            hotButton.SetTextColor(ThemeColor.BlackColor);
            var btnFrame = hotButton.Frame;
            var sf = hotButton.Superview.Frame;
            getHotCancelButton(hotButton).Hidden = !showCancelButton;
            if (showCancelButton)
            {
                btnFrame = new CGRect(2, 2, sf.Width - 20, btnFrame.Height);
            }
            else
            {
                btnFrame = new CGRect(2, 2, sf.Width - 2, btnFrame.Height);
            }
            hotButton.Frame = btnFrame;
        }

        /// <summary>
        /// Any button not listed, btnControlKey included, gets btnControlCancel.
        /// </summary>
        private NSButton getHotCancelButton(NSButton keyBtn)
        {
            if (keyBtn == btnBackKey)
                return btnBackCancel;
            else if (keyBtn == btnHomeKey)
                return btnHomeCancel;
            else if (keyBtn == btnRecentKey)
                return btnRecentCancel;
            else if (keyBtn == btnNotifyKey)
                return btnNotifyCancel;
            else if (keyBtn == btnUnlockMouseKey)
                return btnUnlockMouseCancel;
            else if (keyBtn == btnScrollUpKey)
                return btnScrollUpCancel;
            else if (keyBtn == btnScrollDownKey)
                return btnScrollDownCancel;
            else
                return btnControlCancel;
        }
        /// <summary>
        /// Config name of the button currently capturing, or "" when none is capturing. It keys
        /// both _hotKeys and AirConfig's hotkeys, so these names must match the ones in
        /// hasUsedHotKey and btnKeyCancel_Activated.
        /// </summary>
        string currSetupKey
        {
            get
            {
                var key = "";
                if (_currInputKey == btnBackKey)
                    key = "Back";
                else if (_currInputKey == btnHomeKey)
                    key = "Home";
                else if (_currInputKey == btnRecentKey)
                    key = "Recent";
                else if (_currInputKey == btnNotifyKey)
                    key = "Notice";
                else if (_currInputKey == btnControlKey)
                    key = "ControlCenter";
                else if (_currInputKey == btnUnlockMouseKey)
                    key = "UnlockMouse";
                else if (_currInputKey == btnScrollUpKey)
                    key = "ScrollUp";
                else if (_currInputKey == btnScrollDownKey)
                    key = "ScrollDown";
                return key;
            }
        }

        /// <summary>
        /// Shared by both mouse-mode radios. The touch radio is set opposite to the click radio,
        /// and MouseModeClick is stored as "touch is off".
        /// </summary>
        private void radClickMode_Activated(object sender, EventArgs e)
        {
            if (radClickMode.State == NSCellStateValue.On)
            {
                radTouch.State = NSCellStateValue.Off;
            }
            else
            {
                radTouch.State = NSCellStateValue.On;
            }
            AirConfig.Shares.MouseModeClick = radTouch.State == NSCellStateValue.Off;
            collectBehavior(AirModelKey.ClickMouseMode, AirConfig.Shares.MouseModeClick ? "1" : "0");
        }

        /// <summary>
        /// The config is updated on every action the slider sends.
        /// </summary>
        [Export("sliderMouseMove_Action:")]
        void sliderMouseMove_Action(NSSlider sender)
        {
            AirConfig.Shares.MouseSensity = sliderMouseMove.IntValue;
        }
        /// <summary>
        /// Stores LaunchAtLogin, then registers or removes the login item; disabling also calls
        /// SMLoginItemSetEnabledHelper(false). The reported value is read back from
        /// AirConfig.AutoStart rather than taken from the checkbox.
        /// </summary>
        [Export("chkAutoStartup_Action:")]
        void chkAutoStartup_Action(NSButton sender)
        {
            bool bSetAutoStartup = chkAutoStartup.State == NSCellStateValue.On;
            AirConfig.Shares.SetValue("LaunchAtLogin", bSetAutoStartup ? "1" : "0");

            if (bSetAutoStartup)
            {
                Startup.EnableLogInItem();
            }
            else
            {
                Startup.DisenableLoginItem();
                Startup.SMLoginItemSetEnabledHelper(false);
            }
            collectBehavior(AirModelKey.AutoStartup, AirConfig.Shares.AutoStart ? "1" : "0");
        }
        /// <summary>
        /// Only showing the Dock icon takes effect here: the app's activation policy returns to
        /// Regular and the app is brought to the front. Hiding is only stored.
        /// </summary>
        [Export("chkHideDock_Action:")]
        void chkHideDock_Action(NSButton sender)
        {
            AirConfig.Shares.SetValue("HideDock", chkHideDock.State == NSCellStateValue.On ? "1" : "0");

            if (!AirConfig.Shares.HideDock)
            {
                NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            }
            collectBehavior(AirModelKey.HideDock, AirConfig.Shares.HideDock ? "1" : "0");
        }

        /// <summary>
        /// The selected index is cast straight to LanguageEnum, so the popup order filled from
        /// AirConfig.LanguageString must match the enum order.
        /// </summary>
        [Export("btnLang_Action:")]
        void btnLang_Action(NSButton sender)
        {
            AirConfig.Shares.Language = (LanguageEnum)((int)btnLang.IndexOfSelectedItem);
        }

        /// <summary>
        /// Popup indices are stored as they are and reported as text.
        /// </summary>
        [Export("btnImageQuality_Action:")]
        void btnImageQuality_Action(NSButton sender)
        {
            AirConfig.Shares.ImageQuality = (int)btnImageQuality.IndexOfSelectedItem;
            collectBehavior(AirModelKey.ClickiOSImageQuality, AirConfig.Shares.ImageQuality.ToString());
        }
        [Export("btnAndroidImageQuality_Action:")]
        void btnAndroidImageQuality_Action(NSButton sender)
        {
            AirConfig.Shares.ImageQualityAndroid = (int)btnAndroidImageQuality.IndexOfSelectedItem;
            collectBehavior(AirModelKey.ClickImageQualityAndroid, AirConfig.Shares.ImageQualityAndroid.ToString());
        }
        [Export("chkOutputVideoInfo_Action:")]
        void chkOutputVideoInfo_Action(NSButton sender)
        {
            
        }

        /// <summary>
        /// Stores the selected preset index and reports it.
        /// </summary>
        [Export("btnImageFrames_Action:")]
        void btnImageFrames_Action(NSButton sender)
        {
            AirConfig.Shares.ImagePreset = (int)btnImageFrames.IndexOfSelectedItem;
            collectBehavior(AirModelKey.ClickiOSImagePreset, AirConfig.Shares.ImagePreset.ToString());
        }
        /// <summary>
        /// The frame rate comes from the radio's title, so a title of "80" stores 80.
        /// setAndroidFrames then makes that radio the only one switched on.
        /// </summary>
        [Export("radFrames_Action:")]
        void radFrames_Action(NSButton sender)
        {
            int fps = sender.Title.ToInt32();
            AirConfig.Shares.ImageFpsAndroid = fps;
            setAndroidFrames = fps;
            collectBehavior(AirModelKey.ClickAndroidFrames, fps.ToString());
        }
        /// <summary>
        /// Switches on every frame radio whose numeric title equals the value and switches the rest
        /// off. If none matches, for example a value of 50, it writes 60 back to
        /// AirConfig.ImageFpsAndroid and turns radFrame60 on. Loading an unsupported rate therefore
        /// also changes the stored one.
        /// </summary>
        int setAndroidFrames
        {
            set
            {
                var match = false;
                var frameButtons = new []
                {
                    radFrame20,
                    radFrame40, radFrame60, radFrame80, radFrame100, radFrame120
                };
                foreach (var item in frameButtons)
                {
                    if (item.Title.ToInt32() == value)
                    {
                        item.State = NSCellStateValue.On;
                        match = true;
                    }
                    else
                    {
                        item.State = NSCellStateValue.Off;
                    }
                }
                if (!match)
                {
                    AirConfig.Shares.ImageFpsAndroid = 60;
                    radFrame60.State = NSCellStateValue.On;
                }
            }
        }
        /// <summary>
        /// Every behaviour report goes through here, with AirModelKey.Setting as the module and ""
        /// as the default value.
        /// </summary>
        void collectBehavior(AirModelKey key, string value = "")
        {
            TD.Shares.Collect(null, AirModelKey.Setting, key, value);
        }
        #endregion

        //Shows the window when it is created from code
        public override void WindowDidLoad()
        {
            // Setup order matters. initControls creates the trust data source and loads values,
            // InitControlTitles localizes the controls and sets the window frame at origin (0, 0),
            // and initControlActions attaches handlers. ToCenter runs last, after that final
            // resize. Any exception is logged, and the remaining steps are skipped.
            base.WindowDidLoad();
            try
            {
                // The autorelease pool releases native temporaries created during setup when the
                // method returns.
                using var autoReleasePool = new NSAutoreleasePool();
                initControls();
                InitControlTitles(ICWindowEventArgs.Empty);
                initControlImages();
                initControlActions();
                this.ToCenter();
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "MCSettingController.WindowDidLoad");
            }
        }

        /// <summary>
        /// Localizes every tab, label and popup, then sizes and places controls from the resulting
        /// text widths. It also restores each hotkey button's title from AirConfig and finally
        /// resizes the window in resetHotKeyViewPoint. WindowDidLoad passes
        /// ICWindowEventArgs.Empty.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            using var autoReleasePool = new NSAutoreleasePool();
            
            var viewFrame = viewUnlockMouseKey.Superview.Frame;
            // Gap between the unlock-mouse key box and the right edge of its container, measured
            // before any resizing; resetHotKeyViewPoint later widens the window to keep at least
            // this gap.
            nfloat hotkeyviewsplitwidth = viewFrame.Width - (viewUnlockMouseKey.Frame.Right);
            tviBasic.Label = ResourcesHelper.GetString("Setting_Tab_Basic_Title");
            tviNearby.Label = ResourcesHelper.GetString("Setting_Tab_Nearby_Title");
            tviControl.Label = "Setting_Control_Title".LocalString();
            tviAirPlay.Label = "Cast_Setting_AirPlaySerivce_Title".LocalString();
            tviUsbConnect.Label = "Cast_Select_UsbPlay_Text".LocalString();
            lblUsbPlayPrompt.StringValue = "Cast_UsbSetTakeEffect_Prompt".LocalString();
            lblUsbPlayPrompt.TextColor = ThemeColor.LightBlackColor;
            lblTrustTip.StringValue = "TrustDevice_Tips".LocalString();
            // The trust tip and the table share a centred 504-point column. The tip is placed at y
            // 10, and the table starts 10 points past the tip's far edge, with a height that
            // leaves a 10-point margin at the opposite edge. For example, a 400-point view with a
            // 30-point tip gives the table y 50 and height 340.
            float tableViewWith = 504f;
            var tsTrustTip = lblTrustTip.TextBounds(tableViewWith, 100);
            viewFrame = scrTrust.Superview.Frame;
            lblTrustTip.Frame = new CGRect((viewFrame.Width - tableViewWith) / 2, 10, tsTrustTip.Width + 10, tsTrustTip.Height).ToInt();
            scrTrust.Frame = new CGRect((viewFrame.Width - tableViewWith) / 2, lblTrustTip.Frame.Bottom + 10, tableViewWith, viewFrame.Height - lblTrustTip.Frame.Bottom - 20).ToInt();

            lblLang.StringValue = ResourcesHelper.GetString("Setting_Language");
            chkHideDock.Title = ResourcesHelper.GetString("Setting_HideDock");
            chkAutoStartup.Title = ResourcesHelper.GetString("Cast_Setting_AutoStartup");
            lblDeviceName.StringValue = "Cast_Setting_Header_Device_Title".LocalString();
            lblHotkeyTitle.StringValue = "Setting_Hotkey_Text".LocalString();
            lblUnlockMouse.StringValue = "Setting_UnlockMouse_Text".LocalString();
            lblRecentHotkey.StringValue = "Setting_RecentHotKey_Text".LocalString();
            lblControlCenter.StringValue = "Setting_ControlCenterHotKey_Text".LocalString();
            lblMouseModeTitle.StringValue = "Setting_MouseMode_Text".LocalString();
            radClickMode.Title = "Setting_MouseMode_Click_Text".LocalString();
            radClickMode.SizeToFit();
            radTouch.Title = "Setting_MouseMode_Touch_Text".LocalString();
            radTouch.SizeToFit();
            lbliosSupport134.StringValue = "Setting_iOSSupport1340_Text".LocalString();
            lbliosSupport134.TextColor = ThemeColor.BlackTextColor;
            lblMouseRoller.StringValue = "Setting_MouseRoller_Text".LocalString();
            lblMouseSensitive.StringValue = "Setting_MouseSensitive_Text".LocalString();
            lblBackHotkey.StringValue = "Common_Back".LocalString();
            lblHomeHotkey.StringValue = "home".LocalString();
            lblNotifyHotkey.StringValue = "Common_notifycenter_tips".LocalString();
            chkMouseDirect.Title = "Common_Enable".LocalString();
            lbliOSQuality.StringValue = "Cast_Setting_Quality_Text".LocalString();
            lbliOSImageFrames.StringValue = "Cast_Setting_Frames_Text".LocalString();
            lblAndroidImageQuality.StringValue = "Cast_Setting_Quality_Text".LocalString();
            lblAndroidIamgeFrames.StringValue = "Cast_Setting_Frames_Text".LocalString();
            lblScrollUpKey.StringValue = "Cast_UpArrow_Text".LocalString();
            lblScrollDownKey.StringValue = "Cast_DownArrow_Text".LocalString();
            nfloat lblMaxWidth = 0;
            // The four quality and frame labels are sized to fit, and the widest one sets a shared
            // column. For example, with the widest at 90 and lbliOSTitle at x 20, the labels sit
            // at x 28 and are 94 wide, and their controls start at x 126.
            foreach (var t in new[] {lbliOSQuality,lbliOSImageFrames,lblAndroidImageQuality,lblAndroidIamgeFrames})
            {
                t.SizeToFit();
                if (lblMaxWidth < t.Frame.Width)
                {
                    lblMaxWidth = t.Frame.Width;
                }
            }

            nfloat left = lbliOSTitle.Frame.Left + 8;
            NSView[,] matchTable = new NSView[,]
            {
                {lbliOSQuality,btnImageQuality },
                {lbliOSImageFrames,btnImageFrames },
                {lblAndroidImageQuality,btnAndroidImageQuality },
                {lblAndroidIamgeFrames,viewAndroidFrames }
            };
            for (int i = 0; i < matchTable.GetLength(0); i++)
            {
                matchTable[i, 0].Frame = new CGRect(left, matchTable[i, 0].Frame.Y, lblMaxWidth + 4, 17);
                matchTable[i, 1].Frame = new CGRect(left + lblMaxWidth + 8, matchTable[i, 1].Frame.Y, matchTable[i, 1].Frame.Width, matchTable[i, 1].Frame.Height);
            }
            lblAllowUsbConnect.StringValue = "Cast_UsbConnect_Text".LocalString();

            txtDeviceName.TextColor = ThemeColor.BlackTextColor;
            // Shows the stored name in display state 0.
            settxtDeviceName(AirConfig.Shares.DeviceName);
            // Each popup is filled from a '|'-separated list and reselects the stored index,
            // clamped to the last item.
            addNSPopupButtonItems(btnLang, AirConfig.Shares.LanguageString, (int)AirConfig.Shares.Language);
            addNSPopupButtonItems(btnImageQuality, "Cast_ImageQuality_Options".LocalString(), AirConfig.Shares.ImageQuality);
            addNSPopupButtonItems(btnImageFrames, "Cast_ImageFrames_Options".LocalString(), AirConfig.Shares.ImagePreset);
            addNSPopupButtonItems(btnAndroidImageQuality, "Cast_ImageQuality_Options".LocalString(), AirConfig.Shares.ImageQualityAndroid);
            // Tooltips are computed only now, after all titles have their localized text, because
            // they depend on the text widths.
            setControlsTip();
            

            // The hotkey boxes are widened before any titles are set, because setHotKeyTitle sizes
            // each button from its box width.
            setViewHotKeyWidth();
            string hotkey = "";
            hotkey = AirConfig.Shares.GetHotKeys("Back");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnBackKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnBackKey, "Setting_RecordHotkey_Text".LocalString());
            }
            hotkey = AirConfig.Shares.GetHotKeys("Home");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnHomeKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnHomeKey, "Setting_RecordHotkey_Text".LocalString());
            }

            hotkey = AirConfig.Shares.GetHotKeys("Recent");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnRecentKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnRecentKey, "Setting_RecordHotkey_Text".LocalString());
            }

            hotkey = AirConfig.Shares.GetHotKeys("Notice");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnNotifyKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnNotifyKey, "Setting_RecordHotkey_Text".LocalString());
            }

            hotkey = AirConfig.Shares.GetHotKeys("ControlCenter");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnControlKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnControlKey, "Setting_RecordHotkey_Text".LocalString());
            }

            hotkey = AirConfig.Shares.GetHotKeys("ScrollUp");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnScrollUpKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnScrollUpKey, "Setting_RecordHotkey_Text".LocalString());
            }

            hotkey = AirConfig.Shares.GetHotKeys("ScrollDown");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnScrollDownKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnScrollDownKey, "Setting_RecordHotkey_Text".LocalString());
            }

            hotkey = AirConfig.Shares.GetHotKeys("UnlockMouse");
            if (hotkey.IsNotEmpty())
            {
                setHotKeyTitle(btnUnlockMouseKey, AirHotKeys.GetHotKeyString(hotkey), true);
            }
            else
            {
                setHotKeyTitle(btnUnlockMouseKey, "Setting_RecordHotkey_Text".LocalString());
            }
            // hotkey still holds the UnlockMouse value because that key is read last, so this call
            // must stay after that block. It passes true as the second argument, as
            // AirConfig_PropertyChanged does.
            setlblUnlockMouseTip(AirHotKeys.GetHotKeyString(hotkey, true));
            try
            {
                // Sets header titles for the first two table columns. Indexing throws if the table
                // has fewer columns, and that exception is only logged.
                this.tbvNearby.TableColumns()[0].HeaderCell.Title = ResourcesHelper.GetString("Setting_Header_Device_Title");
                this.tbvNearby.TableColumns()[1].HeaderCell.Title = ResourcesHelper.GetString("Setting_Header_Trust_Title");
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "MCSettingController.InitControlTitles.HeaderCell.Title");
            }



            // Runs last, once label text is final, because it positions the boxes by label widths
            // and then resizes the window.
            resetHotKeyViewPoint(hotkeyviewsplitwidth);

        }
        /// <summary>
        /// Aligns all eight hotkey boxes 6 points right of the widest label, then grows the window.
        /// The width grows by how far the right gap fell below hotkeyviewsplitwidth. For example, a
        /// 600-point container with an original gap of 40 and a new right edge of 580 gives 580 +
        /// 40 - 600 = 20 extra points. The height grows by the unlock tip's height beyond 17, so a
        /// 51-point tip adds 34. The new frame is set at origin (0, 0).
        /// </summary>
        void resetHotKeyViewPoint(nfloat hotkeyviewsplitwidth)
        {
            NSTextField[] fields = new NSTextField[]
            {
                lblUnlockMouse,
                lblBackHotkey,
                lblHomeHotkey,
                lblRecentHotkey,
                lblNotifyHotkey,
                lblControlCenter,
                lblScrollUpKey,
                lblScrollDownKey
            };
            NSView[] ctrls = new NSView[]
            {
                viewUnlockMouseKey,
                viewBackKey,
                viewHomeKey,
                viewRecentKey,
                viewNotifyKey,
                viewControlKey,
                viewScrollUpKey,
                viewScrollDownKey,
            };
            nfloat maxWidthctrl = 0;
            nfloat maxRightctrl = 0;
            //计算ctrl下面的最大文本的最右边的位置
            foreach (NSTextField txt in fields)
            {
                // maxRightctrl takes the right edge of the widest label, which equals the
                // rightmost edge only when all labels start at the same x.
                txt.SizeToFit();
                if (txt.Frame.Width > maxWidthctrl)
                {
                    maxWidthctrl = txt.Frame.Width;
                    maxRightctrl = txt.Frame.Right;
                }
            }
            //调整视图坐标
            foreach (NSView view in ctrls)
            {
                var sf = view.Frame;
                view.SetFrameOrigin(new CGPoint(maxRightctrl + 6, sf.Y));
            }
            //调整视图宽度
            var contentFrame = viewUnlockMouseKey.Superview.Frame;
            var winRect = Window.Frame;
            nfloat winWidth = winRect.Width;
            nfloat winHeight = winRect.Height;
            if (contentFrame.Width - viewUnlockMouseKey.Frame.Right < hotkeyviewsplitwidth)
            {
                var exsit = viewUnlockMouseKey.Frame.Right + hotkeyviewsplitwidth - contentFrame.Width;
                winWidth = winWidth + exsit;
            }
            if (lblUnlockMouseTip.Frame.Height > 17)
            {
                winHeight = winHeight + (lblUnlockMouseTip.Frame.Height - 17);
            }
            Window.SetFrame(new CGRect(0, 0, winWidth, winHeight).ToInt(), true);
        }
        /// <summary>
        /// Measures both prompt titles on btnUnlockMouseKey. When the longer one is at least as
        /// wide as the button, all eight boxes grow by the difference. For example, an 80-point
        /// button with a 95-point prompt gives btnsplit -15, so each box grows by 15. If the
        /// prompts fit, nothing changes. The button's title set here is replaced later in
        /// InitControlTitles.
        /// </summary>
        void setViewHotKeyWidth()
        {
            var btnWidth = viewUnlockMouseKey.Frame.Width;
            var btnHeight = viewUnlockMouseKey.Frame.Height;
            var textBtnWidth = btnUnlockMouseKey.Frame.Width;
            nfloat maxTextBtnWidth = textBtnWidth;
            btnUnlockMouseKey.Title = "Setting_RecordHotkey_Text".LocalString();
            maxTextBtnWidth = btnUnlockMouseKey.AttributedTitle.Size.Width;
            btnUnlockMouseKey.Title = "Setting_InputHotkey_Text".LocalString();
            if (maxTextBtnWidth < btnUnlockMouseKey.AttributedTitle.Size.Width)
                maxTextBtnWidth = btnUnlockMouseKey.AttributedTitle.Size.Width;
            if (maxTextBtnWidth < textBtnWidth)
                return;
            //热键设置间隔
            nfloat btnsplit = textBtnWidth - maxTextBtnWidth;

            viewBackKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
            viewHomeKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
            viewNotifyKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
            viewRecentKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
            viewControlKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
            viewUnlockMouseKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
            viewScrollUpKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
            viewScrollDownKey.SetFrameSize(new CGSize(btnWidth - btnsplit, btnHeight).ToInt());
        }
        /// <summary>
        /// Fills the tip with the localized exit-control text containing the hotkey, caps it at 300
        /// points wide with a wrapped height, and keeps its x. Its y is radTouch's Frame.Top minus
        /// 4 minus the tip's own height. An empty hotKey clears the text but leaves the frame as it
        /// was.
        /// </summary>
        void setlblUnlockMouseTip(string hotKey)
        {
            if (hotKey.IsNotEmpty())
            {
                lblUnlockMouseTip.SetAttribute(2, string.Format("Cast_ExitiOSControl_Tip".LocalString(), hotKey), ThemeColor.LightBlackColor, NSTextAlignment.Left, ThemeFont.SystemFontOfSize(12));
                lblUnlockMouseTip.SizeToFit();
                //调整提示找个位置
                var textFrame = lblUnlockMouseTip.Frame;
                var left = textFrame.Left;
                var top = radTouch.Frame.Top - 4;
                nfloat maxWidth = 300;
                if (textFrame.Width > maxWidth)
                {
                    var textRect = lblUnlockMouseTip.TextBounds(maxWidth, 100);
                    lblUnlockMouseTip.SetFrameSize(new CGSize(maxWidth, textRect.Height));
                }
                lblUnlockMouseTip.SetFrameOrigin(new CGPoint(left, top - lblUnlockMouseTip.Frame.Height));
            }
            else
            {
                lblUnlockMouseTip.StringValue = "";
            }
        }
        /// <summary>
        /// Walks only the direct subviews of the view nested two levels under the content view. A
        /// button or text field whose text is wider than its frame gets the full text as tooltip,
        /// and the others have their tooltip cleared. If that hierarchy is not present, the
        /// indexing throws and the exception is only logged.
        /// </summary>
        void setControlsTip()
        {
            try
            {
                var views = this.Window.ContentView.Subviews[0].Subviews[0].Subviews;
                foreach (var view in views)
                {
                    if (view.GetType().IsEqualOrSubclassOf<NSButton>())
                    {
                        var btn = view as NSButton;
                        if (btn.AttributedTitle.Size.Width > btn.Frame.Width)
                        {
                            btn.ToolTip = btn.Title;
                        }
                        else
                        {
                            btn.ToolTip = "";
                        }
                    }
                    else if (view.GetType().IsEqualOrSubclassOf<NSTextField>())
                    {
                        var txt = view as NSTextField;
                        if (txt.AttributedStringValue.Size.Width > txt.Frame.Width)
                        {
                            txt.ToolTip = txt.StringValue;
                        }
                        else
                        {
                            txt.ToolTip = "";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e , "MCSettingController.InitControlTitles.ToolTip");
            }
        }
        /// <summary>
        /// For example, "Low|High|Best" with selectedIndex 5 adds three items and selects index 2.
        /// Only the upper bound is clamped.
        /// </summary>
        void addNSPopupButtonItems(NSPopUpButton btn, string items, nint selectedIndex)
        {
            var itemsArray = items.Split('|');
            btn.RemoveAllItems();
            btn.AddItems(itemsArray);
            if (selectedIndex >= itemsArray.Length)
                selectedIndex = itemsArray.Length - 1;
            btn.SelectItem(selectedIndex);
        }
        /// <summary>
        /// Replaces the menu with one item naming the path. It uses the file manager's display name
        /// of the path without a trailing '/', or else the last '/' segment of the path as given,
        /// so "/a/b" gives "b". A non-empty otherMenu adds a separator and a second item.
        /// </summary>
        private void addPopupPathItems(NSPopUpButton btn, string path, string otherMenu)
        {
            var menuItemName = "";
            string[] folderPathArr = null;
            var abpath = "";
            abpath = path.TrimEnd(new[] { '/' });
            folderPathArr = path.Split(new char[] { '/' });
            menuItemName = Foundation.NSFileManager.DefaultManager.DisplayName(abpath);
            btn.RemoveAllItems();//先删除以前保存项
            if (!String.IsNullOrEmpty(menuItemName))
            {
                btn.Menu.AddItem(new NSMenuItem(menuItemName));
            }
            else
            {
                btn.Menu.AddItem(new NSMenuItem(folderPathArr[folderPathArr.Length - 1]));
            }
            if (!String.IsNullOrEmpty(otherMenu))
            {
                btn.Menu.AddItem(NSMenuItem.SeparatorItem);
                btn.Menu.AddItem(new NSMenuItem(otherMenu));
            }
        }
    }
}
