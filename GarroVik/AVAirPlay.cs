/*
 * Bridges a native capture library to the AirPlay mirroring pipeline on macOS. The constructor
 * copies a callback struct into unmanaged memory once. CaptureDeviceOutput hands that pointer and
 * a JSON settings string to the native side, which then calls OnCaptureVideo for each frame.
 * OnCaptureVideo looks up the cast device, wraps the native image pointer as an NSImage and passes
 * it to the device's mirror object. On the first image it also starts audio and signals screen
 * sharing. Stop ends audio and then output for a device id.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using AVFoundation;
using SeldeVia;
using CoreGraphics;
using CoreMedia;
using CoreVideo;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    /// <summary>
    /// AVAirPlay
    /// </summary>
    public class AVAirPlay
    {

        /// <summary>
        /// Unmanaged copy of _avPlayCallback, allocated once in the constructor and passed to the
        /// native library on every CaptureDeviceOutput call.
        /// </summary>
        IntPtr _intptrAVPlayCallback = IntPtr.Zero;
        /// <summary>
        /// Holds the delegate that the unmanaged copy points to; keeping it in a field keeps the
        /// delegate reachable for as long as this instance is.
        /// </summary>
        libAVAirPlayDllHelper.AVAirplayCallback _avPlayCallback;

        /// <summary>
        /// <see cref="AVAirPlay" /> の新しいインスタンスを初期化します。
        /// </summary>
        public AVAirPlay()
        {
            _avPlayCallback.CaptureVideo = OnCaptureVideo;

            // The struct is copied to native memory only after the delegate is assigned, so the
            // native side receives a filled-in function pointer; fDeleteOld is false because the
            // block is freshly allocated.
            _intptrAVPlayCallback = Marshal.AllocHGlobal(Marshal.SizeOf(_avPlayCallback));
            Marshal.StructureToPtr(_avPlayCallback, _intptrAVPlayCallback, false);
        }

        /// <summary>
        /// Start the capture output of the device.
        /// </summary>
        public void CaptureDeviceOutput(string deviceWithUniqueID, int imagePreset, int imageQuality)
        {
            CGSize imageSize = ((ImageQualityEnum)imageQuality).ToSize();
            int sessionPreset = 0;
            // Maps the preset to the native session value: PresetHigh gives 2, PresetMedium gives
            // 1 and any other value leaves 0.
            switch (imagePreset)
            {
                case (int)ImagePresetEnum.PresetHigh:
                    sessionPreset = 2;  // Quality
                    break;
                case (int)ImagePresetEnum.PresetMedium:
                    sessionPreset = 1;  // Speed
                    break;
            }

            var jsonSettings = new JsonObject();
            // Width and height are taken from imageSize.
            jsonSettings.Add("width", (int)imageSize.Width);
            jsonSettings.Add("height", (int)imageSize.Height);
            jsonSettings.Add("sessionPreset", sessionPreset);
            // For example, PresetHigh with a 1280x720 quality size yields width 1280, height 720
            // and sessionPreset 2 in the JSON string.
            var settings = JsonParser.SaveString(jsonSettings);

            libAVAirPlayDllHelper.CaptureOutput(deviceWithUniqueID, _intptrAVPlayCallback, settings);
        }

        /// <summary>
        /// START AUDIO.
        /// </summary>
        public void StartDeviceAudio(string deviceWithUniqueID)
        {
            libAVAirPlayDllHelper.PlayAudio(deviceWithUniqueID);
        }

        /// <summary>
        /// STOP AUDIO.
        /// </summary>
        public void StopDeviceAudio(string deviceWithUniqueID)
        {
            libAVAirPlayDllHelper.StopAudio(deviceWithUniqueID);
        }

        public void SetVideoResolution(string deviceWithUniqueID, int width, int height)
        {
            libAVAirPlayDllHelper.SetResolution(deviceWithUniqueID, width, height);
        }

        private AirDevice getDevice(string deviceWithUniqueID, bool containTemp = false)
        {
            if (containTemp)
            {
                // With containTemp set, TempDevices is searched only when CastDevices has no
                // match; null entries are skipped in both lists.
                return AirSocket.Shares.CastDevices.Find(aa => aa != null && aa.Equals(deviceWithUniqueID, false)) ?? AirSocket.Shares.TempDevices.Find(aa => aa != null && aa.Equals(deviceWithUniqueID, false));
            }

            return AirSocket.Shares.CastDevices.Find(aa => aa != null && aa.Equals(deviceWithUniqueID, false));
        }

        /// <summary>
        /// The native library calls this for each frame through the registered callback. It returns
        /// without action on a null image pointer, a zero dimension, a device not found in
        /// CastDevices, or a pointer that does not resolve to an NSImage.
        /// </summary>
        private void OnCaptureVideo(string deviceWithUniqueID, IntPtr video_data, int width, int height)
        {
            Log.Write("OnCaptureVideo.Width={0},Height={1}", width, height);
            if (video_data == IntPtr.Zero || width == 0 || height == 0)
                return;
            var device = getDevice(deviceWithUniqueID);
            if (device == null)
                return;
            var image = ObjCRuntime.Runtime.GetNSObject<NSImage>(video_data);
            if (image == null)
                return;

            var rect = new CGRect(0, 0, width, height);
            // DataLength assumes four bytes per pixel, so 1280x720 gives 3,686,400. Display and
            // output rectangles both cover the full frame with no rotation.
            var args = new AirMirrorScreenshotArgs()
            {
                DisplayRect = rect,
                OutputRect = rect,
                IsFirst = device.IsFirstImage,
                DataLength = width * height * 4,
                Rotation = ScreenRotationEnum.ROTATION_0,
                FromStream = true,
                ScreenRotation = ScreenRotationEnum.ROTATION_0,
                ImageMode = AirFeatureTypeEnum.ScreenMirroringBufferRGB,
                CurrentConnect = device.MirrorObject.CurrentConnect,
                ImageSize = rect.Size,
                Image = image
            };
            // On the first image, audio starts and StartScreensharing is raised before the frame
            // reaches the mirror object.
            if (args.IsFirst)
            {
                StartDeviceAudio(deviceWithUniqueID);
                AirSocket.Shares.OnCallBack(AirMsgType.StartScreensharing, device);
            }
            device.MirrorObject.OnScreenshotCallback(args);
        }

        public void Stop(string deviceId)
        {
            // Audio is stopped before the capture output.
            libAVAirPlayDllHelper.StopAudio(deviceId);
            libAVAirPlayDllHelper.StopOutput(deviceId);
        }
    }

}
