using System;
using System.Collections.Generic;
using System.Threading;
using CoreGraphics;
using Serilog;

namespace SeldeVia
{
    /// <summary>
    /// One phone driven from the cast window's controls. An iPhone is driven as a Bluetooth mouse
    /// and keyboard through libDIHConfig; an Android phone over USB (IsAndroid) through libscrcpy.
    /// </summary>
    public class BluetoothDevice
    {
        /// <summary>
        /// Largest move one relative mouse report carries.
        /// </summary>
        private const int ReportMax = 127;

        /// <summary>
        /// Reports of (-127, -127) that push the pointer into the top-left corner when
        /// MouseMaxClearCount is not set.
        /// </summary>
        private const int DefaultClearCount = 20;

        private const int HeartbeatMilliseconds = 3000;

        private const int AndroidActionDown = 0;

        private const int AndroidActionUp = 1;

        private const int AndroidActionMove = 2;

        private const byte HidLeftControl = 0xE0;

        private const byte HidLeftShift = 0xE1;

        private const byte HidLeftAlt = 0xE2;

        private const byte HidLeftGui = 0xE3;

        private readonly object moveLock = new object();

        /// <summary>
        /// Relative moves waiting for the move timer, one mouse report each.
        /// </summary>
        private readonly Queue<(double X, double Y, EventButton Buttons)> pendingMoves = new Queue<(double X, double Y, EventButton Buttons)>();

        /// <summary>
        /// Where the phone's pointer is, in device-screen coordinates; null when unknown, so the
        /// next move clears it into the corner first.
        /// </summary>
        private CGPoint? cursor;

        /// <summary>
        /// Moves below MouseMoveLimitMin wait here until they add up.
        /// </summary>
        private double remainderX;

        private double remainderY;

        private EventButton pressedButtons;

        private bool androidPressed;

        private CGSize productSize;

        private CGSize lastScreenSize;

        private Timer moveTimer;

        private Timer heartbeatTimer;

        public BluetoothDevice()
        {
            DeviceName = string.Empty;
            MacAddress = string.Empty;
            NormalMouseDirection = true;
            MouseSensity = 50;
            MouseWheelSensity = 30;
            TimerMoveInterval = 15;
        }

        internal BluetoothDevice(string clientId) : this()
        {
            ClientId = clientId;
        }

        /// <summary>
        /// The id libDIHConfig knows the phone by.
        /// </summary>
        internal string ClientId { get; private set; }

        public string DeviceName { get; set; }

        public string MacAddress { get; set; }

        public string Info
        {
            get
            {
                return string.Format("{0}({1}),connected:{2}", DeviceName, MacAddress, IsConnected);
            }
        }

        public bool IsConnected { get; set; }

        public bool IsAndroid { get; set; }

        /// <summary>
        /// iOS 13.4 or later: the pointer can be moved freely, so the cursor mode works.
        /// </summary>
        public bool IsOver1340 { get; set; }

        public int VersionNumber { get; set; }

        public bool IsiPad { get; private set; }

        /// <summary>
        /// When set, moves keep the cast screen's own scale instead of the product's point size.
        /// </summary>
        public bool IsUsePlusCoordinatesOnIOS16 { get; set; }

        /// <summary>
        /// Click mode: the phone is touched where the mouse clicks; otherwise the mouse drives the
        /// phone's pointer.
        /// </summary>
        public bool MouseModeClick { get; set; }

        /// <summary>
        /// Milliseconds between two relative mouse reports.
        /// </summary>
        public int TimerMoveInterval { get; set; }

        public int MouseMaxClearCount { get; set; }

        public bool PortraitLock { get; set; }

        /// <summary>
        /// 50 moves the pointer by the distance the mouse moved; higher is faster.
        /// </summary>
        public int MouseSensity { get; set; }

        public int MouseMoveLimitMin { get; set; }

        public int MouseMoveLimitMax { get; set; }

        public int MouseWheelSensity { get; set; }

        public bool NormalMouseDirection { get; set; }

