/*
 * Wraps an AVFoundation capture session that reads video and audio from a device found by its
 * unique ID, and hands converted frames to a callback supplied by the caller. CreateDevice must
 * run first: it initialises tbCaptureSetting, looks up the camera with retries, and builds the
 * session with one input plus a video data output and an audio data output, each delegate
 * receiving buffers on its own dispatch queue. Start then runs the session, after which SetPreset
 * and SetImageSize can retune it. Video buffers pass from the delegate through OnCaptureOutput to
 * the callback, while audio buffers reach libAVAirPlayDllHelper only when AllowPlaySound is set.
 * Stop sets a flag that the sample callbacks check, stops the session and disposes the native
 * objects; a separate lock-guarded queue lets callers buffer and fetch NSImage frames.
 */
using AppKit;
using AVFoundation;
using CoreFoundation;
using CoreMedia;
using CoreVideo;
using Foundation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace GarroVik
{
    /// <summary>
    /// Holds one capture pipeline per instance; FIsStopped is set by Stop and nothing in this class
    /// clears it, so an instance does not start again after Stop.
    /// </summary>
    public class tbCaptureSession
    {
        /// <summary>
        /// Assigned by Start and invoked on the video dispatch queue's thread, not the caller's,
        /// for each frame that converts to an NSImage.
        /// </summary>
        private Action<NSImage> OnImageCallback;
        /// <summary>
        /// Used in this class only for its Info value in log lines.
        /// </summary>
        private readonly SeldeVia.AirDeviceBase FCurrentDevice;
        /// <summary>
        /// Guards theFrameQueue; every read and write of the queue goes through SetImage while
        /// holding this lock.
        /// </summary>
        private readonly object theQueueLock = new object();
        private readonly Queue<NSImage> theFrameQueue = new Queue<NSImage>();

        /// <summary>
        /// Defaults that the constructor overwrites with the values passed in.
        /// </summary>
        private ImageQualityEnum FImageQuality = ImageQualityEnum.p1080;
        private ImagePresetEnum FImagePreset = ImagePresetEnum.PresetLow;
        private bool FAllowPlaySound = false;
        /// <summary>
        /// Threshold for SetImage; reaching it flushes the whole queue rather than dropping only
        /// the oldest frame.
        /// </summary>
        private int FMaxQueueCount = 5;

        /// <summary>
        /// Serialises Start and Stop so that the session is not started and stopped at the same
        /// time from different threads.
        /// </summary>
        private readonly object csStopLock = new object();
        private AVCaptureSession theCaptureSession;
        private AVCaptureDevice theCamera;
        private AVCaptureDeviceInput theCaptureInput;
        private AVCaptureVideoDataOutput theVideoOutput;
        private AVCaptureAudioDataOutput theAudioOutput;
        private tbCaptureVideoDataOutputSampleBufferDelegate theVideoDataOutputSampleDelegate;
        private tbCaputreAudioDataOutputSampleBufferDelegate theAudioDataOutputSampleDelegate;
        /// <summary>
        /// Checked by Start, by both device-lookup loops and by every sample callback, so that work
        /// winds down once Stop has run.
        /// </summary>
        private bool FIsStopped;
        /// <summary>
        /// True only between a successful StartRunning and Stop; SetPreset and SetImageSize do
        /// nothing while it is false.
        /// </summary>
        private bool FIsStarted;
        private AVCaptureVideoPreviewLayer prevLayer;

        /// <summary>
        /// The ints are cast to the enums without checks; a value outside either enum passes
        /// through and later falls to the default branches, which give PresetLow or no output size.
        /// </summary>
        public tbCaptureSession(SeldeVia.AirDeviceBase device, int imagePreset, int imageQuality)
        {
            FCurrentDevice = device;
            ImageQuality = (ImageQualityEnum)imageQuality;
            ImagePreset = (ImagePresetEnum)imagePreset;
        }

        public ImageQualityEnum ImageQuality
        {
            get => FImageQuality;
            set => FImageQuality = value;
        }

        public ImagePresetEnum ImagePreset
        {
            get => FImagePreset;
            set => FImagePreset = value;
        }

        public bool AllowPlaySound
        {
            get => FAllowPlaySound;
            set => FAllowPlaySound = value;
        }

        public int MaxQueueCount
        {
            get => FMaxQueueCount;
            set
            {
                // Zero and negative values are raised to 1; with a limit of 1, every insert first
                // flushes the previous frame.
                if (value <= 1)
                {
                    value = 1;
                }
                FMaxQueueCount = value;
            }
        }


        /// <summary>
        /// Returns the oldest queued frame, or null when the queue is empty; the returned image is
        /// not disposed by the queue, so the caller owns it.
        /// </summary>
        public NSImage GetImage()
        {
            return SetImage(null);
        }

        public NSImage SetImage(NSImage imgInsert)
        {
            return SetImage(imgInsert, false);
        }

        /// <summary>
        /// One locked entry point for insert, read and clear. A non-null imgInsert is appended
        /// after flushing if the queue is full; a null imgInsert with isClear false dequeues;
        /// isClear empties the queue and then appends imgInsert if one is given. Example:
        /// MaxQueueCount 5, five frames queued, insert a sixth: all five are disposed, the queue
        /// holds only the new frame, and that frame is returned.
        /// </summary>
        public NSImage SetImage(NSImage imgInsert, bool isClear)
        {
            NSImage result = imgInsert;
            lock (theQueueLock)
            {
                if (imgInsert != null || isClear)
                {
                    // Flushed frames are disposed here because no caller can receive them any
                    // more.
                    if (theFrameQueue.Count >= FMaxQueueCount || isClear)
                    {
                        while (theFrameQueue.Count > 0)
                        {
                            theFrameQueue.Dequeue().Dispose();
                        }
                    }

                    if (imgInsert != null)
                    {
                        theFrameQueue.Enqueue(imgInsert);
                    }
                }
                else
                {
                    // On an empty queue, result keeps imgInsert, which is null on this path, so
                    // the read returns null.
                    if (theFrameQueue.Count > 0)
                    {
                        result = theFrameQueue.Dequeue();
                    }
                }
            }

            return result;
        }

        #region capture core


        /// <summary>
        /// Does nothing unless CreateDevice has built both the session and the camera and Stop has
        /// not run. The callback is stored before the session starts, so the first delivered frame
        /// already finds it.
        /// </summary>
        public void Start(Action<NSImage> videoOutputCallback)
        {
            if (theCaptureSession == null || theCamera == null || FIsStopped)
            {
                return;
            }

            OnImageCallback = videoOutputCallback;

            // Holding csStopLock keeps a concurrent Stop from disposing the session while
            // StartRunning is in progress; FIsStarted stays false if StartRunning throws.
            lock (csStopLock)
            {
                try
                {
                    //开启会话
                    theCaptureSession.StartRunning();
                    FIsStarted = true;
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "theCaptureSession.StartRunning");
                }
            }

            Log.Debug("session start", FCurrentDevice?.Info, FIsStarted, FIsStopped);
        }

        /// <summary>
        /// Retunes the output size of a running session. Before Start, or without a video output,
        /// the call returns without recording the new quality.
        /// </summary>
        public void SetImageSize(ImageQualityEnum imageQuality)
        {
            if (theVideoOutput == null)
            {
                return;
            }

            if (!FIsStarted)
            {
                return;
            }

            try
            {
                ImageQuality = imageQuality;

                // p480, p720 and p1080 map to 640, 1280 and 1920; any other value leaves lnWidth
                // null, so no size is requested.
                nint? lnWidth = null;
                switch (imageQuality)
                {
                    case ImageQualityEnum.p480:
                        lnWidth = 640;
                        break;
                    case ImageQualityEnum.p720:
                        lnWidth = 1280;
                        break;
                    case ImageQualityEnum.p1080:
                        lnWidth = 1920;
                        break;
                }

                // Width and Height both take lnWidth, so p720 asks for a 1280 by 1280 box. Fit
                // scaling keeps the source aspect ratio inside that box, so a 16:9 landscape frame
                // comes out near 1280 by 720 and a 9:16 portrait frame near 720 by 1280.
                AVVideoSettingsUncompressed videoSettings = new AVVideoSettingsUncompressed
                {
                    Height = lnWidth,
                    Width = lnWidth,
                    ScalingMode = AVVideoScalingMode.Fit,
                    PixelFormatType = CVPixelFormatType.CV32BGRA,
                };

                //由于SessionPreset只能接受固定的屏幕分辨率，因此不能处理镜像屏的分辨率。
                //这里修改ScalingMode和PixelFormatType，来支持不同屏幕
                //参考：https://developer.apple.com/documentation/avfoundation/avvideosettings/1542115-scalingmode?language=objc
                //参考：https://developer.apple.com/documentation/avfoundation/avvideosettings/1542088-scalingmode?language=objc

                theVideoOutput.WeakVideoSettings = videoSettings.Dictionary;
            }
            catch (Exception ex)
            {
                // On an exception the output keeps its previous settings, although ImageQuality
                // has already been updated.
                Log.Warning(ex, "SetSampleBufferSetting");
            }
        }

        /// <summary>
        /// Uses the same gating as SetImageSize: nothing is applied or recorded without a session
        /// or before Start.
        /// </summary>
        public void SetPreset(ImagePresetEnum imagePreset)
        {
            if (theCaptureSession == null)
            {
                return;
            }

            if (!FIsStarted)
            {
                return;
            }

            try
            {
                // PresetLow is the starting value, so both PresetLow and any unmatched enum value
                // select it.
                NSString lsPreset = AVCaptureSession.PresetLow;
                // On systems where IsLessMacOS10x13 reports true, a PresetLow request is raised to
                // PresetMedium before it is stored and applied.
                if (SeldeVia.Common.IsLessMacOS10x13())
                {
                    //针对10.12的系统，预置不支持
                    if (imagePreset == ImagePresetEnum.PresetLow)
                    {
                        imagePreset = ImagePresetEnum.PresetMedium;
                    }
                }

                ImagePreset = imagePreset;
                switch (imagePreset)
                {
                    case ImagePresetEnum.PresetMedium:
                        lsPreset = AVCaptureSession.PresetMedium;
                        break;
                    case ImagePresetEnum.PresetHigh:
                        lsPreset = AVCaptureSession.PresetHigh;
                        break;
                }

                // A preset the session rejects is skipped without an error, while ImagePreset
                // still records the requested value.
                if (theCaptureSession.CanSetSessionPreset(lsPreset))
                {
                    theCaptureSession.SessionPreset = lsPreset;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SetSampleBufferSetting");
            }
        }

        public bool IsStopped
        {
            get
            {
                return FIsStopped;
            }
        }

        /// <summary>
        /// A second call returns at once. The flag is set before csStopLock is taken, so delegate
        /// callbacks start returning early even while Stop is still waiting for the lock.
        /// </summary>
        public void Stop()
        {
            if (FIsStopped)
            {
                return;
            }

            FIsStopped = true;
            Log.Write($"{FCurrentDevice?.Info} Device Stopping...");

            // If CreateDevice never produced a session and a camera, the flag is set but nothing
            // is stopped or disposed.
            if (theCaptureSession == null || theCamera == null)
            {
                return;
            }

            lock (csStopLock)
            {
                try
                {
                    // StopRunning, the audio shutdown and tbCaptureSetting.Stop run only if Start
                    // succeeded, while Clear runs in either case.
                    if (FIsStarted)
                    {
                        FIsStarted = false;
                        //会话停止
                        theCaptureSession.StopRunning();
                        if (AllowPlaySound)
                        {
                            libAVAirPlayDllHelper.StopAudioBuffer();
                        }

                        tbCaptureSetting.Stop();
                    }

                    Clear();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Session.Stop");
                }
            }
        }

        /// <summary>
        /// Disposes each native capture object that exists, inside an autorelease pool so that
        /// objects autoreleased during disposal are released when the method returns. CreateDevice
        /// also calls it before building new objects.
        /// </summary>
        public void Clear()
        {
            using var pool = new NSAutoreleasePool();
            if (theCamera != null)
            {
                theCamera.Dispose();
            }
            if (theCaptureInput != null)
            {
                theCaptureInput.Dispose();
            }
            if (theVideoOutput != null)
            {
                theVideoOutput.Dispose();
            }
            if (theCaptureSession != null)
            {
                theCaptureSession.Dispose();
            }
            if (theAudioOutput != null)
            {
                theAudioOutput.Dispose();
            }
            if (theVideoDataOutputSampleDelegate != null)
            {
                theVideoDataOutputSampleDelegate.Dispose();
            }
            if (theAudioDataOutputSampleDelegate != null)
            {
                theAudioDataOutputSampleDelegate.Dispose();
            }
        }

        #endregion

        #region create method

        /// <summary>
        /// Looks up processes named VDCAssistant and AppleCameraAssistant and passes every match to
        /// action. Action is called with an empty list when none are running; if the lookup throws,
        /// the error is logged and action is not called.
        /// </summary>
        public void CheckCaptureIsRunning(Action<List<Process>> action)
        {
            var lstAppList = new List<Process>();
            try
            {
                var lstProcName = new List<string> { "VDCAssistant", "AppleCameraAssistant" };
                var lsReadedName = new List<string>();

                //检测压制vdc和acs的进程，
                foreach (var item in lstProcName)
                {
                    Process[] tmpProcess = Process.GetProcessesByName(item);

                    if (tmpProcess.Length == 0)
                    {
                        continue;
                    }

                    lstAppList.AddRange(tmpProcess);
                    lsReadedName.Add(item);
                }

                action?.Invoke(lstAppList);
            }
            catch (Exception ex)
            {
                SeldeVia.Common.LogException(ex.ToString(), "CheckCaptureIsRunning");
            }
        }

        /// <summary>
        /// Returns false if tbCaptureSetting cannot initialise or the camera is not found. Lookup
        /// is retried in two layers: up to three outer attempts, each running OncreateDevice_Ios,
        /// which itself tries ten times with half-second waits. If the device never appears, that
        /// adds up to 3 × (10 × 0.5) + 3 × 0.5 = 16.5 seconds of waiting before giving up. Stop
        /// cuts both loops short.
        /// </summary>
        public bool CreateDevice(string udid, Action<List<Process>> action)
        {
            bool ret = false;

            try
            {
                Log.Write("开始打开设备：", udid);

                if (!tbCaptureSetting.InitSetting())
                {
                    Log.Write("初始化AirPlay失败");
                    return false;
                }


                // Disposes objects left by an earlier attempt before new ones replace them.
                Clear();

                Log.Debug("开始搜索iOS设备：", udid);

                // Runs before the device lookup; what to do with the found processes is left to
                // the caller's action.
                CheckCaptureIsRunning(action);

                const int WAIT_TIMEOUT = 3;
                int i = 0;
                //iOS
                Log.Debug("开始创建iOS设备：", udid);
                while (i < WAIT_TIMEOUT)
                {
                    if (FIsStopped)
                    {
                        break;
                    }
                    i++;
                    //打开设备
                    ret = OncreateDevice_Ios(udid);
                    if (ret || FIsStopped)
                    {
                        break;
                    }

                    SeldeVia.Utility.WaitSeconds(0.5, "Create Device Wait");
                }

                if (ret == false)
                {
                    Log.Debug("固体无法打开设备文件");
                    return false;
                }

                // Reached only after the camera is found, so ret now reports whether the session
                // was built; an exception anywhere above returns whatever ret held at that point.
                ret = OnCreateSession_Ios(udid);
                Log.Debug("创建iOS Session", ret);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Create Device Wait");
            }

            return ret;
        }

        /// <summary>
        /// Polls DeviceWithUniqueID up to ten times, 0.5 s apart, so that a device which is not yet
        /// visible can still be found. The result stays in theCamera for OnCreateSession_Ios to
        /// use.
        /// </summary>
        private bool OncreateDevice_Ios(string udid)
        {
            bool ret = false;

            try
            {
                for (int intI = 0; intI < 10; intI++)
                {
                    if (FIsStopped)
                    {
                        break;
                    }
                    //标识符转为设备
                    theCamera = AVCaptureDevice.DeviceWithUniqueID(udid);
                    if (theCamera != null || FIsStopped)
                    {
                        break;
                    }
                    SeldeVia.Utility.WaitSeconds(0.5, "iOS Create Device");
                }

                if (theCamera == null)
                {
                    Log.Debug("iOS不能解析设备文件：", udid);
                    return false;
                }

                ret = true;
            }
            catch (Exception ex)
            {
                SeldeVia.Common.LogException(ex.ToString());
            }

            return ret;
        }

        public AVCaptureSession Session
        {
            get { return theCaptureSession; }
        }

        /// <summary>
        /// Builds the pipeline inside one BeginConfiguration and CommitConfiguration pair, in this
        /// order: preset, camera input, video output, audio output. A refused input or video output
        /// returns false, but a refused audio output is only logged, so video still works without
        /// sound.
        /// </summary>
        private bool OnCreateSession_Ios(string udid)
        {
            bool ret = false;
            try
            {
                Log.Debug("开始初始化Session", udid);
                theCaptureSession = new AVCaptureSession();
                theCaptureSession.BeginConfiguration();
                // Same PresetLow to PresetMedium raise as in SetPreset, but decided by
                // IsLessMacOS10x14 instead of IsLessMacOS10x13.
                if (SeldeVia.Common.IsLessMacOS10x14())
                {
                    if (ImagePreset == ImagePresetEnum.PresetLow)
                    {
                        ImagePreset = ImagePresetEnum.PresetMedium;
                    }
                }

                NSString lsPreset = AVCaptureSession.PresetLow;
                switch (ImagePreset)
                {
                    case ImagePresetEnum.PresetMedium:
                        lsPreset = AVCaptureSession.PresetMedium;
                        break;
                    case ImagePresetEnum.PresetHigh:
                        lsPreset = AVCaptureSession.PresetHigh;
                        break;
                }

                if (theCaptureSession.CanSetSessionPreset(lsPreset))
                {
                    theCaptureSession.SessionPreset = lsPreset;
                }

                theCaptureInput = AVCaptureDeviceInput.FromDevice(theCamera);

                if (theCaptureSession.CanAddInput(theCaptureInput))
                {
                    theCaptureSession.AddInput(theCaptureInput);
                }
                else
                {
                    Log.Debug("iOS不能添加输入设备文件：");
                    return false;
                }

                nint? lnWidth = null;
                switch (ImageQuality)
                {
                    case ImageQualityEnum.p480:
                        lnWidth = 640;
                        break;
                    case ImageQualityEnum.p720:
                        lnWidth = 1280;
                        break;
                    case ImageQualityEnum.p1080:
                        lnWidth = 1920;
                        break;
                }

                AVVideoSettingsUncompressed videoSettings = new AVVideoSettingsUncompressed
                {
                    Height = lnWidth,
                    Width = lnWidth,
                    ScalingMode = AVVideoScalingMode.Fit,
                    PixelFormatType = CVPixelFormatType.CV32BGRA,
                };

                //由于SessionPreset只能接受固定的屏幕分辨率，因此不能处理镜像屏的分辨率。
                //这里修改ScalingMode和PixelFormatType，来支持不同屏幕
                //参考：https://developer.apple.com/documentation/avfoundation/avvideosettings/1542115-scalingmode?language=objc
                //参考：https://developer.apple.com/documentation/avfoundation/avvideosettings/1542088-scalingmode?language=objc

                theVideoDataOutputSampleDelegate = new tbCaptureVideoDataOutputSampleBufferDelegate(this);
                // Each output gets its own serial dispatch queue, so video and audio callbacks run
                // off the main thread and independently of each other.
                DispatchQueue lVideoQueue = new DispatchQueue("videoOutQueue");
                // AlwaysDiscardsLateVideoFrames drops frames that arrive while the delegate is
                // still busy, so slow image conversion lowers the frame rate instead of building a
                // backlog.
                theVideoOutput = new AVCaptureVideoDataOutput
                {
                    AlwaysDiscardsLateVideoFrames = true,
                    WeakVideoSettings = videoSettings.Dictionary,
                };

                theVideoOutput.SetSampleBufferDelegateQueue(theVideoDataOutputSampleDelegate, lVideoQueue);

                if (theCaptureSession.CanAddOutput(theVideoOutput))
                {
                    theCaptureSession.AddOutput(theVideoOutput);
                }
                else
                {
                    Log.Debug("不能创建VideoOutput");
                    return false;
                }


                AudioSettings vAudioSettings = new AudioSettings
                {
                    //设置录音格式
                    Format = AudioToolbox.AudioFormatType.LinearPCM,
                    //设置录音采样率
                    SampleRate = 96000,
                    //设置通道,这里采用双声道
                    NumberChannels = 2,
                };
                theAudioDataOutputSampleDelegate = new tbCaputreAudioDataOutputSampleBufferDelegate(this);
                theAudioOutput = new AVCaptureAudioDataOutput
                {
                    AudioSettings = vAudioSettings
                };
                DispatchQueue lAudioQueue = new DispatchQueue("audioOutQueue");
                theAudioOutput.SetSampleBufferDelegateQueue(theAudioDataOutputSampleDelegate, lAudioQueue);

                if (theCaptureSession.CanAddOutput(theAudioOutput))
                {
                    theCaptureSession.AddOutput(theAudioOutput);
                }
                else
                {
                    Log.Debug("不能创建AudioOutput");
                }

                // The preset, input and outputs configured above take effect together here.
                theCaptureSession.CommitConfiguration();

                ret = true;
            }
            catch (Exception ex)
            {
                SeldeVia.Common.LogException(ex.ToString(), "CreateSessionException");
            }

            return ret;
        }

        /// <summary>
        /// Created on first access and cached, so it stays bound to whichever session existed at
        /// that moment.
        /// </summary>
        public AVCaptureVideoPreviewLayer CaptureVideoPreviewLayer
        {
            get
            {
                if (prevLayer == null)
                {
                    prevLayer = AVCaptureVideoPreviewLayer.FromSession(theCaptureSession);
                }
                return prevLayer;
            }
        }

        /// <summary>
        /// Returns the same object as Session.
        /// </summary>
        public AVCaptureSession CaptureSession
        {
            get { return theCaptureSession; }
        }
        #endregion


        #region callback
        /// <summary>
        /// Shared entry point for both delegates, running on their dispatch queues. A pool per call
        /// releases objects autoreleased while a buffer is handled when the call ends, and audio is
        /// dropped here unless AllowPlaySound is set.
        /// </summary>
        internal void OnCaptureOutput(string sMediaType, CMSampleBuffer sampleBuffer)
        {
            if (FIsStopped)
            {
                return;
            }

            try
            {
                using var pool = new NSAutoreleasePool();
                if (sMediaType == tbCaptureSetting.AVMediaTypeVideo)
                {
                    OnSampleBuffer_Video(sampleBuffer);
                }
                else if (sMediaType == tbCaptureSetting.AVMediaTypeAudio && AllowPlaySound)
                {
                    OnSampleBuffer_Audio(sampleBuffer);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnCaptureOutput");
            }
        }

        /// <summary>
        /// A buffer the converter cannot turn into an image, giving null, is dropped without
        /// notice; any other image is handed to the callback.
        /// </summary>
        private void OnSampleBuffer_Video(CMSampleBuffer sampleBuffer)
        {
            NSImage imgResult = tbCaptureSetting.ImageFromSampleBuffer(sampleBuffer);

            if (imgResult != null)
            {
                OnImageCallback?.Invoke(imgResult);
            }
        }

        /// <summary>
        /// Only the native buffer handle is passed on, and nothing is played when the buffer or its
        /// handle is empty.
        /// </summary>
        private void OnSampleBuffer_Audio(CMSampleBuffer sampleBuffer)
        {
            if (sampleBuffer != null && sampleBuffer.Handle != IntPtr.Zero)
            {
                libAVAirPlayDllHelper.PlayAudioBuffer(sampleBuffer.Handle);
            }
        }
        #endregion
    }

    /// <summary>
    /// Forwards each video buffer to the session that created it.
    /// </summary>
    public class tbCaptureVideoDataOutputSampleBufferDelegate : AVCaptureVideoDataOutputSampleBufferDelegate
    {
        private tbCaptureSession FSession;
        /// <summary>
        /// Only this constructor sets FSession; the others leave it null.
        /// </summary>
        public tbCaptureVideoDataOutputSampleBufferDelegate(tbCaptureSession session)
            : base()
        {
            this.FSession = session;
        }

        public tbCaptureVideoDataOutputSampleBufferDelegate()
        {
        }

        protected tbCaptureVideoDataOutputSampleBufferDelegate(NSObjectFlag t)
            : base(t)
        {
        }

        protected internal tbCaptureVideoDataOutputSampleBufferDelegate(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Dropped frames are ignored: nothing is counted or logged.
        /// </summary>
        public override void DidDropSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
        }

        /// <summary>
        /// The buffer is disposed once OnCaptureOutput returns, releasing its native memory without
        /// waiting for garbage collection, so the session must finish with it within that call.
        /// When the session is stopped, the method returns without disposing it.
        /// </summary>
        public override void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            try
            {
                if (FSession.IsStopped)
                {
                    return;
                }
                FSession.OnCaptureOutput(tbCaptureSetting.AVMediaTypeVideo, sampleBuffer);
                sampleBuffer?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DidOutputSampleBuffer");
            }
        }
    }

    /// <summary>
    /// Forwards audio buffers to the session that created it, but only while sound is allowed.
    /// </summary>
    public class tbCaputreAudioDataOutputSampleBufferDelegate : AVCaptureAudioDataOutputSampleBufferDelegate
    {
        private tbCaptureSession FSession;
        public tbCaputreAudioDataOutputSampleBufferDelegate(tbCaptureSession session)
            : base()
        {
            this.FSession = session;
        }

        public tbCaputreAudioDataOutputSampleBufferDelegate()
        {
        }

        protected tbCaputreAudioDataOutputSampleBufferDelegate(NSObjectFlag t)
            : base(t)
        {
        }

        protected internal tbCaputreAudioDataOutputSampleBufferDelegate(IntPtr handle)
            : base(handle)
        {
        }

        public override void DidDropSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
        }
        private void OnAudioData(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            try
            {
                // AllowPlaySound is checked here and again in OnCaptureOutput, and a buffer
                // skipped here is returned without being disposed.
                if (!FSession.AllowPlaySound || FSession.IsStopped)
                {
                    return;
                }
                FSession.OnCaptureOutput(tbCaptureSetting.AVMediaTypeAudio, sampleBuffer);
                sampleBuffer?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "DidOutputSampleBuffer");
            }
        }
        /// <summary>
        /// Delegates all work to OnAudioData.
        /// </summary>
        public override void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            OnAudioData(captureOutput, sampleBuffer, connection);
        }
    }
}
