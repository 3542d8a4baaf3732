/*
 * Wraps an AVFoundation capture session for a device found by its unique ID. CreateDevice looks
 * the device up with retries, then CreateSession builds a session with one video input, an
 * uncompressed video output and a linear PCM audio output. Each output feeds its own serial
 * dispatch queue and a delegate that hands buffers back through OnOutputSampleBuffer. Start runs
 * the session and stores the callback that receives each converted NSImage, so CreateDevice must
 * succeed first. Stop halts it once and releases the native objects through Clear, and the shared
 * _isStopped flag makes lookup loops, buffer delivery and later Start calls return early. A
 * separate lock-guarded queue of NSImage lets callers buffer frames with SetImage and take them
 * with GetImage.
 */
using System;
using AppKit;
using AVFoundation;
using SeldeVia;
using System.Threading;
using CoreFoundation;
using AudioToolbox;
using Foundation;
using CoreVideo;
using CoreMedia;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarroVik
{
    public class tbCaptureSession
    {
        /// <summary>
        /// Set by Start and invoked by videoOutput on the video dispatch queue, once for each frame
        /// that converts to an image.
        /// </summary>
        Action<NSImage> VideoOutputCallback;
        /// <summary>
        /// These defaults hold only until the constructor overwrites both with cast integers; an
        /// int outside the enum leaves width null in CreateSession and maps to the low preset
        /// string.
        /// </summary>
        public ImageQualityEnum ImageQuality { get; set; } = ImageQualityEnum.p1080;
        public ImagePresetEnum ImagePreset { get; set; } = ImagePresetEnum.PresetLow;
        /// <summary>
        /// When false, audio buffers are dropped both in the audio delegate and in
        /// OnOutputSampleBuffer, and Stop skips StopAudioBuffer.
        /// </summary>
        public bool AllowPlaySound { get; set; }

        /// <summary>
        /// Guards only mQueueImage; starting and stopping the capture session use _locker instead.
        /// </summary>
        readonly object mLocker = new object();

        readonly Queue<NSImage> mQueueImage = new Queue<NSImage>();
        /// <summary>
        /// Capacity of the image queue; once it is reached, SetImage empties the whole queue rather
        /// than dropping just the oldest entry.
        /// </summary>
        int mMaxQueueCount = 5;

        public int MaxQueueCount
        {
            get { return mMaxQueueCount; }
            // Values of 1 or less clamp to 1, so 0 or -3 become 1, and every insert then empties
            // the queue first, leaving at most one image.
            set
            {
                if (value <= 1)
                {
                    value = 1;
                }
                this.mMaxQueueCount = value;
            }
        }

        /// <summary>
        /// Returns the oldest queued image, or null when the queue is empty, because imgInsert is
        /// null and todayImage starts out null.
        /// </summary>
        public NSImage GetImage()
        {
            return SetImage(null, false);
        }

        public NSImage SetImage(NSImage imgInsert)
        {
            return SetImage(imgInsert, false);
        }

        /// <summary>
        /// A non-null image or isClear means write, otherwise it reads, all under mLocker. A write
        /// returns the inserted image itself. With mMaxQueueCount 5 and 5 images queued, inserting
        /// a sixth disposes all 5 and enqueues the new one, leaving a count of 1. isClear with a
        /// null image disposes everything and returns null.
        /// </summary>
        public NSImage SetImage(NSImage imgInsert, bool isClear)
        {
            NSImage todayImage = imgInsert;

            lock (mLocker)
            {
                if (imgInsert != null || isClear)
                {
                    if (mQueueImage.Count >= this.mMaxQueueCount || isClear)
                    {
                        while (mQueueImage.Count > 0)
                        {
                            // Queued images are disposed here, so a caller must not keep using an
                            // image it enqueued and never took back out.
                            mQueueImage.Dequeue().Dispose();
                        }
                    }
                    if (imgInsert != null)
                    {
                        mQueueImage.Enqueue(imgInsert);
                    }
                }
                else
                {
                    if (mQueueImage.Count > 0)
                    {
                        // The dequeued image leaves the queue, so disposing it becomes the
                        // caller's job.
                        todayImage = mQueueImage.Dequeue();
                    }
                }
            }

            return todayImage;
        }

        AVCaptureSession _captureSession;
        AVCaptureDevice _captureDevice;
        AVCaptureDeviceInput _captureDeviceInput;
        AVCaptureVideoDataOutput _captureVideoDataOutput;
        AVCaptureAudioDataOutput _captureAudioDataOutput;
        tbCaptureVideoDataOutputSampleBufferDelegate _captureVideoDataOutputSampleBufferDelegate;
        tbCaputreAudioDataOutputSampleBufferDelegate _captureAudioDataOutputDelegate;
        /// <summary>
        /// _isStopped is only ever set to true, by Stop, so an instance cannot be started again
        /// after Stop. _isStarted is set by a successful Start, cleared by Stop, and gates
        /// SetImageSize and SetPreset.
        /// </summary>
        bool _isStopped;
        bool _isStarted;
        AVCaptureVideoPreviewLayer _captureVideoPreviewLayer;
        /// <summary>
        /// Serializes StartRunning and StopRunning.
        /// </summary>
        readonly object _locker = new object();
        readonly AirDeviceBase _device;

        /// <summary>
        /// The integers are cast straight to the enums. Nothing native is built here; CreateDevice
        /// must run before Start.
        /// </summary>
        public tbCaptureSession(AirDeviceBase device, int imagePreset, int imageQuality)
        {
            _device = device;
            ImageQuality = (ImageQualityEnum)imageQuality;
            ImagePreset = (ImagePresetEnum)imagePreset;
        }

        /// <summary>
        /// Returns silently unless CreateDevice has set both session and device and Stop has not
        /// run. The callback is stored before StartRunning so the first delivered frames already
        /// reach it.
        /// </summary>
        public void Start(Action<NSImage> videoOutputCallback)
        {
            if (_captureSession == null || _captureDevice == null || _isStopped)
            {
                return;
            }

            VideoOutputCallback = videoOutputCallback;

            lock (_locker)
            {
                try
                {
                    _captureSession.StartRunning();
                    _isStarted = true;
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbCaptureSession.Start");
                }
            }

            Log.Debug("tbCaptureSession.Start:{0},isStarted:{1},isStopped:{2}", _device?.Info, _isStarted, _isStopped);
        }

        /// <summary>
        /// Only acts while started, and rewrites the settings of the live output. Width and Height
        /// both get the table width, and ScalingMode Fit keeps the source aspect ratio inside that
        /// square box. For p720 the box is 1280x1280, so a 16:9 source comes out 1280x720. A value
        /// missing from the switch leaves both null, so no size is requested.
        /// </summary>
        public void SetImageSize(ImageQualityEnum imageQuality)
        {
            if (_captureVideoDataOutput == null || _isStarted == false)
            {
                return;
            }

            try
            {
                // Stored before the native assignment, so the property holds the requested value
                // even if applying the settings throws.
                ImageQuality = imageQuality;
                nint? width = null;
                switch (imageQuality)
                {
                    case ImageQualityEnum.p720:
                        width = 1280;
                        break;
                    case ImageQualityEnum.p1080:
                        width = 1920;
                        break;
                    case ImageQualityEnum.p480:
                        width = 640;
                        break;
                }
                var dicVideoSetting = new AVVideoSettingsUncompressed()
                {
                    Width = width,
                    Height = width,
                    ScalingMode = AVVideoScalingMode.Fit,
                    PixelFormatType = CVPixelFormatType.CV420YpCbCr8Planar
                };
                _captureVideoDataOutput.WeakVideoSettings = dicVideoSetting.Dictionary;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbcapturesession.setimagesize");
            }
        }

        /// <summary>
        /// Only acts while started. When Common.IsLessMacOS10x13() returns true, PresetLow is
        /// raised to PresetMedium before it is stored. Any value other than High or Medium maps to
        /// the low preset string. A preset the session rejects is skipped without a log entry,
        /// while ImagePreset still holds the request.
        /// </summary>
        public void SetPreset(ImagePresetEnum imagePreset)
        {
            if (_captureSession == null || _isStarted == false)
            {
                return;
            }

            try
            {
                NSString preset = AVCaptureSession.PresetLow;
                if (Common.IsLessMacOS10x13() && (imagePreset == ImagePresetEnum.PresetLow))
                {
                    imagePreset = ImagePresetEnum.PresetMedium;
                }

                ImagePreset = imagePreset;
                switch (imagePreset)
                {
                    case ImagePresetEnum.PresetHigh:
                        preset = AVCaptureSession.PresetHigh;
                        break;
                    case ImagePresetEnum.PresetMedium:
                        preset = AVCaptureSession.PresetMedium;
                        break;
                    default:
                        break;
                }

                if (_captureSession.CanSetSessionPreset(preset))
                {
                    _captureSession.SessionPreset = preset;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbcapturesession.setpreset");
            }
        }

        public bool IsStopped => _isStopped;

        /// <summary>
        /// Only the first call does anything. It sets _isStopped before any other step, so buffer
        /// callbacks and device lookup loops on other threads bail out even if no session was ever
        /// created.
        /// </summary>
        public void Stop()
        {
            if (_isStopped)
            {
                return;
            }

            _isStopped = true;
            Log.Write($"tbCaptureSession.Stop->{_device?.Info}");

            if (_captureSession == null || _captureDevice == null)
            {
                return;
            }

            lock (_locker)
            {
                try
                {
                    // StopRunning, StopAudioBuffer and tbCaptureSetting.Stop run only for a
                    // session that Start actually started.
                    if (_isStarted)
                    {
                        _isStarted = false;
                        _captureSession.StopRunning();

                        if (AllowPlaySound)
                        {
                            libAVAirPlayDllHelper.StopAudioBuffer();
                        }
                        tbCaptureSetting.Stop();
                    }

                    // Clear runs whether or not the session was started, so a session that was
                    // created but never started is still released.
                    Clear();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "tbcapturesession.stop");
                }
            }
        }

        /// <summary>
        /// Disposes the device, input, outputs, session and both delegates inside an autorelease
        /// pool. The fields keep their references afterwards, and CreateDevice and CreateSession
        /// assign new objects to them rather than reuse them.
        /// </summary>
        public void Clear()
        {
            using (var pool = new NSAutoreleasePool())
            {
                if (_captureDevice != null)
                {
                    _captureDevice.Dispose();
                }
                if (_captureDeviceInput != null)
                {
                    _captureDeviceInput.Dispose();
                }
                if (_captureVideoDataOutput != null)
                {
                    _captureVideoDataOutput.Dispose();
                }

                if (_captureSession != null)
                {
                    _captureSession.Dispose();
                }

                if (_captureAudioDataOutput != null)
                {
                    _captureAudioDataOutput.Dispose();
                }
                if (_captureVideoDataOutputSampleBufferDelegate != null)
                {
                    _captureVideoDataOutputSampleBufferDelegate.Dispose();
                }
                if (_captureAudioDataOutputDelegate != null)
                {
                    _captureAudioDataOutputDelegate.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up processes under each of two fixed names and passes every match to the callback
        /// as one list, which is empty when none are running. If a lookup throws, the error is
        /// logged and the callback is not invoked.
        /// </summary>
        public void CheckCaptureIsRunning(Action<List<Process>> action)
        {
            var processes = new List<Process>();

            try
            {
                var targets = new List<string>
                {
                    "QuickTime Player",
                    "Wormhole",
                };

                var pNames = new List<string>();
                foreach (var processName in targets)
                {
                    var temp = System.Diagnostics.Process.GetProcessesByName(processName);
                    if (temp.Length > 0)
                    {
                        processes.AddRange(temp);
                        pNames.Add(processName);
                    }
                }

                action?.Invoke(processes);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "GetCaptureProcess");
            }
        }

        /// <summary>
        /// Returns true only if InitSetting succeeds, a device is found and CreateSession
        /// configures the session. Lookup runs in up to 3 rounds with 0.5 s between them, and each
        /// round polls up to 10 times, 0.5 s apart. A device that never appears costs 30 lookups
        /// and about 16.5 s of waiting (3 × 5 s + 3 × 0.5 s) before false is returned.
        /// </summary>
        public bool CreateDevice(string udid, Action<List<Process>> action)
        {
            bool result = false;
            try
            {
                Log.Write("tbCaptureSession.CreateDevice:{0}", udid);
                if (!tbCaptureSetting.InitSetting())
                {
                    Log.Write("tbCaptureSession.InitSetting fail");
                    return result;
                }

                // Releases any objects left from an earlier attempt before new ones are made.
                Clear();

                Log.Debug("tbCaptureSession.CheckCaptureIsRunning:{0}", udid);
                CheckCaptureIsRunning(action);

                var failCount = 0;
                Log.Debug("tbCaptureSession.createCaptureDevice:{0}", udid);
                while (failCount < 3)
                {
                    if (_isStopped)
                        break;

                    failCount++;
                    result = createCaptureDevice(udid);
                    // Stop may run on another thread during the waits; checking _isStopped here
                    // ends the retries early.
                    if (result || _isStopped)
                    {
                        break;
                    }

                    Utility.WaitSeconds(0.5, "tbCaptureSession.CreateDevice");
                }

                if (result == false)
                {
                    Log.Debug("tbCaptureSession.createCaptureDevice fail");
                    return result;
                }

                result = CreateSession(udid);
                Log.Debug("tbcapturesession.CreateSession->{0}", result);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbCaptureSession.CreateDevice");
            }

            return result;
        }

        /// <summary>
        /// Polls DeviceWithUniqueID, so a device that shows up after a short delay is still found.
        /// The result goes into _captureDevice, which stays null if every poll fails or Stop
        /// interrupts the loop.
        /// </summary>
        bool createCaptureDevice(string udid)
        {
            bool result = false;

            try
            {
                for (int i = 0; i < 10; i++)
                {
                    if (_isStopped)
                        break;

                    _captureDevice = AVCaptureDevice.DeviceWithUniqueID(udid);
                    if (_captureDevice != null || _isStopped)
                    {
                        break;
                    }
                    Utility.WaitSeconds(0.5, "createCaptureDevice");
                }

                if (_captureDevice == null)
                {
                    Log.Debug("AVCaptureDevice.DeviceWithUniqueID(\"{0}\") failed.", udid);
                    return result;
                }

                result = true;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }

            return result;
        }

        public AVCaptureSession Session => _captureSession;

        /// <summary>
        /// Changes made between BeginConfiguration and CommitConfiguration apply together. A
        /// failure to add the input or the video output returns false before committing. A rejected
        /// audio output is only logged, and the session still succeeds with video alone.
        /// </summary>
        bool CreateSession(string udid)
        {
            bool result = false;
            try
            {
                Log.Debug("tbCaptureSession.CreateSession->{0}", udid);
                _captureSession = new AVCaptureSession();
                _captureSession.BeginConfiguration();

                // Gated on IsLessMacOS10x14 here, not the IsLessMacOS10x13 check used by
                // SetPreset; the raised value is written back to ImagePreset.
                if (Common.IsLessMacOS10x14())
                {
                    if (ImagePreset == ImagePresetEnum.PresetLow)
                    {
                        ImagePreset = ImagePresetEnum.PresetMedium;
                    }
                }

                NSString str = AVCaptureSession.PresetLow;
                switch (ImagePreset)
                {
                    case ImagePresetEnum.PresetHigh:
                        str = AVCaptureSession.PresetHigh;
                        break;
                    case ImagePresetEnum.PresetMedium:
                        str = AVCaptureSession.PresetMedium;
                        break;
                    default:
                        break;
                }

                if (_captureSession.CanSetSessionPreset(str))
                {
                    _captureSession.SessionPreset = str;
                }

                _captureDeviceInput = AVCaptureDeviceInput.FromDevice(_captureDevice);
                if (_captureSession.CanAddInput(_captureDeviceInput))
                {
                    _captureSession.AddInput(_captureDeviceInput);
                }
                else
                {
                    Log.Debug("tbCaptureSession.Session.AddInput failed.");
                    return result;
                }

                // Same width table as SetImageSize: p480 gives 640, p720 gives 1280 and p1080
                // gives 1920. Any other value leaves width null, so no size is requested.
                nint? width = null;
                switch (ImageQuality)
                {
                    case ImageQualityEnum.p720:
                        width = 1280;
                        break;
                    case ImageQualityEnum.p1080:
                        width = 1920;
                        break;
                    case ImageQualityEnum.p480:
                        width = 640;
                        break;
                }

                var dicVideoSetting = new AVVideoSettingsUncompressed()
                {
                    Width = width,
                    Height = width,
                    ScalingMode = AVVideoScalingMode.Fit,
                    PixelFormatType = CVPixelFormatType.CV420YpCbCr8Planar
                };

                _captureVideoDataOutputSampleBufferDelegate = new tbCaptureVideoDataOutputSampleBufferDelegate(this);
                // The second argument false makes the queue serial, so video callbacks arrive one
                // at a time and in order.
                var captureVideoDataOutputOutputDispatchQueue = new DispatchQueue("video_Queue", false);
                // Late frames are discarded rather than queued, so the delegate receives the
                // newest frames and does not fall behind when conversion is slow.
                _captureVideoDataOutput = new AVCaptureVideoDataOutput()
                {
                    AlwaysDiscardsLateVideoFrames = true,
                    WeakVideoSettings = dicVideoSetting.Dictionary
                };

                // The delegate must be attached before the output is added and the configuration
                // is committed, so frames have a receiver as soon as the session runs.
                _captureVideoDataOutput.SetSampleBufferDelegateQueue(_captureVideoDataOutputSampleBufferDelegate, captureVideoDataOutputOutputDispatchQueue);

                if (_captureSession.CanAddOutput(_captureVideoDataOutput))
                {
                    _captureSession.AddOutput(_captureVideoDataOutput);
                }
                else
                {
                    Log.Debug("tbCaptureSession.Session.AddOutput failed.");
                    return result;
                }

                // Audio is delivered as 2-channel linear PCM at 96000 Hz, and those buffers are
                // passed by handle to PlayAudioBuffer.
                var audioSettings = new AudioSettings
                {
                    Format = AudioFormatType.LinearPCM,
                    SampleRate = 96000,
                    NumberChannels = 2
                };

                _captureAudioDataOutput = new AVCaptureAudioDataOutput
                {
                    AudioSettings = audioSettings,
                };

                _captureAudioDataOutputDelegate = new tbCaputreAudioDataOutputSampleBufferDelegate(this);

                // Audio gets its own serial queue, so audio playback does not wait behind video
                // conversion.
                DispatchQueue captureAudioDataOutputOutputDispatchQueue = new DispatchQueue("audio_Queue", false);
                _captureAudioDataOutput.SetSampleBufferDelegateQueue(_captureAudioDataOutputDelegate,
                    captureAudioDataOutputOutputDispatchQueue);

                if (_captureSession.CanAddOutput(_captureAudioDataOutput))
                {
                    _captureSession.AddOutput(_captureAudioDataOutput);
                }
                else
                {
                    Log.Debug("tbCaptureSession.Session.AddOutput captureAudioDataOutput failed.");
                }

                _captureSession.CommitConfiguration();
                result = true;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "tbCaptureSession.CreateSession");
            }

            return result;
        }

        /// <summary>
        /// Created on first read from whatever _captureSession holds then, and cached. Later
        /// rebuilds of the session by CreateDevice do not replace it.
        /// </summary>
        public AVCaptureVideoPreviewLayer CaptureVideoPreviewLayer
        {
            get
            {
                if (_captureVideoPreviewLayer == null)
                {
                    _captureVideoPreviewLayer = AVCaptureVideoPreviewLayer.FromSession(_captureSession);
                }
                return _captureVideoPreviewLayer;
            }
        }

        public AVCaptureSession CaptureSession => _captureSession;


        /// <summary>
        /// Shared sink for both delegates, where the media type string picks the path. Audio is
        /// forwarded only while AllowPlaySound is true. The autorelease pool drains Objective-C
        /// objects autoreleased while each buffer is handled on the dispatch queue threads.
        /// </summary>
        internal void OnOutputSampleBuffer(string avMediaType, CMSampleBuffer sampleBuffer)
        {
            if (_isStopped) return;

            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    if (avMediaType == tbCaptureSetting.AVMediaTypeVideo)
                    {
                        videoOutput(sampleBuffer);
                    }
                    else if (avMediaType == tbCaptureSetting.AVMediaTypeAudio)
                    {
                        if (AllowPlaySound)
                        {
                            audioOutput(sampleBuffer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbCaptureSession.OnOutputSampleBuffer");
            }
        }

        /// <summary>
        /// A buffer that ImageFromSampleBuffer cannot convert yields null and is dropped without
        /// calling the callback.
        /// </summary>
        void videoOutput(CMSampleBuffer sampleBuffer)
        {
            var image = tbCaptureSetting.ImageFromSampleBuffer(sampleBuffer);
            if (image != null)
            {
                VideoOutputCallback?.Invoke(image);
            }
        }

        /// <summary>
        /// Only the raw native pointer is passed, so the buffer must stay alive until
        /// PlayAudioBuffer returns. The audio delegate disposes it only after this call has
        /// finished.
        /// </summary>
        void audioOutput(CMSampleBuffer sampleBuffer)
        {
            if (sampleBuffer != null && sampleBuffer.Handle != IntPtr.Zero)
            {
                libAVAirPlayDllHelper.PlayAudioBuffer(sampleBuffer.Handle);
            }
        }
    }

    /// <summary>
    /// Receives buffers on the video queue and forwards them to the owning session tagged with the
    /// video media type.
    /// </summary>
    public class tbCaptureVideoDataOutputSampleBufferDelegate : AVCaptureVideoDataOutputSampleBufferDelegate
    {
        /// <summary>
        /// Set only by the session constructor. The other constructors leave it null, and the
        /// resulting exception in DidOutputSampleBuffer is caught and logged.
        /// </summary>
        tbCaptureSession mSession;
        public tbCaptureVideoDataOutputSampleBufferDelegate(tbCaptureSession session) : base()
        {
            this.mSession = session;
        }

        public tbCaptureVideoDataOutputSampleBufferDelegate() : base()
        {
        }

        /// <summary>
        /// Runtime constructors; the IntPtr one wraps an existing native object. Neither sets
        /// mSession.
        /// </summary>
        protected tbCaptureVideoDataOutputSampleBufferDelegate(NSObjectFlag t) : base(t)
        {
        }

        protected internal tbCaptureVideoDataOutputSampleBufferDelegate(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Dropped frames are ignored, and no count or log is kept.
        /// </summary>
        public override void DidDropSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
        }

        /// <summary>
        /// Each buffer is disposed right after OnOutputSampleBuffer returns, which releases the
        /// native buffer immediately instead of at garbage collection. Because conversion runs
        /// synchronously inside that call, the image has already been built before the buffer goes
        /// away.
        /// </summary>
        public override void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            try
            {
                if (mSession.IsStopped) return;

                mSession.OnOutputSampleBuffer(tbCaptureSetting.AVMediaTypeVideo, sampleBuffer);

                if (sampleBuffer != null)
                {
                    sampleBuffer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbcapturevideodataoutputsamplebufferdelegate.DidOutputSampleBuffer");
            }
        }
    }

    /// <summary>
    /// Mirrors the video delegate for the audio queue, but also checks AllowPlaySound, so audio
    /// arriving while sound is off never reaches the session.
    /// </summary>
    public class tbCaputreAudioDataOutputSampleBufferDelegate : AVCaptureAudioDataOutputSampleBufferDelegate
    {
        tbCaptureSession mSession;
        public tbCaputreAudioDataOutputSampleBufferDelegate(tbCaptureSession session) : base()
        {
            mSession = session;
        }

        public tbCaputreAudioDataOutputSampleBufferDelegate() : base()
        {

        }

        /// <summary>
        /// Runtime constructors; the IntPtr one wraps an existing native object. Neither sets
        /// mSession.
        /// </summary>
        protected tbCaputreAudioDataOutputSampleBufferDelegate(NSObjectFlag t) : base(t)
        {
        }

        protected internal tbCaputreAudioDataOutputSampleBufferDelegate(IntPtr handle) : base(handle)
        {
        }

        public override void DidDropSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {

        }

        /// <summary>
        /// Both gates are read for each buffer, so toggling AllowPlaySound takes effect on the next
        /// buffer. A buffer that passes is disposed after OnOutputSampleBuffer returns, by which
        /// time PlayAudioBuffer has already used its handle.
        /// </summary>
        void playSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            try
            {
                if (!mSession.AllowPlaySound || mSession.IsStopped) return;

                mSession.OnOutputSampleBuffer(tbCaptureSetting.AVMediaTypeAudio, sampleBuffer);

                if (sampleBuffer != null)
                {
                    sampleBuffer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbcaptureaudiodataoutputsamplebufferdelegate.DidOutputSampleBuffer");
            }
        }

        /// <summary>
        /// All work, including exception handling, happens in playSampleBuffer.
        /// </summary>
        public override void DidOutputSampleBuffer(AVCaptureOutput captureOutput, CMSampleBuffer sampleBuffer, AVCaptureConnection connection)
        {
            playSampleBuffer(captureOutput, sampleBuffer, connection);
        }
    }
}