        /// <summary>
        /// Takes the phone's screen size in points and kind from the product table, by model
        /// (product type such as "iPad8,1").
        /// </summary>
        public void FormatProduct(string model, Dictionary<string, iOsDeviceProductInfo> products)
        {
            iOsDeviceProductInfo info = null;
            if (!string.IsNullOrEmpty(model) && products != null)
            {
                products.TryGetValue(model, out info);
            }
            if (info != null)
            {
                productSize = info.Size;
                IsiPad = (info.DeviceType ?? string.Empty).IndexOf("iPad", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            else
            {
                productSize = new CGSize(0, 0);
                IsiPad = (model ?? string.Empty).StartsWith("iPad", StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool Connect()
        {
            if (IsAndroid)
            {
                IsConnected = true;
                return true;
            }
            try
            {
                DllHelper.DIH_Connect(ClientId);
                IsConnected = DllHelper.DIH_IsConnected(ClientId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.Connect");
                IsConnected = false;
            }
            return IsConnected;
        }

        public void DisConnect()
        {
            stopTimers();
            try
            {
                if (!IsAndroid && ClientId != null)
                {
                    DllHelper.DIH_DisConnect(ClientId);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.DisConnect");
            }
            IsConnected = false;
        }

        /// <summary>
        /// Checks the link every few seconds; a lost link is reported through
        /// MyBluetooth.ConnectChanged once.
        /// </summary>
        public void StartHeartbeat()
        {
            if (IsAndroid || ClientId == null || heartbeatTimer != null)
            {
                return;
            }
            heartbeatTimer = new Timer(state =>
            {
                try
                {
                    if (IsConnected && !DllHelper.DIH_IsConnected(ClientId))
                    {
                        IsConnected = false;
                        heartbeatTimer?.Dispose();
                        heartbeatTimer = null;
                        MyBluetooth.OnConnectChanged(this, new BluetoothConnectEventArgs() { Connected = false, EventSource = "Heartbeat" });
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "BluetoothDevice.Heartbeat");
                }
            }, null, HeartbeatMilliseconds, HeartbeatMilliseconds);
        }

        /// <summary>
        /// Starts sending the queued relative moves, one report every TimerMoveInterval ms.
        /// </summary>
        public void StartTimer()
        {
            if (moveTimer != null)
            {
                return;
            }
            int interval = Math.Max(1, TimerMoveInterval);
            moveTimer = new Timer(state => flushOne(), null, interval, interval);
        }

        /// <summary>
        /// Releases any pressed button and forgets the pointer position.
        /// </summary>
        public void Reset()
        {
            try
            {
                if (IsAndroid)
                {
                    androidPressed = false;
                }
                else if (pressedButtons != EventButton.None && IsConnected)
                {
                    sendReport(0, 0, EventButton.None);
                }
                pressedButtons = EventButton.None;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.Reset");
            }
            ResetCache();
        }

        /// <summary>
        /// Forgets the pointer position and drops moves not sent yet.
        /// </summary>
        public void ResetCache()
        {
            lock (moveLock)
            {
                pendingMoves.Clear();
                cursor = null;
                remainderX = 0;
                remainderY = 0;
            }
        }

        /// <summary>
        /// Pushes the pointer into the top-left corner, where its position is known again. With
        /// sendNow the reports go out at once, else through the move timer.
        /// </summary>
        public void SendClear(bool sendNow)
        {
            int count = MouseMaxClearCount > 0 ? MouseMaxClearCount : DefaultClearCount;
            lock (moveLock)
            {
                pendingMoves.Clear();
                remainderX = 0;
                remainderY = 0;
                cursor = new CGPoint(0, 0);
                if (!sendNow)
                {
                    for (int i = 0; i < count; i++)
                    {
                        pendingMoves.Enqueue((-ReportMax, -ReportMax, pressedButtons));
                    }
                    return;
                }
            }
            for (int i = 0; i < count; i++)
            {
                sendReport(-ReportMax, -ReportMax, pressedButtons);
            }
        }

        /// <summary>
        /// Takes the pointer to a device-screen point; without move only the known position is
        /// updated.
        /// </summary>
        public void SetPoint(CGPoint point, bool move)
        {
            lock (moveLock)
            {
                if (move && cursor.HasValue)
                {
                    queueMove(point, lastScreenSize);
                }
                cursor = point;
            }
        }

        /// <summary>
        /// One mouse event at a device-screen point. In cursor mode (iOS 13.4 or later, not click
        /// mode) the pointer is moved there relative to where it is; otherwise the screen is
        /// touched there.
        /// </summary>
        public void SendMouse(EventButton button, EventTouch touch, CGPoint location, CGSize screenSize, bool clearFirst)
        {
            try
            {
                lastScreenSize = screenSize;
                if (IsOver1340 && !MouseModeClick)
                {
                    lock (moveLock)
                    {
                        if (clearFirst || !cursor.HasValue)
                        {
                            SendClear(false);
                        }
                        queueMove(location, screenSize);
                    }
                    if (touch == EventTouch.TouchDown)
                    {
                        pressedButtons |= button;
                        queueButtons();
                    }
                    else if (touch == EventTouch.TouchUp)
                    {
                        pressedButtons &= ~button;
                        queueButtons();
                    }
                }
                else
                {
                    sendTouch(touch, location, screenSize);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.SendMouse");
            }
        }

        /// <summary>
        /// One touch on a USB-attached Android phone; moves count only while pressed.
        /// </summary>
        public void SendMouseForAndroid(EventButton button, EventTouch touch, CGPoint point)
        {
            try
            {
                if (touch == EventTouch.TouchDown)
                {
                    androidPressed = true;
                    AndroidUsbDll.mouse_action(AndroidActionDown, (int)point.X, (int)point.Y, 0);
                }
                else if (touch == EventTouch.TouchUp)
                {
                    if (androidPressed)
                    {
                        androidPressed = false;
                        AndroidUsbDll.mouse_action(AndroidActionUp, (int)point.X, (int)point.Y, 0);
                    }
                }
                else if (androidPressed)
                {
                    AndroidUsbDll.mouse_action(AndroidActionMove, (int)point.X, (int)point.Y, 0);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.SendMouseForAndroid");
            }
        }

        /// <summary>
        /// A key or text. On Android, Down presses and releases the key (Shift held when set) or
        /// types the text; KeyUp sends nothing more. On iOS, the key of the event goes down with
        /// its modifiers for Key (KeyDown) and comes up with them for KeyUp.
        /// </summary>
        public void SendKeyboard(EventKeyboard action, BluetoothKeyboardEventArgs e)
        {
            try
            {
                if (IsAndroid)
                {
                    if (action == EventKeyboard.KeyUp)
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(e.TextInput))
                    {
                        AndroidUsbDll.text_input_string(e.TextInput);
                    }
                    else
                    {
                        AndroidKeyCode? keyCode = toAndroidKeyCode(e.KeyCode);
                        if (keyCode.HasValue)
                        {
                            pressAndroidKey(keyCode.Value, e.Shift);
                        }
                    }
                    return;
                }
                if (e.NSEvent == null)
                {
                    return;
                }
                byte hid = MyKeyCode.GetHIDKeyCodeForMacOS(e.NSEvent.KeyCode);
                if (hid == 0)
                {
                    return;
                }
                List<byte> modifiers = modifierKeys((NSEventModifierFlags)(ulong)e.NSEvent.ModifierFlags);
                if (action == EventKeyboard.KeyUp)
                {
                    DllHelper.DIH_SendKeyEvent(ClientId, (uint)EventKeyboard.KeyUp, hid);
                    foreach (byte modifier in modifiers)
                    {
                        DllHelper.DIH_SendKeyEvent(ClientId, (uint)EventKeyboard.KeyUp, modifier);
                    }
                }
                else
                {
                    foreach (byte modifier in modifiers)
                    {
                        DllHelper.DIH_SendKeyEvent(ClientId, (uint)EventKeyboard.KeyDown, modifier);
                    }
                    DllHelper.DIH_SendKeyEvent(ClientId, (uint)EventKeyboard.KeyDown, hid);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.SendKeyboard");
            }
        }

        /// <summary>
        /// One key going down or up, by its macOS key code.
        /// </summary>
        public void SendKeyboard(EventKeyboard action, kVK key, string source)
        {
            try
            {
                byte hid = MyKeyCode.GetHIDKeyCodeForMacOS((ushort)key);
                EventKeyboard keyEvent = action == EventKeyboard.KeyUp ? EventKeyboard.KeyUp : EventKeyboard.KeyDown;
                Log.Debug("SendKeyboard->{0}:{1} {2}", source, keyEvent, key);
                DllHelper.DIH_SendKeyEvent(ClientId, (uint)keyEvent, hid);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.SendKeyboard");
            }
        }

        /// <summary>
        /// A swipe up the middle of the screen; slow takes more, smaller steps.
        /// </summary>
        public void SendSlideUp(CGSize screenSize, bool slow)
        {
            swipe(new CGPoint(screenSize.Width / 2, screenSize.Height * 0.7), new CGPoint(screenSize.Width / 2, screenSize.Height * 0.3), screenSize, slow);
        }

        public void SendSlideDown(CGSize screenSize, bool slow)
        {
            swipe(new CGPoint(screenSize.Width / 2, screenSize.Height * 0.3), new CGPoint(screenSize.Width / 2, screenSize.Height * 0.7), screenSize, slow);
        }

        /// <summary>
        /// Opens the control centre: a swipe down from the top-right corner.
        /// </summary>
        public void SendCenterControl(CGSize screenSize)
        {
            swipe(new CGPoint(screenSize.Width * 0.95, 1), new CGPoint(screenSize.Width * 0.95, screenSize.Height / 2), screenSize, false);
        }

        /// <summary>
        /// Opens the notifications: the notification panel on Android, a swipe down from the top
        /// edge on iOS.
        /// </summary>
        public void SendCenterNotify(CGSize screenSize)
        {
            if (IsAndroid)
            {
                try
                {
                    AndroidUsbDll.to_expand_notification_panel();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "BluetoothDevice.SendCenterNotify");
                }
                return;
            }
            swipe(new CGPoint(screenSize.Width * 0.3, 1), new CGPoint(screenSize.Width * 0.3, screenSize.Height / 2), screenSize, false);
        }

        public void SendHome()
        {
            if (IsAndroid)
            {
                pressAndroidKey(AndroidKeyCode.AKEYCODE_HOME, false);
                return;
            }
            sendControl(EventControl.Home);
        }

        /// <summary>
        /// The app switcher: Home pressed twice on iOS, the recent-apps key on Android.
        /// </summary>
        public void SendHomeDouble()
        {
            if (IsAndroid)
            {
                pressAndroidKey(AndroidKeyCode.AKEYCODE_APP_SWITCH, false);
                return;
            }
            sendControl(EventControl.Home);
            Thread.Sleep(100);
            sendControl(EventControl.Home);
        }

        /// <summary>
        /// The back key on Android; on iOS a swipe in from the left edge.
        /// </summary>
        public void SendBack(CGSize screenSize)
        {
            if (IsAndroid)
            {
                pressAndroidKey(AndroidKeyCode.AKEYCODE_BACK, false);
                return;
            }
            swipe(new CGPoint(1, screenSize.Height / 2), new CGPoint(screenSize.Width * 0.6, screenSize.Height / 2), screenSize, false);
        }

        /// <summary>
        /// Press at from, move to to in steps, release: through libscrcpy on Android, through the
        /// pointer in cursor mode, else as a touch.
        /// </summary>
        private void swipe(CGPoint from, CGPoint to, CGSize screenSize, bool slow)
        {
            int steps = slow ? 20 : 8;
            int pause = Math.Max(1, TimerMoveInterval);
            try
            {
                if (IsAndroid)
                {
                    SendMouseForAndroid(EventButton.Left, EventTouch.TouchDown, from);
                    for (int i = 1; i <= steps; i++)
                    {
                        Thread.Sleep(pause);
                        SendMouseForAndroid(EventButton.Left, EventTouch.TouchMove, lerp(from, to, (double)i / steps));
                    }
                    SendMouseForAndroid(EventButton.Left, EventTouch.TouchUp, to);
                    return;
                }
                if (IsOver1340 && !MouseModeClick)
                {
                    SendClear(true);
                    lastScreenSize = screenSize;
                    lock (moveLock)
                    {
                        queueMove(from, screenSize);
                    }
                    flushAll(pause);
                    pressedButtons |= EventButton.Left;
                    sendReport(0, 0, pressedButtons);
                    for (int i = 1; i <= steps; i++)
                    {
                        lock (moveLock)
                        {
                            queueMove(lerp(from, to, (double)i / steps), screenSize);
                        }
                        flushAll(pause);
                    }
                    pressedButtons &= ~EventButton.Left;
                    sendReport(0, 0, pressedButtons);
                    return;
                }
                sendTouch(EventTouch.TouchDown, from, screenSize);
                for (int i = 1; i <= steps; i++)
                {
                    Thread.Sleep(pause);
                    sendTouch(EventTouch.TouchMove, lerp(from, to, (double)i / steps), screenSize);
                }
                sendTouch(EventTouch.TouchUp, to, screenSize);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.swipe");
            }
        }

        private static CGPoint lerp(CGPoint from, CGPoint to, double t)
        {
            return new CGPoint(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t);
        }

        /// <summary>
        /// Queues the relative move from the known position to target, scaled to the phone's
        /// points and the sensitivity, cut into reports of at most MouseMoveLimitMax (127 when
        /// unset). Caller holds moveLock.
        /// </summary>
        private void queueMove(CGPoint target, CGSize screenSize)
        {
            CGPoint from = cursor ?? new CGPoint(0, 0);
            cursor = target;
            double scale = moveScale(screenSize);
            double dx = (target.X - from.X) * scale + remainderX;
            double dy = (target.Y - from.Y) * scale + remainderY;
            remainderX = 0;
            remainderY = 0;
            if (MouseMoveLimitMin > 0 && Math.Abs(dx) < MouseMoveLimitMin && Math.Abs(dy) < MouseMoveLimitMin)
            {
                remainderX = dx;
                remainderY = dy;
                return;
            }
            int step = MouseMoveLimitMax > 0 ? Math.Min(MouseMoveLimitMax, ReportMax) : ReportMax;
            while (Math.Abs(dx) >= 1 || Math.Abs(dy) >= 1)
            {
                double sx = Math.Max(-step, Math.Min(step, dx));
                double sy = Math.Max(-step, Math.Min(step, dy));
                pendingMoves.Enqueue((Math.Round(sx), Math.Round(sy), pressedButtons));
                dx -= sx;
                dy -= sy;
            }
        }

        /// <summary>
        /// A button change travels as a report without movement, in line with the moves.
        /// </summary>
        private void queueButtons()
        {
            lock (moveLock)
            {
                pendingMoves.Enqueue((0, 0, pressedButtons));
            }
            if (moveTimer == null)
            {
                flushAll(0);
            }
        }

        private double moveScale(CGSize screenSize)
        {
            double scale = 1;
            double screenShort = Math.Min((double)screenSize.Width, (double)screenSize.Height);
            double productShort = Math.Min((double)productSize.Width, (double)productSize.Height);
            if (!IsUsePlusCoordinatesOnIOS16 && screenShort > 0 && productShort > 0)
            {
                scale = productShort / screenShort;
            }
            if (MouseSensity > 0)
            {
                scale *= MouseSensity / 50.0;
            }
            return scale;
        }

        private void flushOne()
        {
            (double X, double Y, EventButton Buttons) move;
            lock (moveLock)
            {
                if (pendingMoves.Count == 0)
                {
                    return;
                }
                move = pendingMoves.Dequeue();
            }
            try
            {
                sendReport(move.X, move.Y, move.Buttons);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.flushOne");
            }
        }

        private void flushAll(int pause)
        {
            while (true)
            {
                lock (moveLock)
                {
                    if (pendingMoves.Count == 0)
                    {
                        return;
                    }
                }
                flushOne();
                if (pause > 0)
                {
                    Thread.Sleep(pause);
                }
            }
        }

        private void sendReport(double dx, double dy, EventButton buttons)
        {
            DllHelper.DIH_SendMouseEvent(ClientId, (uint)buttons, (float)dx, (float)dy, 0);
        }

        /// <summary>
        /// A touch at a device-screen point, given to the library as a fraction of the screen.
        /// </summary>
        private void sendTouch(EventTouch touch, CGPoint location, CGSize screenSize)
        {
            if (screenSize.Width <= 0 || screenSize.Height <= 0)
            {
                return;
            }
            DllHelper.DIH_SendTouchEvent(ClientId, (uint)touch, (float)(location.X / screenSize.Width), (float)(location.Y / screenSize.Height));
        }

        private void sendControl(EventControl control)
        {
            try
            {
                DllHelper.DIH_SendControlEvent(ClientId, (ushort)control);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.sendControl");
            }
        }

        /// <summary>
        /// Presses and releases the key, inside Shift when shift is set.
        /// </summary>
        private void pressAndroidKey(AndroidKeyCode keyCode, bool shift)
        {
            const int down = 0;
            const int up = 1;
            try
            {
                if (shift)
                {
                    AndroidUsbDll.keycode_action_string(AndroidKeyCode.AKEYCODE_SHIFT_LEFT, down, "shift");
                }
                AndroidUsbDll.keycode_action_string(keyCode, down, keyCode.ToString());
                AndroidUsbDll.keycode_action_string(keyCode, up, keyCode.ToString());
                if (shift)
                {
                    AndroidUsbDll.keycode_action_string(AndroidKeyCode.AKEYCODE_SHIFT_LEFT, up, "shift");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BluetoothDevice.pressAndroidKey");
            }
        }

        private static AndroidKeyCode? toAndroidKeyCode(System.Windows.Forms.Keys key)
        {
            switch (key)
            {
                case System.Windows.Forms.Keys.Enter:
                    return AndroidKeyCode.AKEYCODE_ENTER;
                case System.Windows.Forms.Keys.Back:
                    return AndroidKeyCode.AKEYCODE_DEL;
                case System.Windows.Forms.Keys.Escape:
                    return AndroidKeyCode.AKEYCODE_ESCAPE;
                case System.Windows.Forms.Keys.Home:
                    return AndroidKeyCode.AKEYCODE_MOVE_HOME;
                case System.Windows.Forms.Keys.End:
                    return AndroidKeyCode.AKEYCODE_MOVE_END;
                case System.Windows.Forms.Keys.Left:
                    return AndroidKeyCode.AKEYCODE_DPAD_LEFT;
                case System.Windows.Forms.Keys.Right:
                    return AndroidKeyCode.AKEYCODE_DPAD_RIGHT;
                case System.Windows.Forms.Keys.Up:
                    return AndroidKeyCode.AKEYCODE_DPAD_UP;
                case System.Windows.Forms.Keys.Down:
                    return AndroidKeyCode.AKEYCODE_DPAD_DOWN;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The HID usages of the modifier keys held in an event.
        /// </summary>
        private static List<byte> modifierKeys(NSEventModifierFlags flags)
        {
            List<byte> keys = new List<byte>();
            if ((flags & NSEventModifierFlags.Control) != 0)
            {
                keys.Add(HidLeftControl);
            }
            if ((flags & NSEventModifierFlags.Shift) != 0)
            {
                keys.Add(HidLeftShift);
            }
            if ((flags & NSEventModifierFlags.Option) != 0)
            {
                keys.Add(HidLeftAlt);
            }
            if ((flags & NSEventModifierFlags.Command) != 0)
            {
                keys.Add(HidLeftGui);
            }
            return keys;
        }

        private void stopTimers()
        {
            moveTimer?.Dispose();
            moveTimer = null;
            heartbeatTimer?.Dispose();
            heartbeatTimer = null;
        }
    }
}
