/*
 * Connects a native capture library to the app's mirror pipeline. The constructor puts the
 * OnCaptureVideo delegate into a callback struct and copies it to unmanaged memory.
 * CaptureDeviceOutput hands that pointer to the native side with a JSON settings string. The
 * native side then calls OnCaptureVideo for each frame, which finds the matching cast device,
 * wraps the frame as screenshot arguments and forwards them to that device's mirror object. On the
 * first frame it also starts audio and raises StartScreensharing.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;

using SeldeVia;

using AppKit;

using CoreGraphics;

using Foundation;

namespace GarroVik
{
    public class AVAirPlay
    {
        /// <summary>
        /// Kept as a field so the delegate inside it stays reachable while native code holds the
        /// pointer built from it.
        /// </summary>
        private libAVAirPlayDllHelper.AVAirplayCallback m_callback;
        private IntPtr m_callbackPtr;
        public AVAirPlay()
        {
            m_callbackPtr = IntPtr.Zero;
            m_callback.CaptureVideo = OnCaptureVideo;
            // The struct is copied into unmanaged memory once, and every later CaptureOutput call
            // reuses this pointer.
            m_callbackPtr = Marshal.AllocHGlobal(Marshal.SizeOf(m_callback));
            Marshal.StructureToPtr(m_callback, m_callbackPtr, false);
        }

        public void CaptureDeviceOutput(string deviceWithUniqueID,int imagePreset,int imageQuality)
        {
            var tempImageQuality = (ImageQualityEnum)imageQuality;
            var size = tempImageQuality.ToSize();
            int avcapturepreset = 0;
            // PresetHigh sends 2, PresetMedium sends 1, and any other preset stays 0.
            switch ((ImagePresetEnum)imagePreset)
            {
                case ImagePresetEnum.PresetHigh:
                    avcapturepreset = 2;
                    break;
                case ImagePresetEnum.PresetMedium:
                    avcapturepreset = 1;
                    break;
            }
            // Both heights come from the quality's size, so output and display heights are always
            // equal; a size of height 720 sends 720 for both.
            var dic= JsonParser.SaveString(new JsonObject {{ "output_height", (int)size.Height }, { "display_height", (int)size.Height } , {"imagePreset",avcapturepreset} });

            libAVAirPlayDllHelper.CaptureOutput(deviceWithUniqueID, m_callbackPtr, dic);
        }

        public void StartDeviceAudio(string deviceWithUniqueID)
        {
            libAVAirPlayDllHelper.PlayAudio(deviceWithUniqueID);
        }

        public void StopDeviceAudio(string deviceWithUniqueID)
        {
            libAVAirPlayDllHelper.StopAudio(deviceWithUniqueID);
        }

        public void SetVideoResolution(string deviceWithUniqueID,int width,int height)
        {
            libAVAirPlayDllHelper.SetResolution(deviceWithUniqueID, width, height);
        }

        /// <summary>
        /// Searches CastDevices first, and falls back to TempDevices only when canUseTemp is true;
        /// null entries are skipped, and null is returned when no list matches.
        /// </summary>
        AirDevice FindDevice(string deviceWithUniqueID, bool canUseTemp = false)
        {
            if (canUseTemp)
            {
                return AirSocket.Shares.CastDevices.Find(aa => aa != null && aa.Equals(deviceWithUniqueID, false)) ??
                       AirSocket.Shares.TempDevices.Find(aa => aa != null && aa.Equals(deviceWithUniqueID, false));
            }
            return AirSocket.Shares.CastDevices.Find(aa => aa != null && aa.Equals(deviceWithUniqueID, false));
        }

        private void OnCaptureVideo(string deviceWithUniqueID, IntPtr sampleBuffer, int width, int height)
        {
            Log.Write("AV投屏", width, height);
            if (sampleBuffer == IntPtr.Zero || width == 0 || height == 0)
            {
                return;
            }
            // Uses the default canUseTemp of false, so frames for devices found only in
            // TempDevices are dropped.
            var device = FindDevice(deviceWithUniqueID);
            if (device == null)
            {
                return;
            }
            // The buffer pointer is read as a native NSImage object handle, not as raw pixels.
            NSImage image = ObjCRuntime.Runtime.GetNSObject<NSImage>(sampleBuffer);
            if (image == null)
            {
                return;
            }
            var rect = new CGRect(0, 0, width, height);

            var argus = new AirMirrorScreenshotArgs()
            {
                DisplayRect = rect,
                OutputRect = rect,
                IsFirst = device.IsFirstImage,
                DataLength = width * height * 4,
                Rotation = ScreenRotationEnum.Normal,
                FromStream = true,
                ScreenRotation = ScreenRotationEnum.Normal,
                ImageMode = AirFeatureTypeEnum.AirMirror,
                CurrentConnect = device.MirrorObject.CurrentConnect,
                ImageSize = rect.Size,
                DeviceId = deviceWithUniqueID,
            };
            argus.Image = image;

            // Audio starts and StartScreensharing is raised before the first frame reaches the
            // mirror object.
            if (argus.IsFirst)
            {
                StartDeviceAudio(deviceWithUniqueID);
            }

            if (argus.IsFirst)
            {
                AirSocket.Shares.OnCallBack(AirMsgType.StartScreensharing, device);
            }

            device.MirrorObject.OnScreenshotCallback(argus);
        }


        public void Stop(string deviceId)
        {
            libAVAirPlayDllHelper.StopAudio(deviceId);
            libAVAirPlayDllHelper.StopOutput(deviceId);
        }
    }
}
