/*
 * Runs USB mirroring of an Android device through a native library. Start launches
 * AndroidUsbPlayUsb on a managed thread. That method registers the video, disconnect and clipboard
 * callbacks, then starts the native session with a parameter string built from the device ID,
 * port, frame-rate cap and quality. Each video callback wraps the frame buffer in a CGImage, fills
 * in device details on the first frame and passes the frame to the device's mirror object. mResult
 * is the shared stopped flag: both the disconnect callback and Stop set it, after which frames are
 * dropped and Stop does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using SeldeVia;

using Foundation;

using CoreGraphics;

namespace GarroVik
{
    public class AndroidUsbPlay : NSObject
    {
        private AirDevice m_device;

        /// <summary>
        /// Once true, frames are dropped and Stop returns at once; nothing resets it, so each
        /// instance runs one session.
        /// </summary>
        private bool mResult;

        /// <summary>
        /// Set true in the constructor, so Stop calls stop_android even before the first frame
        /// arrives; only the disconnect callback clears it.
        /// </summary>
        private bool mHasStarted = false;

        /// <summary>
        /// Held in fields so the function pointers given to native code stay valid; a null field
        /// means that callback still needs registering.
        /// </summary>
        private AndroidUsbDll.Android_VideoCallback_Delegate m_mirror;
        private AndroidUsbDll.Android_VideoCallback_Disconnect_Delegate m_disconnnet;

        private AndroidUsbDll.Android_SetClipboard_Delegate m_android_text;

        private CGColorSpace m_cg_raw_color_space;

        public AndroidUsbPlay(AirDevice device)
        {
            mHasStarted = true;
            m_device = device;
        }

        [MTAThread]
        public void Start(int imagePreset, int imageQuality)
        {
            // The session starts off the caller's thread, so Start returns before the native side
            // is running.
            ThreadManager.Shares.Start(nameof(AndroidUsbPlay), () => { AndroidUsbPlayUsb(imagePreset,imageQuality); }, null, ThreadPriority.Normal);
        }

        public void SetDisplay(int fps, int maxHeight)
        {
            AndroidUsbDll.set_display(fps, maxHeight);
        }

        private void AndroidUsbPlayUsb(int imagePreset,int imageQuality)
        {
            try
            {
                Utility.WaitSeconds(0.5, "等待scrcpy开启");
                AndroidUsbDll.setenv("ADB_TRACE", "all", 1);
                AndroidUsbDll.setenv("ADB_VENDOR_KEYS", "/Users/sample/.android/adbkey", 1);
                // Each callback is registered only while its field is null, and the disconnect
                // callback nulls all three so a later run registers them again.
                if (m_mirror == null)
                {
                    m_mirror = Android_VideoCallback;
                    AndroidUsbDll.Android_VideoCallback(m_mirror, IntPtr.Zero);
                }
                if (m_disconnnet == null)
                {
                    m_disconnnet = Android_VideoCallback_Disconnect;
                    AndroidUsbDll.Android_VideoDisconnect(m_disconnnet, IntPtr.Zero);
                }
                if (m_android_text == null)
                {
                    m_android_text = Android_SetClipboard;
                    AndroidUsbDll.Android_Clipboard(m_android_text);
                }
                ImageQualityEnum tempImageQuality = (ImageQualityEnum)imageQuality;
                // The display buffer, the preset (as the frame-rate cap) and the max size all go
                // into the command.
                int v_maxheigt = 8;
                nfloat v_max_size = 1024;
                String appParams = String.Format("-s {0} -p {1}", m_device.DeviceID,AirConfig.Shares.AndroidPlayPort);
                // Qualities other than p720, p1080 and p480 keep the 1024 default max size.
                switch (tempImageQuality)
                {
                    case ImageQualityEnum.p720:
                        v_max_size = 720;
                        break;
                    case ImageQualityEnum.p1080:
                        v_max_size = 1080;
                        break;
                    case ImageQualityEnum.p480:
                        v_max_size = 480;
                        break;
                }
                // Gives, for example, "-s <id> -p <port> --display-buffer=8 --max-fps 30 --max-size 720".
                appParams += String.Format(" --display-buffer={0} --max-fps {1} --max-size {2}", v_maxheigt, imagePreset, v_max_size);
                Log.Write("Android Usb命令参数：", m_device.Info,appParams);

                AndroidUsbDll.start_android(appParams);
                Log.Write("Android Usb命令参数返回：",m_device.Info, appParams);

            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        void Android_SetClipboard(string text, int count)
        {
            Log.Write("Android Setclip",text);
            PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(text);
        }

        /// <summary>
        /// Created on first use and reused for every later frame.
        /// </summary>
        CGColorSpace m_colorSpaceRgb => m_cg_raw_color_space ?? (m_cg_raw_color_space = CGColorSpace.CreateDeviceRGB());

        void Android_VideoCallback(IntPtr buf, string size, IntPtr buf_bgr0,
            int bpp, int width, int height,
            long out_fps)
        {
            try
            {
                // Drops frames after a stop or disconnect, or while the mirror object reports that
                // it is stopped.
                if (mResult || m_device == null || m_device.MirrorObject.IsStopped)
                {
                    return;
                }

                this.mHasStarted = true;

                // Four bytes per pixel: a 1080x2340 frame gives 10,108,800 bytes and 4320 bytes
                // per row.
                var dataLength = (nuint)(width * height * 4);
                var raw_bpc = (nint)8;
                var raw_bytesPerRow = (nint)(width * 4);
                // A 32-bit little-endian pixel with its first byte skipped reads memory as B, G, R
                // and one ignored byte.
                var raw_BitmapFlags = CGBitmapFlags.NoneSkipFirst | CGBitmapFlags.ByteOrder32Little;

                CGImage cgImage = null;
                // The pool drains native objects made while building the image, and the bitmap
                // context is disposed once the CGImage has been taken from it.
                using (new NSAutoreleasePool())
                using (var bitmapContext = new CGBitmapContext(buf_bgr0, width, height, raw_bpc, raw_bytesPerRow, m_colorSpaceRgb, raw_BitmapFlags))
                {
                    cgImage = bitmapContext.ToImage();
                }

                var rect = new CGRect(0, 0, width, height);

                var argus = new AirMirrorScreenshotArgs()
                {
                    DisplayRect = rect,
                    OutputRect = rect,
                    IsFirst = m_device.IsFirstImage,
                    DataLength = (int)dataLength,
                    Rotation = ScreenRotationEnum.Normal,
                    FromStream = true,
                    CGImage = cgImage,
                    ScreenRotation = ScreenRotationEnum.Normal,
                    ImageMode = AirFeatureTypeEnum.AirMirror,
                    CurrentConnect = m_device.MirrorObject.CurrentConnect,
                    ImageSize = rect.Size,
                    MsgId = DateTimeHelper.CurrentPid,
                    DeviceId = m_device?.DeviceID ?? "",
                };

                // On the first frame, the native device_info JSON fills in the name, API level,
                // manufacturer and display size before StartScreensharing is raised.
                if (argus.IsFirst)
                {
                    var p_info = AndroidUsbDll.device_info();
                    if (p_info != IntPtr.Zero)
                    {
                        var json = Marshal.PtrToStringAnsi(p_info);
                        if (json.IsNotEmpty())
                        {
                            var ret = JsonParser.ParseString(json);
                            if (ret != null)
                            {
                                m_device.Name = ret.GetString("device_name", false);
                                m_device.SDKApiLevel = ret.GetString("sdk_level", false);
                                m_device.Manufacturer = ret.GetString("manufacturer", false);
                                var width1 = ret.GetInt("display_width");
                                var height1 = ret.GetInt("display_height");
                                m_device.MirrorObject.DeviceResolution = new CGRect( 0, 0, width1, height1);
                            }
                        }
                    }
                    AirSocket.Shares.OnCallBack(AirMsgType.StartScreensharing, m_device);
                }

                // Once a resolution is known, it follows the incoming frame size, so a device_info
                // size that differs from the first frame is replaced in the same call.
                if (!m_device.MirrorObject.DeviceResolution.IsEmpty)
                {
                    if (!m_device.MirrorObject.DeviceResolution.Equals(rect))
                    {
                        m_device.MirrorObject.DeviceResolution = rect;
                    }
                }

                m_device.MirrorObject.OnScreenshotCallback(argus);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Marks the session stopped and drops the delegate fields; it does not call stop_android.
        /// </summary>
        void Android_VideoCallback_Disconnect(IntPtr arg1 ,string arg2)
        {
            this.mResult = true;
            this.mHasStarted = false;
            m_mirror = null;
            m_disconnnet = null;
            m_android_text = null;

            Log.Write("USB投屏 接收到断开消息",arg2);
        }

        public void Stop()
        {
            try
            {
                // Returning when already stopped keeps stop_android to one call per instance.
                if (mResult)
                {
                    return;
                }
                Log.Write($"收到停止usb镜像请求", m_device?.DeviceID);
                mResult = true;
                if (this.mHasStarted)
                {
                    AndroidUsbDll.stop_android(m_device.DeviceID);
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex);
            }
        }

        public void SetDeviceScreenOnOrOff(string deviceID)
        {
            // deviceID is not passed on, because the native call takes no arguments.
            AndroidUsbDll.set_power_mode();
        }
    }
}
