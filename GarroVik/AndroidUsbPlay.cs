/*
 * Mirrors an Android device's screen over USB through a native library. Start runs startUsbPlay on
 * a named background thread, which sets environment paths, registers three native callbacks and
 * launches the native session with command-line style arguments. Frames then arrive in
 * onVideoCallback, which wraps the raw pixel buffer in a CGImage and hands it to the device's
 * MirrorObject; the first frame also pulls device info and announces screen sharing. The
 * disconnect callback and Stop share the _isStoped and _isStarted flags, and the disconnect
 * callback also clears the callback fields so the next start registers them again.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using SeldeVia;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class AndroidUsbPlay : NSObject
    {
        /// <summary>
        /// Supplies the serial passed with -s and the MirrorObject that receives every forwarded
        /// frame.
        /// </summary>
        private AirDevice _device;
        /// <summary>
        /// Set by Stop and by the disconnect callback, cleared by Start; while true,
        /// onVideoCallback drops frames and Stop returns early.
        /// </summary>
        private bool _isStoped;
        /// <summary>
        /// Starts true, so a Stop before any frame arrives still calls stop_android; only the
        /// disconnect callback sets it false, and each forwarded frame sets it true again.
        /// </summary>
        private bool _isStarted = true;
        /// <summary>
        /// The three callback delegates live in fields so they stay reachable while native code may
        /// call them; null means not yet registered for the current session.
        /// </summary>
        private AndroidUsbDll.Android_VideoCallback_Delegate _videoCallback;
        private AndroidUsbDll.Android_VideoCallback_Disconnect_Delegate _videoCallback_Disconnect;
        private AndroidUsbDll.Android_SetClipboard_Delegate _setClipboardCallback;
        private CGColorSpace _colorSpace;
        public AndroidUsbPlay(AirDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Returns at once, while the session runs on a thread named startUsbPlay. Clearing
        /// _isStoped re-enables frame forwarding and lets a later Stop act again.
        /// </summary>
        [MTAThread]
        public void Start(int imagePreset, int imageQuality)
        {
            _isStoped = false;
            ThreadManager.Shares.Start("startUsbPlay", () =>
            {
                startUsbPlay(imagePreset, imageQuality);
            }, null, ThreadPriority.Normal);
        }

        /// <summary>
        /// Passes frame rate and height limit straight to the native library, separate from the
        /// arguments used at start.
        /// </summary>
        public void SetDisplay(int fps, int maxHeight)
        {
            AndroidUsbDll.set_display(fps, maxHeight);
        }

        private void startUsbPlay(int imagePreset, int imageQuality)
        {
            try
            {
                Utility.WaitSeconds(0.5, "AndroidUsbPlay.startUsbPlay");

                // The native library is given the adb and server paths through the process
                // environment, so these are set before start_android; the third argument 1
                // overwrites any existing value, and the relative paths resolve against the
                // working directory.
                AndroidUsbDll.setenv("ADB", "../Resources/Script/adb", 1);
                AndroidUsbDll.setenv("SCRCPY_SERVER_PATH", "../Resources/Script/android_server", 1);

                // Each callback is registered only while its field is null, which holds on the
                // first start and after a disconnect cleared them; IntPtr.Zero is passed as the
                // user data.
                if (_videoCallback == null)
                {
                    _videoCallback = onVideoCallback;
                    AndroidUsbDll.Android_VideoCallback(_videoCallback, IntPtr.Zero);
                }
                if (_videoCallback_Disconnect == null)
                {
                    _videoCallback_Disconnect = onVideoDisconnectCallback;
                    AndroidUsbDll.Android_VideoDisconnect(_videoCallback_Disconnect, IntPtr.Zero);
                }
                if (_setClipboardCallback == null)
                {
                    _setClipboardCallback = onSetClipboard;
                    AndroidUsbDll.Android_Clipboard(_setClipboardCallback);
                }

                // The quality picks a height cap: p720, p1080 and p480 map to 720, 1080 and 480,
                // and any other value keeps 1024.
                var imgQuality = (ImageQualityEnum)imageQuality;
                var maxSize = 8;
                var maxHeight = (float)1024;
                var exec_args = $"-s {_device.DeviceID} -p {AirConfig.Shares.AndroidPlayPort}";
                switch (imgQuality)
                {
                    case ImageQualityEnum.p720:
                        maxHeight = 720f;
                        break;
                    case ImageQualityEnum.p1080:
                        maxHeight = 1080f;
                        break;
                    case ImageQualityEnum.p480:
                        maxHeight = 480f;
                        break;
                }

                // Example: serial ABC, quality p720 and imagePreset 30 give "-s ABC -p <port>
                // --bit-rate 8M --max-fps 30 --max-size 720"; the float 720 prints without
                // decimals.
                exec_args += $" --bit-rate {maxSize}M --max-fps {imagePreset} --max-size {maxHeight}";
                Log.Write("start {0} with {1}", _device.Info, exec_args);
                AndroidUsbDll.start_android(exec_args);
                Log.Write("end {0} with {1}", _device.Info, exec_args);
            }
            catch (Exception ex)
            {
                // Any failure during setup or launch is logged and swallowed, so callers of Start
                // never see it.
                Log.Warning(ex, "Start");
            }
        }

        /// <summary>
        /// Called by native code with clipboard text from the device, which is copied into the
        /// local pasteboard.
        /// </summary>
        private void onSetClipboard(string text, int len)
        {
            Log.Write("onSetClipboard->{0}", text);
            PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(text);
        }

        /// <summary>
        /// Created once on first use and reused for every frame.
        /// </summary>
        private CGColorSpace colorSpace
        {
            get
            {
                if (_colorSpace == null)
                {
                    _colorSpace = CGColorSpace.CreateDeviceRGB();
                }
                return _colorSpace;
            }
        }

        /// <summary>
        /// Frames are dropped after Stop or disconnect, and when the device's mirror object reports
        /// it has stopped; exceptions are logged so none escape back into native code.
        /// </summary>
        private void onVideoCallback(IntPtr hUserData, string udid, IntPtr hVideoData, int rowSize, int imgWidth, int imgHeight, long packet_timestamp)
        {
            try
            {
                if (_isStoped)
                {
                    return;
                }
                if (_device == null || _device.MirrorObject.IsStopped)
                {
                    return;
                }

                _isStarted = true;
                // The buffer holds 4 bytes per pixel in little-endian, premultiplied alpha-first
                // order (BGRA in memory); a 1080 x 2400 frame is 10,368,000 bytes at 4320 bytes
                // per row.
                var imgDataLength = imgWidth * imgHeight * 4;
                var bitsPerComponent = (IntPtr)8;
                var bytePerRow = (IntPtr)(imgWidth * 4);
                var bitflag = CGBitmapFlags.ByteOrder32Little | CGBitmapFlags.PremultipliedFirst;
                CGImage cgImage = null;
                // The bitmap context draws on hVideoData directly, ToImage produces the image
                // passed on, and the pool drains autoreleased objects from this per-frame work.
                using (var pool = new NSAutoreleasePool())
                {
                    using (var context = new CGBitmapContext(hVideoData, imgWidth, imgHeight, bitsPerComponent, bytePerRow, colorSpace, bitflag))
                    {
                        cgImage = context.ToImage();
                    }
                }

                var item = new CGRect(0, 0, imgWidth, imgHeight);
                var args = new AirMirrorScreenshotArgs
                {
                    DisplayRect = item,
                    OutputRect = item,
                    IsFirst = _device.IsFirstImage,
                    CGImage = cgImage,
                    DataLength = imgDataLength,
                    Rotation = ScreenRotationEnum.Rotation0,
                    FromStream = true,
                    ScreenRotation = ScreenRotationEnum.Rotation0,
                    ImageMode = AirFeatureTypeEnum.Backup_AndroidDirect,
                    CurrentConnect = _device.MirrorObject.CurrentConnect,
                    ImageSize = item.Size,
                    MsgId = DateTimeHelper.CurrentPid
                };

                // On the first frame, device info is fetched and screen sharing is announced;
                // getDeviceInfo runs before the resolution check below, so the resolution it reads
                // is then compared with the actual frame size.
                if (args.IsFirst)
                {
                    this.getDeviceInfo();
                    AirSocket.Shares.OnCallBack(AirMsgType.StartScreensharing, _device);
                }

                // The resolution is replaced only when one is already known and differs from the
                // frame; an empty one stays empty. Example: info reports 1080 x 2400, frames
                // arrive at 720 x 1600, and 720 x 1600 replaces it.
                if (!_device.MirrorObject.DeviceResolution.IsEmpty)
                {
                    if (!_device.MirrorObject.DeviceResolution.Equals(item))
                    {
                        _device.MirrorObject.DeviceResolution = item;
                    }
                }
                _device.MirrorObject.OnScreenshotCallback(args);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, nameof(onVideoCallback));
            }
        }

        /// <summary>
        /// Reads an ANSI JSON string from the native library; a zero pointer, an empty string or
        /// unparsable JSON leaves the device untouched.
        /// </summary>
        private void getDeviceInfo()
        {
            var m = AndroidUsbDll.device_info();
            if (m != IntPtr.Zero)
            {
                var str = Marshal.PtrToStringAnsi(m);
                if (str.IsNotEmpty())
                {
                    var json = JsonParser.ParseString(str);
                    if (json != null)
                    {
                        _device.Name = json.GetString("deviceName");
                        _device.SDKApiLevel = json.GetString("SDK_INT");
                        _device.Manufacturer = json.GetString("MANUFACTURER");
                        var jvideoWidth = json.GetInt("width");
                        var jvideoHeight = json.GetInt("height");
                        _device.MirrorObject.DeviceResolution = new CGRect(0, 0, jvideoWidth, jvideoHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the session stopped and not started, so a later Stop skips stop_android, and
        /// clears the callback fields so the next Start registers fresh delegates.
        /// </summary>
        private void onVideoDisconnectCallback(IntPtr hUserData, string udid)
        {
            _isStoped = true;
            _isStarted = false;
            _videoCallback = null;
            _videoCallback_Disconnect = null;
            _setClipboardCallback = null;
            Log.Write("AndroidUsbPlay.onVideoDisconnectCallback->{0}", udid);
        }

        /// <summary>
        /// Stop runs at most once per start, because _isStoped is set before stop_android is called. The
        /// native stop call is made only while _isStarted is true.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (_isStoped)
                {
                    return;
                }
                Log.Write("AndroidUsbPlay.Stop->{0}", _device?.DeviceID);
                _isStoped = true;

                if (_isStarted)
                {
                    AndroidUsbDll.stop_android(_device.DeviceID);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Stop");
            }
        }


        public void SetDeviceScreenOnOrOff(string deviceID)
        {
            AndroidUsbDll.set_power_mode();
        }
    }
}
