/*
 * Wraps one native WebRTC peer connection on AppKit. It builds the JSON configuration for the
 * engine, starts and stops the connection through MyRTC, and turns engine callbacks into .NET
 * events. Native messages arrive through StartCallback and are queued. A single background thread
 * drains that queue, parsing JSON signals (SDP, ICE candidates, ICE state, live-state and stats
 * reports) or forwarding raw data-channel bytes. Video frames go the other way: SetImage puts them
 * into a small bounded queue that a display loop empties with GetImage, and receive, display and
 * drop rates are counted along the way. Static state shared by every instance holds the sorted
 * screen rectangles and their display numbers. Engine commands are serialized on the instance
 * lock, and handshake steps are signalled through per-peer reset events so that callers can wait
 * on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    /// <summary>
    /// One instance per peer, identified by PeerName, which keys every MyRTC call and every reset
    /// event, so two instances with the same name share their native connection and their wait
    /// handles. The screen list, display-number map and received screen list are static and shared
    /// by all instances.
    /// </summary>
    public class RTCClient
    {
        #region 属性

        public static CGSize ScreenSize { get; set; }
        /// <summary>
        /// Maps a screen frame to the display number reported by AppKit; only GetScreens fills it,
        /// and it is cleared at the start of each enumeration.
        /// </summary>
        public static Dictionary<CGRect, int> ScreenNumbers { get { return mDictScreenID; } }
        
        /// <summary>
        /// Fits a w×h size inside the bounding box of the chosen quality, keeping the aspect ratio.
        /// Example: P1080 with 2560×1600 gives a ratio of 1.6, which is not above 1920/1080≈1.78,
        /// so the height is pinned to 1080 and the width becomes 1.6×1080=1728.
        /// </summary>
        public static CGSize GetSuitSize(RTCQualityType type, int w, int h)
        {
            int newW = 0;
            int newH = 0;

            int maxWidth = 0;
            int maxHeight = 0;

            switch (type)
            {
                case RTCQualityType.P720:
                    maxWidth = 1280; maxHeight = 720; break;
                case RTCQualityType.P1080:
                    maxWidth = 1920; maxHeight = 1080; break;
                case RTCQualityType.P2K:
                    maxWidth = 2560; maxHeight = 1440; break;
                case RTCQualityType.P4K:
                    maxWidth = 3840; maxHeight = 2160; break;
                case RTCQualityType.P8K:
                    maxWidth = 7680; maxHeight = 4320; break;
                // Default uses the input itself as the box, so the later branches return the input
                // size, with the width recomputed through the ratio and rounded.
                case RTCQualityType.Default:
                    maxWidth = w; maxHeight = h; break;
            }

            // A portrait input swaps the box when the enum value of type is above zero. Example:
            // P720 with 1080×2400 makes the box 720×1280; the ratio 0.45 is below 0.5625, so the
            // result is 576×1280.
            if (w < h && (int)type > 0)
            {
                int temp = maxWidth;
                maxWidth = maxHeight;
                maxHeight = temp;
            }

            // The input is kept unchanged only when it is strictly smaller than the box on both
            // sides; an exact 1920×1080 under P1080 falls through to the last branch and is
            // recomputed to the same size.
            if (maxWidth > w && maxHeight > h)
            {
                newW = w;
                newH = h;
            }
            else if ((double)w / (double)h > (double)maxWidth / (double)maxHeight)
            {
                newW = maxWidth;
                newH = Convert.ToInt32(((double)h / (double)w) * newW);
            }
            else
            {
                newH = maxHeight;
                newW = Convert.ToInt32(((double)w / (double)h) * newH);
            }

            return new CGSize(newW, newH);
        }

        /// <summary>
        /// Enumerates the NSScreen frames, rebuilds the frame-to-display-number map, and returns
        /// the frames sorted by X and then Y. Off the main thread, it re-runs itself on the main
        /// thread through InvokeOnMainThread and adopts that list, because NSScreen is an AppKit
        /// API.
        /// </summary>
        public static List<CGRect> GetScreens()
        {
            var list = new List<CGRect>();
            if (NSThread.IsMain == false)
            {
                NSBundle.MainBundle.InvokeOnMainThread(() =>
                {
                    list = GetScreens();
                });
            }
            else
            {
                // The map is rebuilt from scratch, so displays that were removed drop out; two
                // screens with identical frames would leave only the last display number under
                // that key.
                mDictScreenID.Clear();
                var arr = NSScreen.Screens;
                foreach (var item in arr)
                {
                    list.Add(item.Frame);

                    mDictScreenID[item.Frame] = Convert.ToInt32(((NSNumber)item.DeviceDescription[NSDeviceKey.Number]).UInt32Value);
                }
            }
            list.Sort(new ScreenXYComparer());
            return list;
        }

        /// <summary>
        /// Orders rectangles by ascending X and, for equal X, by ascending Y, which gives a stable
        /// left-to-right index for ScreenIndex.
        /// </summary>
        private class ScreenXYComparer : Comparer<CGRect>
        {
            public override int Compare(CGRect a, CGRect b)
            {
                if (a.X < b.X)
                    return -1;
                if (a.X > b.X)
                    return 1;
                if (a.Y < b.Y)
                    return -1;
                if (a.Y > b.Y)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Returns the cached static screen list, re-enumerating when asked or when it is empty.
        /// </summary>
        public static List<CGRect> GetScreensBySort(bool blnRefresh = false)
        {
            if (blnRefresh || mListScreen.Count == 0)
            {
                mListScreen = RTCClient.GetScreens();
            }

            // A 1920×1080 placeholder is added when no screen was found, so that index-based
            // lookups such as GetScreenRectByIndex and SetCurrentScreen always have at least one
            // entry.
            if (mListScreen.Count == 0)
            {
                MyLog.WriteLine("屏幕数量等于0", "GetScreens");
                mListScreen.Add(new CGRect(0, 0, 1920, 1080));
            }
            return mListScreen;
        }

        /// <summary>
        /// Clamps the index into the cached list. Example: index 5 with two screens returns entry
        /// 1, and -3 returns entry 0. The list must hold at least one rectangle.
        /// </summary>
        public static CGRect GetScreenRectByIndex(int index)
        {
            CGRect rect = CGRect.Empty;
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= mListScreen.Count)
            {
                index = mListScreen.Count - 1;
            }
            return mListScreen[index];
        }

        /// <summary>
        /// Refreshes the local rectangle list when asked or when it is empty. It returns the screen
        /// list last stored by SetScreens, not the rectangles it just enumerated.
        /// </summary>
        public static List<RTCScreen> GetScreensRTC(bool blnRefresh = false)
        {
            if (blnRefresh || mListScreen.Count == 0)
            {
                List<CGRect> list = RTCClient.GetScreens();
                list.Sort(new ScreenXYComparer());
                mListScreen = list;
            }
            return mListScreenRTC;
        }

        /// <summary>
        /// Replaces the screen lists with a list received from the remote side and reports what
        /// changed compared with the previous received list. A different count gives Refresh; the
        /// same count with different ToString text gives SizeChange; identical text gives None.
        /// Example: going from two to three screens gives Refresh.
        /// </summary>
        public static RTCScreenState SetScreens(List<RTCScreen> listScreen)
        {
            RTCScreenState ret = RTCScreenState.None;
            try
            {
                lock (mLockerScreen)
                {
                    StringBuilder sbNew = new StringBuilder();
                    StringBuilder sbOld = new StringBuilder();
                    foreach (var item in mListScreenRTCFromSocket)
                    {
                        sbOld.AppendLine(item.ToString());
                    }

                    // Both static lists are rebuilt in the order of the input and are not
                    // re-sorted here, so screen indexes follow the order the remote side sent.
                    mListScreenRTC.Clear();
                    mListScreen.Clear();
                    foreach (var item in listScreen)
                    {
                        mListScreenRTC.Add(item);
                        mListScreen.Add(item.Bound);
                        sbNew.AppendLine(item.ToString());
                    }

                    if (mListScreenRTCFromSocket.Count != listScreen.Count)
                    {
                        ret = RTCScreenState.Refresh;
                    }
                    else if (sbNew.ToString() != sbOld.ToString())
                    {
                        ret = RTCScreenState.SizeChange;
                    }
                    MyLog.WriteLine("屏幕：\r\n" + sbNew.ToString(), "GetScreens");
                    // The caller's list object itself is stored and becomes the baseline for the
                    // next comparison. Any exception is logged and the state computed so far is
                    // returned.
                    mListScreenRTCFromSocket = listScreen;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "GetScreens");
            }
            return ret;
        }

        #endregion

        #region 事件

        /// <summary>
        /// Raised for every signalling step, through OnSignalCallback, after the reset event of
        /// that step has been set.
        /// </summary>
        public event EventHandler<RTCEventArgs> SignalCallback;
        public event EventHandler<RTCEventArgs> ErrorCallback;
        public event EventHandler<RTCEventArgs> StateChanged;
        public event EventHandler<RTCEventArgs> VideoCallback;
        /// <summary>
        /// Receives raw data-channel bytes that the callback thread dequeues.
        /// </summary>
        public event EventHandler<RTCDataArgs> DataCallback;
        /// <summary>
        /// Re-raises log entries from MyLog whose sender is this instance.
        /// </summary>
        public event EventHandler<LogEventArgs> PrintLog;
        /// <summary>
        /// When this event has any subscriber, SetImage(NSImage, int) hands each frame directly to
        /// it and skips the frame queue.
        /// </summary>
        public event EventHandler<RTCEventArgs> VideoCallbackFormNow;

        #endregion

        #region 变量

        /// <summary>
        /// These static collections are shared by every client instance; the rectangle list and the
        /// received screen list are replaced, or rebuilt in place, by GetScreensBySort and
        /// SetScreens.
        /// </summary>
        protected static Dictionary<CGRect, int> mDictScreenID = new Dictionary<CGRect, int>();
        protected static List<CGRect> mListScreen = new List<CGRect>();
        protected static List<RTCScreen> mListScreenRTC = new List<RTCScreen>();
        protected static List<RTCScreen> mListScreenRTCFromSocket = new List<RTCScreen>();
        /// <summary>
        /// SetScreens holds this lock while it rebuilds the static lists.
        /// </summary>
        protected static object mLockerScreen = new object();

        /// <summary>
        /// The finalizer detaches the log handler that the constructors attached.
        /// </summary>
        ~RTCClient()
        {
            MyLog.WriteLogArrived -= MyLog_WriteLogArrived;
        }
        #endregion

        #region 基本方法

        /// <summary>
        /// This key is used with MyLog.LogAddByKey and MyLog.LogGetByKey to record the time to the
        /// first frame for this device.
        /// </summary>
        public string DeviceKey = string.Empty;

        protected Dictionary<int, NSImage> dictScreenshot = new Dictionary<int, NSImage>();

        /// <summary>
        /// This single argument object is reused by OnHandleSignalByStep and OnHandleError, so Step
        /// and the error fields keep their last values. StartRTC replaces it with a fresh instance.
        /// </summary>
        protected RTCEventArgs mEventArgs = new RTCEventArgs();

        private string strStreamingKey = string.Empty;
        public string StreamingKey
        {
            get { return strStreamingKey; }
            set { strStreamingKey = value; }
        }

        private bool blnAutoCreateStreamingKey = true;
        public bool AutoCreateStreamingKey
        {
            get { return blnAutoCreateStreamingKey; }
            set { blnAutoCreateStreamingKey = value; }
        }

        /// <summary>
        /// This is the reference point for the connect-to-first-image time logged by CalcFrameRate
        /// and printed by GetFps.
        /// </summary>
        protected DateTimeOffset mConnStartTime = DateTimeOffset.MinValue;
        public DateTimeOffset ConnStartTime
        {
            get { return mConnStartTime; }
            set { mConnStartTime = value; }
        }
        public RTCEventArgs Event { get { return mEventArgs; } }

        protected RTCCodecName mCodecName;
        public virtual RTCCodecName CodecName
        {
            get { return mCodecName; }
            // Setting the codec also runs init.
            internal set
            {
                mCodecName = value;
                init();
            }
        }

        protected RTCMode mMode = RTCMode.ScreenViewer;
        public RTCMode Mode
        {
            get { return mMode; }
            internal set { mMode = value; }
        }

        protected RTCCaptureMode mCaptureMode;
        public RTCCaptureMode CaptureMode
        {
            get { return mCaptureMode; }
            // Switching to LocalProcessReceive generates a shared-memory key only when none exists
            // yet. The key is made of the mode name, the current time to the millisecond and the
            // first eight characters of a new GUID, so later assignments keep the first key.
            // CreateRtcJson sends it as share_key.
            internal set
            {
                mCaptureMode = value;
                if (mCaptureMode == RTCCaptureMode.LocalProcessReceive && string.IsNullOrEmpty(ShareMemoryKey))
                {
                    ShareMemoryKey = $"{mCaptureMode.ToString()}_{System.DateTime.Now.ToString("yyyyMMddHHmmssfff")}_{System.Guid.NewGuid().ToString().Substring(0, 8)}";
                }
            }
        }

        protected MqttDeviceType mDeviceType = MqttDeviceType.None;
        public MqttDeviceType DeviceType
        {
            get { return mDeviceType; }
            // Each change of device type or feature type re-derives the remote device type, the
            // rotate mode and possibly the audio type through SetRemoteDevice.
            set
            {
                mDeviceType = value;
                SetRemoteDevice();
            }
        }

        protected MqttFeatureType mFeatureType = MqttFeatureType.RemoteControl;
        public MqttFeatureType FeatureType
        {
            get { return mFeatureType; }
            set
            {
                mFeatureType = value;
                SetRemoteDevice();
            }
        }

        private string mShareMemoryKey = string.Empty;
        public string ShareMemoryKey
        {
            get { return mShareMemoryKey; }
            set { mShareMemoryKey = value; }
        }

        private RTCRemoteDeviceType mRemoteDeviceType;
        public RTCRemoteDeviceType RemoteDeviceType
        {
            get { return mRemoteDeviceType; }
            set { mRemoteDeviceType = value; }
        }

        private RTCRemoteVideoRotateMode mRemoteVideoRotateMode;
        public RTCRemoteVideoRotateMode RemoteVideoRotateMode
        {
            get { return mRemoteVideoRotateMode; }
            set { mRemoteVideoRotateMode = value; }
        }

        /// <summary>
        /// True for ScreenShare and Camera modes. Stats handling uses it to read outbound RTP on
        /// the sending side and inbound RTP on the viewing side, and to choose how the frame rate
        /// is obtained.
        /// </summary>
        public bool IsSource
        {
            get
            {
                bool ret = (mMode == RTCMode.ScreenShare || mMode == RTCMode.Camera);
                return ret;
            }
        }
        private bool mHasICEConnected;
        public bool HasICEConnected
        {
            get { return mHasICEConnected; }
            protected set { mHasICEConnected = value; }
        }

        private RTCDataChannelParameter mDataChannelParameter = new RTCDataChannelParameter();
        public RTCDataChannelParameter DataChannelParameter
        {
            get { return mDataChannelParameter; }
            set { mDataChannelParameter = value; }
        }

        private int mRotate = 0;
        public int Rotate
        {
            get { return mRotate; }
            set { mRotate = value; }
        }

        protected RTCIceState mIceState = RTCIceState.IceNew;
        public RTCIceState IceState
        {
            get { return mIceState; }
            internal set { mIceState = value; }
        }


        protected CGSize mDeviceSize = CGSize.Empty;
        public CGSize DeviceSize
        {
            get { return mDeviceSize; }
            set { mDeviceSize = value; }
        }

        private string mPeerName = string.Empty;
        public string PeerName
        {
            get { return mPeerName; }
            protected set { mPeerName = value; }
        }

        protected string mLocalSdp = string.Empty;
        public string LocalSdp
        {
            get { return mLocalSdp; }
            private set { mLocalSdp = value; }
        }

        protected string mRemoteSdp = string.Empty;
        protected bool mHaveSetRemoteSdp = false;
        public string RemoteSdp
        {
            get { return mRemoteSdp; }
            private set { mRemoteSdp = value; }
        }

        protected string mAnswerSdp = string.Empty;
        protected bool mHaveSetAnswerSdp = false;
        public string AnswerSdp
        {
            get { return mAnswerSdp; }
            set { mAnswerSdp = value; }
        }

        protected string mLocalIce = string.Empty;
        public string LocalIce
        {
            get { return mLocalIce; }
            // Every non-empty assignment is appended to mLocalIceList, so the list gathers every
            // local candidate of the connection; assigning an empty string clears the list, as
            // StopRTC does.
            private set
            {
                mLocalIce = value;
                if (string.IsNullOrEmpty(value))
                {
                    mLocalIceList.Clear();
                    return;
                }
                mLocalIceList.Add(value);
            }
        }

        protected string mRemoteIce = string.Empty;
        protected List<string> mRemoteIceList = new List<string>();
        protected List<string> mLocalIceList = new List<string>();
        public string RemoteIce
        {
            get { return mRemoteIce; }
            // Works like LocalIce: values accumulate in mRemoteIceList, which SetRemoteIce uses to
            // reject duplicates, and an empty string clears it.
            set
            {
                mRemoteIce = value;
                if (string.IsNullOrEmpty(value))
                {
                    mRemoteIceList.Clear();
                    return;
                }
                mRemoteIceList.Add(value);
            }
        }
        public List<string> RemoteIceList { get { return mRemoteIceList; } }
        public List<string> LocalIceList { get { return mLocalIceList; } }

        protected bool mPrintFps;
        public bool PrintFps
        {
            get { return mPrintFps; }
            set { mPrintFps = value; }
        }

        protected int mFps = 30;
        public int Fps
        {
            get { return mFps; }
            // An unchanged value returns early. Otherwise zero or below becomes 15, and 60 or
            // above becomes 60. Examples: 0 gives 15, 90 gives 60, and 24 stays 24.
            set
            {
                if (mFps == value)
                {
                    return;
                }
                mFps = value;
                if (mFps <= 0) { mFps = 15; }
                else if (mFps >= 60) { mFps = 60; }
            }
        }

        protected int mScreenIndex;
        public int ScreenIndex
        {
            get { return mScreenIndex; }
            // Zero or below is stored as 0 without touching the screen list. A positive value
            // re-enumerates the screens and is clamped to the last index. Example: 3 with two
            // screens becomes 1.
            set
            {
                if (mScreenIndex == value)
                {
                    return;
                }
                mScreenIndex = value;
                if (mScreenIndex <= 0) { mScreenIndex = 0; }
                else
                {
                    GetScreensBySort(true);
                    if (mScreenIndex > mListScreen.Count - 1) { mScreenIndex = mListScreen.Count - 1; }
                }
            }
        }

        private int mScreenID = -1;
        public int ScreenID
        {
            get { return mScreenID; }
            set { mScreenID = value; }
        }

        protected int mScreenWidth;
        public int ScreenWidth
        {
            get { return mScreenWidth; }
            // Negative widths are stored as 0; SetCurrentScreen only assigns positive sizes.
            set
            {
                if (mScreenWidth == value)
                {
                    return;
                }
                mScreenWidth = value;
                if (mScreenWidth <= 0) { mScreenWidth = 0; }
            }
        }

        protected int mScreenHeight;
        public int ScreenHeight
        {
            get { return mScreenHeight; }
            set
            {
                if (mScreenHeight == value)
                {
                    return;
                }
                mScreenHeight = value;
                if (mScreenHeight <= 0) { mScreenHeight = 0; }
            }
        }

        protected RTCQuality mQuality = RTCQuality.Auto;
        public RTCQuality Quality
        {
            get { return mQuality; }
            set
            {
                if (mQuality == value)
                {
                    return;
                }
                mQuality = value;
            }
        }

        protected RTCQualityType mQualityType;
        public RTCQualityType QualityType
        {
            get { return mQualityType; }
            set
            {
                if (mQualityType == value)
                {
                    return;
                }
                mQualityType = value;
            }
        }


        protected bool mIsOpenLocalVideo;
        public bool IsOpenLocalLocalVideo
        {
            get { return mIsOpenLocalVideo; }
            set
            {
                if (mIsOpenLocalVideo == value)
                {
                    return;
                }
                mIsOpenLocalVideo = value;
            }
        }

        protected bool mIsOpenLocalAudio;
        public bool IsOpenLocalAudio
        {
            get { return mIsOpenLocalAudio; }
            set
            {
                if (mIsOpenLocalAudio == value)
                {
                    return;
                }
                mIsOpenLocalAudio = value;
            }
        }

        protected RTCAudioType mAudioType;
        public RTCAudioType AudioType
        {
            get { return mAudioType; }
            set
            {
                if (mAudioType == value)
                {
                    return;
                }
                mAudioType = value;
            }
        }

        protected bool mIsConnected;
        public bool IsConnected
        {
            get { return mIsConnected; }
            private set
            {
                if (mIsConnected == value)
                    return;
                mIsConnected = value;
            }
        }

        protected bool mIsStarted;
        public bool IsStarted
        {
            get { return mIsStarted; }
            private set
            {
                if (mIsStarted == value)
                {
                    return;
                }
                mIsStarted = value;
            }
        }

        protected bool mIsPause;
        public bool IsPause
        {
            get { return mIsPause; }
            private set
            {
                if (mIsPause == value)
                    return;
                mIsPause = value;
            }
        }

        protected bool mIsPauseVideo;
        public bool IsPauseVideo
        {
            get { return mIsPauseVideo; }
            private set
            {
                if (mIsPauseVideo == value)
                    return;
                mIsPauseVideo = value;
            }
        }

        /// <summary>
        /// The audio, microphone and local-video pause flags start as true, and StopRTC sets the
        /// first two back to true. NoticeLiveState messages update all of them.
        /// </summary>
        protected bool mIsPauseAudio = true;
        public bool IsPauseAudio
        {
            get { return mIsPauseAudio; }
            private set
            {
                if (mIsPauseAudio == value)
                {
                    return;
                }
                mIsPauseAudio = value;
            }
        }

        protected bool mIsPauseMicrophone = true;
        public bool IsPauseMicrophone
        {
            get { return mIsPauseMicrophone; }
            private set
            {
                if (mIsPauseMicrophone == value)
                {
                    return;
                }
                mIsPauseMicrophone = value;
            }
        }

        protected bool mIsPauseVideoLocal = true;
        public bool IsPauseVideoLocal
        {
            get { return mIsPauseVideoLocal; }
            private set
            {
                if (mIsPauseVideoLocal == value)
                {
                    return;
                }
                mIsPauseVideoLocal = value;
            }
        }

        private bool mShowMouse = true;
        public bool ShowMouse
        {
            get { return mShowMouse; }
            set { mShowMouse = value; }
        }

        private bool mNeedUpdateOptions = false;
        public bool NeedUpdateOptions
        {
            get { return mNeedUpdateOptions; }
            set { mNeedUpdateOptions = value; }
        }

        /// <summary>
        /// When this is false, SendData refuses to send. The flag is rewritten whenever the engine
        /// reports a data-channel state change.
        /// </summary>
        private bool mIsOpenDataChannel = true;
        public bool IsOpenDataChannel
        {
            get { return mIsOpenDataChannel; }
            set { mIsOpenDataChannel = value; }
        }

        /// <summary>
        /// False until the first frame arrives after a start. CalcFrameRate uses it to log the
        /// startup time once, and StopRTC resets it.
        /// </summary>
        protected bool mShowImage;
        public bool ShowImage
        {
            get { return mShowImage; }
            private set { mShowImage = value; }
        }


        protected DateTimeOffset mLastCalcFpsTime = DateTimeOffset.Now;
        protected DateTimeOffset mStartTime = DateTimeOffset.MinValue;
        protected DateTimeOffset mReceiveTime = DateTimeOffset.MinValue;
        protected DateTimeOffset mStopTime = DateTimeOffset.MinValue;
        public DateTimeOffset StartTime { get { return mStartTime; } }
        public DateTimeOffset ReceiveTime { get { return mReceiveTime; } }
        public DateTimeOffset StopTime { get { return mStopTime; } }

        /// <summary>
        /// Each of the receive, display and drop counters comes as a pair: Total counts since
        /// StartRTC, and Pass counts since the last rate computation in CalcFrameRate, which turns
        /// Pass into the per-second Rate string and resets it.
        /// </summary>
        protected long mFrameDropPass;
        protected long mFrameDropTotal;
        public long FrameDropTotal { get { return mFrameDropTotal; } }
        protected string mFrameDropRate = string.Empty;
        public string FrameDropRate { get { return mFrameDropRate; } }

        protected long mFrameReceivePass;
        protected long mFrameReceiveTotal;

        public long FrameReceiveTotal { get { return mFrameReceiveTotal; } }
        protected string mFrameReceiveRate = string.Empty;
        public string FrameReceiveRate { get { return mFrameReceiveRate; } }

        protected long mFrameDisplayPass;
        protected long mFrameDisplayTotal;
        public long FrameDisplayTotal { get { return mFrameDisplayTotal; } }
        protected string mFrameDisplayRate = string.Empty;
        public string FrameDisplayRate { get { return mFrameDisplayRate; } }

        protected RTCIcePolicy mIcePolicy;
        public RTCIcePolicy IcePolicy
        {
            get { return mIcePolicy; }
            set { mIcePolicy = value; }
        }

        protected int mCodec;
        public int Codec
        {
            get { return mCodec; }
            set { mCodec = value; }
        }

        protected bool mIsKeepLastConnection;
        public bool IsKeepLastConnection
        {
            get { return mIsKeepLastConnection; }
            set { mIsKeepLastConnection = value; }
        }

        protected bool mIsHardwareAcceleration = true;
        public bool IsHardwareAcceleration
        {
            get { return mIsHardwareAcceleration; }
            set { mIsHardwareAcceleration = value; }
        }

        protected RTCCodecType mCodecType;
        public RTCCodecType CodecType
        {
            get { return mCodecType; }
            set { mCodecType = value; }
        }

        protected RTCTurn mTurn = new RTCTurn();
        public RTCTurn Turn
        {
            get { return mTurn; }
            set { mTurn = value; }
        }

        public string CodecVideo { get; set; } = string.Empty;
        public string CodecAudio { get; set; } = string.Empty;
        public string LocalCandidateType { get; set; } = string.Empty;
        public string RemoteCandidateType { get; set; } = string.Empty;
        public RTCCandidate LocalCandidate { get; set; } = new RTCCandidate();
        public RTCCandidate RemoteCandidate { get; set; } = new RTCCandidate();
        public Dictionary<string, RTCCandidate> LocalCandidateDict { get; set; } = new Dictionary<string, RTCCandidate>();
        public Dictionary<string, RTCCandidate> RemoteCandidateDict { get; set; } = new Dictionary<string, RTCCandidate>();
        public RTCTransport Transport { get; private set; }
        public RTCCandidatePair CandidatePair { get; private set; }
        public RTCRtpVideo RtpVideo { get; private set; }
        public RTCRtpVideo RtpAudio { get; private set; }
        public RTCRtpVideo FirstMinuteRtpVideo { get; private set; }
        public RTCCandidatePair FirstMinuteCandidatePair { get; private set; }
        public long FirstRtpVideoTime { get; private set; }
        public RTCTransport FirstMinuteTransport { get; private set; }
        public long RtpVideoFps { get; private set; }

        /// <summary>
        /// True when either side of the selected candidate pair is a relay. It is also true when
        /// either type is anything other than host or srflx, including the empty string used before
        /// any stats arrive. Examples: host/srflx gives false, prflx/host gives true, and
        /// empty/empty gives true.
        /// </summary>
        public bool IsRemote
        {
            get
            {
                if (LocalCandidateType == "relay" || RemoteCandidateType == "relay")
                {
                    return true;
                }
                List<string> listLocalTypes = new List<string>();
                listLocalTypes.Add("host");
                listLocalTypes.Add("srflx");
                return listLocalTypes.Contains(LocalCandidateType) == false || listLocalTypes.Contains(RemoteCandidateType) == false;
            }
        }

        #endregion

        #region 构造与析构函数

        /// <summary>
        /// Both constructors subscribe to log output and to desktop screen changes. This protected
        /// one leaves PeerName empty, so a subclass must set it before any MyRTC or reset-event
        /// call.
        /// </summary>
        protected RTCClient()
        {
            MyLog.WriteLogArrived += MyLog_WriteLogArrived;
            MyVirtualDesktop.ScreenChanged += MyVirtualDesktop_ScreenChanged;
        }

        /// <summary>
        /// A desktop screen change re-enumerates the shared screen list.
        /// </summary>
        private void MyVirtualDesktop_ScreenChanged(object sender, EventArgs e)
        {
            GetScreensBySort(true);
        }

        public RTCClient(string peerName)
        {
            mPeerName = peerName;
            MyLog.WriteLogArrived += MyLog_WriteLogArrived;
            MyVirtualDesktop.ScreenChanged += MyVirtualDesktop_ScreenChanged;
        }

        private void MyLog_WriteLogArrived(object sender, LogEventArgs e)
        {
            // MyLog raises this event for every client, so entries from other instances are
            // filtered out here.
            if (sender != this)
            {
                return;
            }
            PrintLog?.Invoke(sender, e);
        }
        #endregion

        #region 创建后统一调用方法，提高可读性

        /// <summary>
        /// 通用方法，等待ManualResetEvent
        /// </summary>
        /// <param name="step">步骤</param>
        /// <param name="timeoutAsSecond">操作超时时间（秒）</param>
        public virtual bool WaitOne(RTCStep step, double timeoutAsSecond)
        {
            bool ret = false;
            try
            {
                // Looks up the reset event keyed by this peer and the step name. When none exists,
                // the step counts as already passed and true is returned.
                var mre = MyReset.GetOrSet(ResetType.Get, PeerName, step.ToString(), timeoutAsSecond);
                if (mre == null)
                {
                    ret = true;
                    return ret;
                }
                // The timeout in seconds becomes milliseconds. Example: 1.5 becomes 1500 ms. False
                // means the step was not signalled in time; any exception also yields false.
                ret = mre.WaitOne((int)(timeoutAsSecond * 1000), false);
                return ret;
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "WaitOne");
            }
            return ret;
        }

        /// <summary>
        /// 通用方法，Set ManualResetEvent
        /// </summary>
        /// <param name="step">步骤</param>
        public virtual void Set(RTCStep step)
        {
            // Releases every waiter on this step for this peer. OnSignalCallback calls this for
            // each signalled step before raising SignalCallback.
            MyReset.GetOrSet(ResetType.Set, PeerName, step.ToString(), 0);
        }

        /// <summary>
        /// 通用方法，Clear ManualResetEvent
        /// </summary>
        /// <param name="step">步骤</param>
        public virtual void Clear(RTCStep step)
        {
            MyReset.Clear(PeerName, step.ToString());
        }
        #endregion

        #region 其它

        private void init()
        {
        }

        /// <summary>
        /// Prefixes the peer name, tags the entry with the runtime class name, and passes this
        /// instance along so that MyLog_WriteLogArrived can route it back. Successful entries are
        /// blue and failures red.
        /// </summary>
        public virtual void Log(string msg, bool blnResult = true)
        {
            string classType = this.GetType().Name;
            MyLog.Log($"远程客户端（{PeerName}）{msg}", classType, true, blnResult ? NSColor.Blue : NSColor.Red, string.Empty, blnResult, this);
        }

        public virtual void LogException(Exception ex, string funcTitle)
        {
            LogException(ex.ToString(), funcTitle);
        }

        public virtual void LogException(string msg, string funcTitle)
        {
            Log(msg);
            Common.LogException(msg, $"{this.GetType().Name}--{funcTitle}");
        }
        #endregion

        #region 底层通过Image包装进行重新定义

        /// <summary>
        /// Called once per incoming frame. The first frame after a start records the receive time
        /// and logs how long the connection and the start took. After that, rates are recomputed
        /// whenever more than a second has passed. Example: 45 frames received over 1.5 s gives
        /// "30".
        /// </summary>
        private void CalcFrameRate()
        {
            if (mShowImage == false)
            {
                mShowImage = true;
                mReceiveTime = DateTimeOffset.Now;
                mLastCalcFpsTime = DateTimeOffset.Now;

                MyLog.LogAddByKey(DeviceKey, KeyDefine.ConnectReceiveImageTime, (mReceiveTime - mConnStartTime).TotalSeconds);
                Log($"收到第一帧图片，启动耗时：{(mReceiveTime - mStartTime).TotalSeconds.ToString()}秒");
                Log(MyLog.LogGetByKey(DeviceKey));
            }
            mFrameReceiveTotal++;
            mFrameReceivePass++;
            double spanSeconds = (DateTimeOffset.Now - mLastCalcFpsTime).TotalSeconds;
            if (spanSeconds > 1)
            {
                mLastCalcFpsTime = DateTimeOffset.Now;
                mFrameReceiveRate = ((int)(mFrameReceivePass / spanSeconds)).ToString();
                // The drop and display Pass counters are increased in SetImageEx; computing all
                // three rates over the same span keeps them comparable.
                mFrameDropRate = ((int)(mFrameDropPass / spanSeconds)).ToString();
                mFrameDisplayRate = ((int)(mFrameDisplayPass / spanSeconds)).ToString();
                mFrameReceivePass = 0;
                mFrameDropPass = 0;
                mFrameDisplayPass = 0;

                if (mPrintFps)
                {
                    Log(GetFps().ToString(), false);
                }
            }
        }

        /// <summary>
        /// 调用底层引擎获取图片
        /// </summary>
        /// <returns></returns>
        public NSImage GetImage()
        {
            return SetImage(null, false);
        }
        /// <summary>
        /// 调用底层引擎设置并获取图片
        /// </summary>
        /// <param name="imgInsert"></param>
        /// <returns></returns>
        public NSImage SetImage(NSImage imgInsert, int rotate = 0)
        {
            // With a direct subscriber, the frame is counted and passed to VideoCallback and then
            // to VideoCallbackFormNow with a null sender. It never enters the queue, so the return
            // value is always null.
            if (VideoCallbackFormNow != null)
            {
                RTCEventArgs e1 = new RTCEventArgs();
                e1.Image = imgInsert;
                e1.ImageRotate = rotate;

                OnHandleVideoCallback(this, e1);
                CalcFrameRate();
                VideoCallbackFormNow(null, e1);
                return null;
            }
            return SetImage(imgInsert, false, rotate);
        }
        /// <summary>
        /// 调用底层引擎设置并获取图片
        /// </summary>
        /// <param name="imgInsert"></param>
        /// <returns></returns>
        public NSImage SetImage(NSImage imgInsert, bool isClear, int rotate = 0)
        {
            RTCEventArgs e1 = SetImageEx(imgInsert, isClear, rotate);
            if (e1 == null)
            {
                return null;
            }
            else
            {
                return e1.Image;
            }
        }
        /// <summary>
        /// 调用底层引擎设置并获取图片
        /// </summary>
        /// <returns></returns>
        public RTCEventArgs GetImageEx()
        {
            return SetImageEx(null, false);
        }

        /// <summary>
        /// 调用底层引擎设置并获取图片
        /// </summary>
        /// <param name="imgInsert"></param>
        /// <returns></returns>
        public RTCEventArgs SetImageEx(NSImage imgInsert, bool isClear, int rotate = 0)
        {
            RTCEventArgs ret = null;
            lock (mLokerQ)
            {
                if (imgInsert != null || isClear)
                {
                    // When the queue is full, every queued frame is dropped, not just the oldest,
                    // so the display jumps to the newest frame. Example: with MaxQueueCount 5 and
                    // a stalled consumer, the sixth insert drops 5 frames, adds 5 to the drop
                    // total, and leaves a queue of 1.
                    if (mQ.Count >= mMaxQueueCount || isClear)
                    {
                        while (mQ.Count > 0)
                        {
                            mFrameDropTotal++;
                            mFrameDropPass++;
                            // Each discarded image is disposed inside its own autorelease pool, so
                            // the native memory behind it is released at once and not when the
                            // thread's outer pool drains.
                            using (NSAutoreleasePool p = new NSAutoreleasePool())
                            {
                                var e = mQ.Dequeue();
                                if (e.Image != null)
                                {
                                    e.Image.Dispose();
                                    e.Image = null;
                                }
                                e = null;
                            }
                        }
                    }

                    if (imgInsert != null)
                    {
                        CalcFrameRate();
                        RTCEventArgs e = new RTCEventArgs();
                        e.Image = imgInsert;
                        e.ImageRotate = rotate;
                        mQ.Enqueue(e);
                        // VideoCallback handlers run while the queue lock is held, so another
                        // thread calling GetImage waits until they return.
                        OnHandleVideoCallback(this, e);
                    }
                    return null;
                }
                else if (mQ.Count > 0)
                {
                    ret = mQ.Dequeue();
                    mFrameDisplayTotal++;
                    mFrameDisplayPass++;
                    // Records whether the last consume call found a frame; StopRTC clears the
                    // queue with isClear, and those dropped frames count as drops.
                    mInShowingImage = true;
                    return ret;
                }
                mInShowingImage = false;
            }
            return null;
        }


        /// <summary>
        /// 打印帧率日志
        /// </summary>
        protected virtual StringBuilder GetFps()
        {
            StringBuilder sbLog = new StringBuilder();
            sbLog.AppendLine("本次恢复屏幕花费了以下时间");
            sbLog.AppendLine($"启动时间：{ (mReceiveTime - mConnStartTime).TotalSeconds.ToString()}秒");
            sbLog.AppendLine($"累计接收帧率：{mFrameReceiveTotal}");
            sbLog.AppendLine($"累计显示帧率：{mFrameDisplayTotal}");
            sbLog.AppendLine($"累计掉帧帧率：{mFrameDropTotal}");
            sbLog.AppendLine($"当前秒接收帧：{mFrameReceiveRate}");
            sbLog.AppendLine($"当前秒显示帧：{mFrameDisplayRate}");
            sbLog.AppendLine($"当前秒掉落帧：{mFrameDropRate}");
            return sbLog;
        }

        public void PrintFpsLog()
        {
            Log(GetFps().ToString(), false);
        }

        public void PrintRtcState()
        {
            // Goes through CallRtcApiWithLocker, so it does nothing and logs a rejection unless
            // the client is started and ICE is connected.
            CallRtcApiWithLocker(RTCInterfaceType.GetRtcState);
        }
        public void SetRemoteDevice()
        {
            RemoteDeviceType = MyMqtt.GetRemoteDeviceType(mDeviceType, mFeatureType);
            RemoteVideoRotateMode = MyMqtt.GetRemoteVideoRotateMode(RemoteDeviceType);
            // Device types whose enum name lacks "SupportMic" force the audio input to the
            // microphone.
            if (mDeviceType.ToString().Contains("SupportMic") == false)
            {
                AudioType = RTCAudioType.Microphone;
            }
        }

        /// <summary>
        /// 重置参数，为下次连接准备
        /// </summary>
        public virtual void ResetRTC()
        {
            // Stops first, so the final stats query in StopRTC can still fill these fields before
            // they are cleared for the next connection.
            StopRTC();

            HasICEConnected = false;
            CodecAudio = string.Empty;
            CodecVideo = string.Empty;

            RtpVideo = null;
            Transport = null;
            FirstRtpVideoTime = 0;
            FirstMinuteRtpVideo = null;
            FirstMinuteCandidatePair = null;
            FirstMinuteTransport = null;

            LocalCandidate = new RTCCandidate();
            LocalCandidateType = string.Empty;
            LocalCandidateDict.Clear();

            RemoteCandidate = new RTCCandidate();
            RemoteCandidateType = string.Empty;
            RemoteCandidateDict.Clear();

            CandidatePair = new RTCCandidatePair();
        }

        /// <summary>
        /// An explicit ScreenID of 0 or more wins. Otherwise the display number of the current
        /// rectangle is used, and failing that the screen index. Example: ScreenID -1, index 1, and
        /// a rectangle mapped to display 2 gives 2.
        /// </summary>
        public int GetCurrentScreenID()
        {
            if (ScreenID >= 0)
            {
                return ScreenID;
            }
            var rect = GetCurrentScreen();
            if (mDictScreenID.ContainsKey(rect))
            {
                return mDictScreenID[rect];
            }
            return mScreenIndex;
        }

        /// <summary>
        /// Ensures the shared list is populated and returns the clamped rectangle at ScreenIndex. A
        /// refresh request calls GetScreensBySort with false, so it only enumerates when the list
        /// is empty.
        /// </summary>
        public virtual CGRect GetCurrentScreen(bool blnRefresh = false)
        {
            if (blnRefresh || mListScreen.Count == 0)
            {
                GetScreensBySort(false);
            }
            // GetScreenRectByIndex clamps mScreenIndex against the current list.
            return GetScreenRectByIndex(mScreenIndex);
        }

        /// <summary>
        /// Clamps the index to the list, falls back to the rectangle's own size for missing
        /// dimensions, and stores index, width and height through their setters. It then resolves
        /// ScreenID from the AppKit display map or, failing that, from the remote screen list by
        /// DisplayIndex. When neither matches, ScreenID keeps its previous value.
        /// </summary>
        public virtual void SetCurrentScreen(int screenIndex, int screenWidth, int screenHeight, bool blnRefresh = false)
        {
            var list = GetScreensBySort(blnRefresh);
            if (screenIndex < 0) { screenIndex = 0; }
            else if (screenIndex > list.Count - 1) { screenIndex = list.Count - 1; }
            var rect = list[screenIndex];
            if (screenWidth <= 0) { screenWidth = (int)rect.Width; }
            if (screenHeight <= 0) { screenHeight = (int)rect.Height; }
            if (screenWidth > 0) { ScreenWidth = screenWidth; }
            if (screenHeight > 0) { ScreenHeight = screenHeight; }
            if (screenIndex >= 0)
            {
                ScreenIndex = screenIndex;

                if (mDictScreenID.ContainsKey(rect))
                {
                    ScreenID = mDictScreenID[rect];
                }
                else
                {
                    foreach (var item in mListScreenRTC)
                    {
                        if (item.DisplayIndex == screenIndex)
                        {
                            ScreenID = item.ID;
                            break;
                        }
                    }
                }
            }
        }

        public virtual bool SetScreenIndex(int screenIndex, int screenWidth = 0, int screenHeight = 0, bool showMouse = true, RTCQualityType qualityType = RTCQualityType.Default, int fps = -1, RTCScreenState screenState = RTCScreenState.None)
        {
            // Quality -1 leaves the current quality untouched.
            return SetOptions(fps, screenWidth, screenHeight, screenIndex, -1, showMouse, qualityType, screenState);
        }

        public virtual bool SetQuality(int quality = -1)
        {
            // Zero fps and zero size keep the current frame rate and size. The quality is applied
            // and the current ShowMouse is passed through unchanged.
            return SetOptions(0, 0, 0, -1, quality, ShowMouse);
        }

        /// <summary>
        /// Applies the non-default arguments to the local settings, then pushes the current
        /// settings to the engine. Example: fps 20 with 2560×1440 and P1080 stores 20 fps and
        /// 1920×1080.
        /// </summary>
        public virtual bool SetOptions(int fps = 0, int screenWidth = 0, int screenHeight = 0, int screenIndex = -1, int quality = -1, bool showMouse = true, RTCQualityType qualityType = RTCQualityType.Default, RTCScreenState screenState = RTCScreenState.None)
        {
            if (fps > 0)
            { Fps = fps; }
            if (Fps > 60) { Fps = 60; }

            if (screenIndex < 0)
            {
                screenIndex = ScreenIndex;
            }
            if (quality >= 0)
            {
                // Any quality above 1 is clamped to 1 before the enum cast, so only the values 0
                // and 1 reach mQuality here.
                if (quality > 1) { quality = 1; }
                mQuality = (RTCQuality)quality;
            }
            var newSize = CGSize.Empty;
            // A size is fitted with GetSuitSize only when both dimensions are positive; otherwise
            // the stored size is reused.
            if (screenWidth <= 0 || screenHeight <= 0)
            {
                newSize = new CGSize(ScreenWidth, ScreenHeight);
            }
            else
            {
                newSize = GetSuitSize(qualityType, screenWidth, screenHeight);
            }
            ShowMouse = showMouse;
            SetCurrentScreen(screenIndex, (int)newSize.Width, (int)newSize.Height, true);
            var ret = CallRtcApiWithLocker(RTCInterfaceType.SetOptions, screenState);
            // When the engine rejects the call, for example before ICE is connected, the flag is
            // set. In ScreenShare mode, OnHandleStateChaged replays SetOptions with default
            // arguments once ICE completes, which keeps size and index but sets ShowMouse to true.
            if (ret == false)
            {
                NeedUpdateOptions = true;
            }
            return ret;
        }

        public void SetAnswerSdp(string answerSdp)
        {
            // An answer is applied at most once per connection. A repeat of the same answer is
            // passed through until the flag is set, while a different answer is ignored when one
            // is already stored (for example, one produced by LocalCreateAnswer). StopRTC resets
            // the flag.
            if (mHaveSetAnswerSdp || string.IsNullOrEmpty(answerSdp))
            {
                return;
            }
            if (string.IsNullOrEmpty(mAnswerSdp) == false)
            {
                if (mAnswerSdp != answerSdp)
                {
                    return;
                }
            }
            mAnswerSdp = answerSdp;
            mHaveSetAnswerSdp = true;
            MyRTC.SetRemoteSdp(PeerName, RTCSdpType.AnswerSdp, mAnswerSdp);
        }

        public void SetRemoteSdp(string remoteSdp)
        {
            // The offer follows the same once-per-connection rule as the answer. The
            // MqttWaitingSdp step is signalled before the engine call, so waiters are released
            // even if the engine handles the SDP later.
            if (mHaveSetRemoteSdp || string.IsNullOrEmpty(remoteSdp))
            {
                return;
            }
            if (string.IsNullOrEmpty(mRemoteSdp) == false)
            {
                if (mRemoteSdp != remoteSdp)
                {
                    return;
                }
            }

            mHaveSetRemoteSdp = true;
            mRemoteSdp = remoteSdp;
            Set(RTCStep.MqttWaitingSdp);
            MyRTC.SetRemoteSdp(PeerName, RTCSdpType.OfferSdp, mRemoteSdp);
        }

        public void SetRemoteIce(string ice)
        {
            // Rejects empty candidates, candidates already seen in this connection, and text that
            // does not parse as JSON. Accepted candidates are appended through RemoteIce, signal
            // MqttWaitingICE, and go to the engine.
            if (string.IsNullOrEmpty(ice) || mRemoteIceList.Contains(ice) || JsonParser.ParseJson(ice) == null)
            {
                return;
            }
            RemoteIce = ice;
            Set(RTCStep.MqttWaitingICE);
            MyRTC.AddIceCandidate(PeerName, RemoteIce);
        }

        public bool PauseRTC()
        {
            if (IsStarted == false)
            {
                return false;
            }
            // Only the whole-connection pause flag is set locally. The finer pause flags change
            // when the engine reports the new state through NoticeLiveState.
            mIsPause = true;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.All, true, false);
        }

        public bool ResumeRTC()
        {
            if (IsStarted == false)
            {
                return false;
            }
            mIsPause = false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.All, false, false);
        }

        public bool PauseVideo()
        {
            if (IsStarted == false)
            { return false; }
            // The ChangeState arguments are the control type, pause or resume, and whether the
            // local side is addressed. So PauseVideo and PauseAudio act on the remote stream,
            // while PauseMicrophone and PauseVideoLocal act on the local one.
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, true, false);
        }

        public bool ResumeVideo()
        {
            if (IsStarted == false)
            { return false; }
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, false, false);
        }

        public bool PauseAudio()
        {
            if (IsStarted == false)
            {
                return false;
            }
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, true, false);
        }

        public bool ResumeAudio()
        {
            if (IsStarted == false)
            {
                return false;
            }
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, false, false);
        }

        public bool PauseMicrophone()
        {
            if (IsStarted == false)
            { return false; }
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, true, true);
        }

        public bool ResumeMicrophone()
        {
            if (IsStarted == false)
            { return false; }
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, false, true);
        }

        public bool PauseVideoLocal()
        {
            if (IsStarted == false)
            {
                return false;
            }
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, true, true);
        }

        public bool ResumeVideoLocal()
        {
            if (IsStarted == false)
            {
                return false;
            }
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, false, true);
        }

        /// <summary>
        /// Builds the nested configuration that StartRTC serializes to JSON for
        /// CeratePeerConnection. The global and peer sections are always present; the rest is added
        /// only when isSetShareState is false. audio_transfer and the mode-dependent values read
        /// mMode, which StartRTC assigns before calling this, while global audio_source reads the
        /// mode argument.
        /// </summary>
        public Dictionary<object, object> CreateRtcJson(RTCMode mode, bool isCreateOfferSdp = true, bool isSetShareState = false, RTCScreenState screenState = RTCScreenState.None)
        {
            var dictRtcJson = new Dictionary<object, object>();
            dictRtcJson.Add("audio_transfer", (int)mMode);
            var dictVideo = new Dictionary<object, object>();
            dictVideo.Add("width", this.ScreenWidth);
            dictVideo.Add("height", this.ScreenHeight);
            dictVideo.Add("fps", this.mFps);
            dictVideo.Add("bit_rate", (int)this.mQuality);

            var dictGloalLiveConfig = new Dictionary<object, object>();
            dictGloalLiveConfig.Add("audio_source", mode == RTCMode.Camera ? 1 : 0);
            dictGloalLiveConfig.Add("open_local_video", IsOpenLocalLocalVideo);
            dictGloalLiveConfig.Add("video", dictVideo);
            dictRtcJson.Add("global_live_config", dictGloalLiveConfig);


            int screenState2 = (int)screenState;
            // Negative screen states are sent as 0.
            if (screenState2 < 0) { screenState2 = 0; }

            var dictPeerVideoConfig = new Dictionary<object, object>();
            dictPeerVideoConfig.Add("width", this.ScreenWidth);
            dictPeerVideoConfig.Add("height", this.ScreenHeight);
            dictPeerVideoConfig.Add("fps", this.mFps);
            dictPeerVideoConfig.Add("bit_rate", (int)this.mQuality);

            var dictPeerLiveConfig = new Dictionary<object, object>();
            dictPeerLiveConfig.Add("video_source", 0);
            dictPeerLiveConfig.Add("capture_way", (int)this.CaptureMode);
            // The display number is resolved through GetCurrentScreenID, so an explicit ScreenID
            // overrides the rectangle lookup.
            dictPeerLiveConfig.Add("display_id", this.GetCurrentScreenID());
            dictPeerLiveConfig.Add("open_local_video", IsOpenLocalLocalVideo);
            dictPeerLiveConfig.Add("shutdown_mouse", ShowMouse);
            dictPeerLiveConfig.Add("audio_source", (mMode == RTCMode.ScreenViewer ? 2 : 1));
            dictPeerLiveConfig.Add("video", dictPeerVideoConfig);
            dictPeerLiveConfig.Add("screen_state", screenState2);
            dictRtcJson.Add("peer_live_config", dictPeerLiveConfig);

            if (isSetShareState == false)
            {
                dictRtcJson.Add("should_create_offer", isCreateOfferSdp);
                dictRtcJson.Add("compress_local_desc", 1);

                var dictLocalLiveConfig = new Dictionary<object, object>();
                dictLocalLiveConfig.Add("audio_source", (mMode == RTCMode.ScreenShare ? 2 : 1));
                dictLocalLiveConfig.Add("open_local_video", true);
                dictLocalLiveConfig.Add("rotate", (int)this.RemoteVideoRotateMode);
                dictLocalLiveConfig.Add("device_type", (int)this.RemoteDeviceType);
                dictRtcJson.Add("local_live_config", dictLocalLiveConfig);

                var dictLocalAudioConfig = new Dictionary<object, object>();
                // Enabled audio is encoded as 1 and disabled as 2, derived from the pause flags.
                dictLocalAudioConfig.Add("microphone_enable", (mIsPauseMicrophone == false ? 1 : 2));
                dictLocalAudioConfig.Add("remote_audio_enable", (IsPauseAudio == false ? 1 : 2));
                dictLocalAudioConfig.Add("audio_in", (int)mAudioType);
                dictRtcJson.Add("local_audio", dictLocalAudioConfig);

                // Process capture is enabled only for the two process-based capture modes, but the
                // shared-memory and loopback SCTP sections are sent in every case.
                var isProcessCapture = (CaptureMode == RTCCaptureMode.LocalProcessReceive || CaptureMode == RTCCaptureMode.RemoteProcessCapture);
                var dictShareMemory = new Dictionary<object, object>();
                dictShareMemory.Add("enabled", true);
                dictShareMemory.Add("memory_key", 10000);
                dictShareMemory.Add("memory_max_frames", 10);
                dictShareMemory.Add("share_key", this.ShareMemoryKey);

                var dictSenderSctp = new Dictionary<object, object>();
                dictSenderSctp.Add("memory_size", 1 * 1024 * 1024);
                dictSenderSctp.Add("sctp_local_ip_addresses", "127.0.0.1");
                dictSenderSctp.Add("sctp_remote_ip_port", 8888);

                var dictProcessCapture = new Dictionary<object, object>();
                dictProcessCapture.Add("enabled", isProcessCapture);
                dictProcessCapture.Add("standalone_process_turned", 1);
                dictProcessCapture.Add("capture_way", (int)this.CaptureMode);
                dictProcessCapture.Add("share_memory_config", dictShareMemory);
                dictProcessCapture.Add("sender_sctp_config", dictSenderSctp);
                dictRtcJson.Add("process_capture_config", dictProcessCapture);


                List<object> videoConfigParams = new List<object>();

                // VP8 sends an empty preference list, VP9 sends one entry, and H264 sends three
                // entries, only the second of which carries a parameter string.
                switch (CodecName)
                {
                    case RTCCodecName.VP8:
                        break;
                    case RTCCodecName.VP9:
                        var dictVideoConfigVP9 = new Dictionary<object, object>();
                        dictVideoConfigVP9.Add("method", "VP9");
                        videoConfigParams.Add(dictVideoConfigVP9);
                        break;
                    case RTCCodecName.H264:
                        var dictVideoConfigH264Baseline = new Dictionary<object, object>();
                        dictVideoConfigH264Baseline.Add("method", "H264");
                        var dictVideoConfigH264Constrained = new Dictionary<object, object>();
                        dictVideoConfigH264Constrained.Add("method", "H264");
                        var dictVideoConfigH264High = new Dictionary<object, object>();
                        dictVideoConfigH264Constrained.Add("params", "profile-level-id=42e01f;level-asymmetry-allowed=1;packetization-mode=0;peerId=bab786d78500;createOfferSdp=");
                        videoConfigParams.Add(dictVideoConfigH264Baseline);
                        videoConfigParams.Add(dictVideoConfigH264Constrained);
                        videoConfigParams.Add(dictVideoConfigH264High);
                        break;
                }

                var dictCodecVideo = new Dictionary<object, object>();
                dictCodecVideo.Add("video_recv_codec", CodecName.ToString());
                dictCodecVideo.Add("preferred_codec_configurations", videoConfigParams);
                dictCodecVideo.Add("preferred_encoding_codec_count", 2);

                var dictCodec = new Dictionary<object, object>();
                dictCodec.Add("always_negotiate_codec", 0);
                dictCodec.Add("codec", dictCodecVideo);
                dictRtcJson.Add("codec_configuration", dictCodec);

                // A TURN section is added only when a user name is set. It gets one server entry
                // per URL, all sharing the same credentials.
                if (mTurn != null && string.IsNullOrEmpty(mTurn.UserName) == false)
                {
                    List<object> iceServers = new List<object>();
                    foreach (var url in mTurn.ListUrls)
                    {
                        var dictIceServer = new Dictionary<object, object>();
                        dictIceServer.Add("has_credentials", true);
                        dictIceServer.Add("url", url);
                        dictIceServer.Add("username", mTurn.UserName);
                        dictIceServer.Add("password", mTurn.Password);
                        iceServers.Add(dictIceServer);
                    }

                    var dictIceConfig = new Dictionary<object, object>();
                    dictIceConfig.Add("rewrite_ice_candidate", true);
                    dictIceConfig.Add("preferred_ice_candidate_index", 0);
                    dictIceConfig.Add("ice_servers", iceServers);
                    dictRtcJson.Add("turn_config", dictIceConfig);
                }

                var dictDcChannel = new Dictionary<object, object>();
                // Viewers send data-channel mode 2 and every other mode sends 1; the retransmit
                // settings come from DataChannelParameter.
                dictDcChannel.Add("mode", (mMode == RTCMode.ScreenViewer ? 2 : 1));
                dictDcChannel.Add("retransmits_mode", DataChannelParameter.RetransmitsMode);
                dictDcChannel.Add("max_retransmit_time", DataChannelParameter.MaxRetransmitTime);
                dictDcChannel.Add("max_retransmits", DataChannelParameter.MaxRetransmits);
                dictDcChannel.Add("sendLabel", DataChannelParameter.DCSendLabel);
                dictRtcJson.Add("dc_config", dictDcChannel);
            }

            return dictRtcJson;
        }

        /// <summary>
        /// Starts the native connection. A second call while started returns true at once. On any
        /// failure it raises ErrorCallback, leaves IsStarted false, and returns false; exceptions
        /// are logged and also return false.
        /// </summary>
        public bool StartRTC(RTCMode mode, bool isCreateOfferSdp = true)
        {
            bool isSuccess = false;
            try
            {

                if (IsStarted)
                {
                    isSuccess = true;
                    return isSuccess;
                }

                // Re-applies the current screen selection so that the configuration built below
                // carries a valid index, size and display number.
                SetCurrentScreen(ScreenIndex, ScreenWidth, ScreenHeight);
                mStartTime = DateTimeOffset.Now;
                mStopTime = DateTimeOffset.MinValue;
                mReceiveTime = DateTimeOffset.MinValue;

                mFrameReceiveTotal = 0;
                mFrameReceivePass = 0;
                mFrameReceiveRate = string.Empty;

                mFrameDisplayTotal = 0;
                mFrameDisplayPass = 0;
                mFrameDisplayRate = string.Empty;

                mFrameDropTotal = 0;
                mFrameDropPass = 0;
                mFrameDropRate = string.Empty;

                // A new 32-character key is generated on every start unless auto-creation is off
                // and a key was already supplied.
                if (AutoCreateStreamingKey || string.IsNullOrEmpty(StreamingKey))
                {
                    StreamingKey = System.Guid.NewGuid().ToString().Replace("-", "");
                }
                mEventArgs = new RTCEventArgs();
                mMode = mode;
                Folder.CheckFolder(quameVik.CoreFoundation.Folder.LogFolder);
                Dictionary<object, object> dictRtcJson = CreateRtcJson(mode, isCreateOfferSdp);
                string rtcConfigJson = MyJson.ConvertToJsonString(dictRtcJson);
                // IsStarted is set before the engine calls, so messages delivered through
                // StartCallback while the connection is being created are already accepted and
                // queued.
                IsStarted = true;

                if (MyRTC.CeratePeerConnection(PeerName, rtcConfigJson) == false)
                {
                    OnHandleError(RTCStep.Init, RTCErrorType.InitError, "CeratePeerConnection Error");
                    IsStarted = false;
                    return isSuccess;
                }

                if (MyRTC.SetMediaCallBack(PeerName) == false)
                {
                    OnHandleError(RTCStep.SetMediaCallback, RTCErrorType.SetMediaCallbackError, "SetMediaCallback Error");
                    IsStarted = false;
                    return isSuccess;
                }

                // A failed Start is reported under the SetMediaCallback step with StartError.
                if (MyRTC.Start(PeerName) == false)
                {
                    OnHandleError(RTCStep.SetMediaCallback, RTCErrorType.StartError, "Start Error");
                    IsStarted = false;
                    return isSuccess;
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                LogException(ex, $"{"EZQkccabA9"}");
            }
            IsStarted = isSuccess;
            return isSuccess;
        }

        /// <summary>
        /// Tears down the connection and resets all per-connection state, so that StartRTC can run
        /// again. The finally block runs even when the engine calls throw.
        /// </summary>
        public void StopRTC()
        {
            try
            {
                // While ICE is still up, a helper thread requests final stats, and this call waits
                // up to one second for the NoticeRTCStats handler to signal RtcStats. This must
                // happen before the engine is stopped and before IceState is reset, because
                // CallRtcApiWithLocker refuses requests otherwise.
                if (this.IceState == RTCIceState.IceConnected || this.IceState == RTCIceState.IceCompleted)
                {
                    Clear(RTCStep.RtcStats);
                    var mreQuery = ThreadMgr.Start(new ThreadStart(Query), "");
                    if (WaitOne(RTCStep.RtcStats, 1d))
                    {
                        Console.WriteLine("RTCStats执行正常");
                    }
                    else
                    {
                        Console.WriteLine("RTCStats执行等待超时");
                    }
                    ThreadMgr.Abort(mreQuery);
                }
                MyRTC.Stop(PeerName);
            }
            catch (Exception ex)
            {
                Log(ex.ToString(), false);
                LogException(ex, $"{"sl93A0OYt9"}");
            }
            finally
            {
                // Clears the frame queue, disposing any pending images and counting them as drops.
                SetImage(null, true);
                mStopTime = DateTimeOffset.Now;
                IsStarted = false;
                IsPause = false;
                IsPauseVideo = false;
                IsPauseAudio = true;
                IsPauseMicrophone = true;
                IsPauseVideoLocal = false;

                IsConnected = false;

                ShowImage = false;

                // Assigning empty strings through the SDP and ICE setters also clears the gathered
                // candidate lists, and resetting the two flags lets the next connection accept new
                // SDP.
                LocalSdp = string.Empty;
                RemoteSdp = string.Empty;
                AnswerSdp = string.Empty;
                RemoteIce = string.Empty;
                LocalIce = string.Empty;
                IceState = RTCIceState.IceNew;
                DeviceSize = CGSize.Empty;
                mHaveSetRemoteSdp = false;
                mHaveSetAnswerSdp = false;

                // The callback thread is stopped and its pending messages are discarded. Then
                // every reset event of this peer is cleared, so later waits start fresh.
                ThreadMgr.Abort(mreQueueCallback);
                mreQueueCallback = null;
                EnqueueEventArgs(string.Empty, true);

                if (string.IsNullOrEmpty(PeerName) == false)
                {
                    MyReset.GetOrSet(ResetType.Clear, PeerName);
                }
            }
        }
        public bool SendData(byte[] arrData, bool showInRichTextBox = true)
        {
            if (IsOpenDataChannel == false)
            {
                Log("未开启data_channel", false);
                return false;
            }
            // IsOpenDataChannel follows the data-channel state reported by the engine, so sending
            // is refused while the channel is reported closed.
            return MyRTC.SendData(PeerName, arrData, showInRichTextBox);
        }

        public void GetScreenInfo()
        {
            CallRtcApiWithLocker(RTCInterfaceType.GetScreenInfo, -1);
        }

        /// <summary>
        /// Requests a screenshot of the given screen and polls every 10 ms for OnHandleScreenshot
        /// to deliver it. The loop ends when the whole seconds waited exceed 5, which happens at
        /// 6000 ms, so it gives up after about 6 s and returns null. A delivered image is removed,
        /// so it is returned only once.
        /// </summary>
        public NSImage GetScreenshot(int screenIndex)
        {
            CallRtcApiWithLocker(RTCInterfaceType.GetScreenInfo, screenIndex);
            NSImage ret = null;
            int millisecondsTimeout = 10;
            int watedMilliseconds = 0;
            do
            {
                Thread.Sleep(millisecondsTimeout);
                watedMilliseconds += millisecondsTimeout;
                if (dictScreenshot.ContainsKey(screenIndex))
                {
                    ret = dictScreenshot[screenIndex];
                    dictScreenshot.Remove(screenIndex);
                    break;
                }
            } while ((watedMilliseconds / 1000) <= 5);
            return ret;
        }

        public void SetDataChannelState(RTCOpenWay openWay)
        {
            // The argument order must match the casts in the SetDataChannelState case of
            // CallRtcApiWithLocker.
            CallRtcApiWithLocker(RTCInterfaceType.SetDataChannelState, openWay, DataChannelParameter.MaxRetransmitTime, DataChannelParameter.MaxRetransmits, DataChannelParameter.RetransmitsMode);
        }

        /// <summary>
        /// Serializes engine commands on this instance and unpacks the parameters by position for
        /// each command. Commands are refused and logged unless the client is started and ICE is
        /// connected or completed; RemoteProcessCapture mode skips the ICE requirement. Unknown
        /// command types return false.
        /// </summary>
        public bool CallRtcApiWithLocker(RTCInterfaceType type, params object[] aryParams)
        {
            bool ret = false;
            lock (this)
            {
                if ((IceState != RTCIceState.IceConnected && IceState != RTCIceState.IceCompleted && CaptureMode != RTCCaptureMode.RemoteProcessCapture) || mIsStarted == false)
                {
                    Log($"{type.ToString()}--{Mode.ToString()}--{CaptureMode.ToString()}--{IceState.ToString()}", false);
                    return ret;
                }
                switch (type)
                {
                    case RTCInterfaceType.GetRtcState:
                        {
                            ret = MyRTC.GetRtcState(PeerName);
                            break;
                        }
                    case RTCInterfaceType.GetScreenInfo:
                        {
                            ret = MyRTC.GetScreenInfo(PeerName, (int)aryParams[0]);
                            break;
                        }
                    case RTCInterfaceType.LiveControl:
                        {
                            ret = MyRTC.ChangeState(PeerName, mMode, (RTCControlType)aryParams[0], (bool)aryParams[1], (bool)aryParams[2]);
                            break;
                        }
                    case RTCInterfaceType.SetOptions:
                        {
                            // SetOptions sends the stored fields, such as the display number, fps,
                            // size, quality and mouse flag, rather than any values carried in the
                            // parameters.
                            RTCScreenState screenState = (RTCScreenState)aryParams[0];
                            ret = MyRTC.SetOptions(PeerName, GetCurrentScreenID(), mFps, mScreenWidth, mScreenHeight, mQuality, this.ShowMouse);
                            break;
                        }
                    case RTCInterfaceType.SetMouseState:
                        {
                            ret = MyRTC.SetMouseState(PeerName, (bool)aryParams[0]);
                            break;
                        }
                    case RTCInterfaceType.GetCameraState:
                        {
                            ret = MyRTC.GetCameraState(PeerName, (int)aryParams[0], (bool)aryParams[1]);
                            break;
                        }
                    case RTCInterfaceType.SetDataChannelState:
                        {
                            ret = MyRTC.SetDataChannelState(PeerName, (RTCOpenWay)aryParams[0], (int)aryParams[1], (int)aryParams[2], (int)aryParams[3]);
                            break;
                        }
                    default: break;
                }
            }
            return ret;
        }

        #region 与底层C++交互处理方法

        public void OnHandleScreenInfo(string strJson)
        {

        }
        public void OnHandleScreenshot(int id, NSImage img)
        {
            try
            {
                // Keeps only the latest image per screen id until GetScreenshot collects it.
                dictScreenshot[id] = img;
            }
            catch (Exception ex)
            {
                LogException(ex, "OnHandleScreenshot");
            }
        }
        private void OnHandleDataCallback(byte[] arrData)
        {
            try
            {
                if (DataCallback != null)
                {
                    DataCallback(this, new RTCDataArgs() { Data = arrData });
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "OnHandleDataCallback");
            }
        }

        /// <summary>
        /// Holds decoded frames between SetImageEx inserts and GetImage calls; all access goes
        /// through mLokerQ.
        /// </summary>
        private Queue<RTCEventArgs> mQ = new Queue<RTCEventArgs>();


        object mLokerQ = new object();
        protected bool mInShowingImage = false;
        protected int mMaxQueueCount = 5;
        public int MaxQueueCount
        {
            get
            {
                return mMaxQueueCount;
            }
            // Values below 1 are stored as 1, so a full queue is always flushed before the newest
            // frame is added.
            set
            {
                if (value <= 1) { value = 1; }
                mMaxQueueCount = value;
            }
        }

        /// <summary>
        /// Pending native messages: strings are JSON signals and every other item is data-channel
        /// bytes, drained in order by OnHandleCallback.
        /// </summary>
        Queue<object> queueMessage = new Queue<object>();
        object mEventArgs333 = new object();
        /// <summary>
        /// One locked entry point for three operations: clear when blnClear is set, dequeue when e
        /// is null, and enqueue otherwise. A null item therefore cannot be queued, and a dequeue on
        /// an empty queue returns null.
        /// </summary>
        protected object EnqueueEventArgs(Object e, bool blnClear = false)
        {
            object ret = null;
            lock (mEventArgs333)
            {
                if (blnClear)
                {
                    queueMessage.Clear();
                    return ret;
                }
                if (e == null)
                {
                    if (queueMessage.Count > 0)
                    {
                        ret = queueMessage.Dequeue();
                    }
                }
                else
                {
                    queueMessage.Enqueue(e);
                }
            }
            return ret;
        }

        Thread mreQueueCallback = null;
        /// <summary>
        /// Entry point for native callbacks. Messages are dropped unless the client is started.
        /// Each accepted message is queued, and the consumer thread is started only when none is
        /// alive, so at most one thread per client processes messages in order.
        /// </summary>
        public void StartCallback(object objMsg)
        {
            if (IsStarted == false)
            {
                return;
            }
            EnqueueEventArgs(objMsg);
            if (quameVik.CoreFoundation.ThreadMgr.CheckThreadIsAlive(mreQueueCallback))
            {
                return;
            }
            mreQueueCallback = quameVik.CoreFoundation.ThreadMgr.StartWithPara(new ParameterizedThreadStart(OnHandleCallback), null);
        }

        /// <summary>
        /// Consumer loop: it sleeps 10 ms when the queue is empty. The loop has no exit condition,
        /// so the thread ends only when an exception reaches the outer catch.
        /// </summary>
        private void OnHandleCallback(object p)
        {
            try
            {
                while (true)
                {
                    var objMsg = EnqueueEventArgs(null);
                    if (objMsg == null)
                    {
                        Thread.Sleep(10);
                    }
                    else if (objMsg is string)
                    {
                        OnHandleMsg((string)objMsg);
                    }
                    else
                    {
                        // Any message that is not a string is cast to a byte array; a message of
                        // another type throws here and ends the loop.
                        OnHandleDataCallback((byte[])objMsg);
                    }
                }
            }
            catch
            {
                //退出线程，不处理异常
            }
        }

        /// <summary>
        /// Applies an ICE state change only when it differs from the current one. In ScreenShare
        /// mode, a step back from Completed to Connected is ignored, so the state never regresses
        /// there.
        /// </summary>
        private void OnHandleStateChaged(int e)
        {
            RTCIceState state2 = (RTCIceState)e;
            if (state2 == IceState) { return; }
            if (Mode == RTCMode.ScreenShare)
            {
                if (this.IceState == RTCIceState.IceCompleted && state2 == RTCIceState.IceConnected)
                {
                    Log($"IceState没有更新，从{this.IceState.ToString()}，到{state2.ToString()}", true);
                    return;
                }
            }

            IceState = state2;
            if ((int)IceState > 4)
            {
                Log($"----------------------------------已开启视频，当前状态：{IceState.ToString()}------------------------------------------", false);
            }

            // Replays options that the engine rejected earlier once the sharing side reaches
            // Completed, clearing the flag first so the replay happens only once.
            if (Mode == RTCMode.ScreenShare)
            {
                if (IceState == RTCIceState.IceCompleted && NeedUpdateOptions)
                {
                    NeedUpdateOptions = false;
                    this.SetOptions();
                }
            }

            OnHandleSignalByStep(RTCStep.IceState);
        }

        private void OnHandleMsg(string strJson)
        {
            try
            {
                // Each message is an envelope with an event type, a data string and a response
                // code. Envelopes missing data or type, or with a CodeResponse of int.MinValue,
                // are rejected. A non-zero code is only logged, and processing continues.
                RTCSignalData signalData = MyJson.DeserializeFromJsonString<RTCSignalData>(strJson);
                if (signalData == null || string.IsNullOrEmpty(signalData.Data) || string.IsNullOrEmpty(signalData.EventType) || signalData.CodeResponse == int.MinValue)
                {
                    Log(string.Format("Obj数据格式异常：{0}", strJson), false);
                    return;
                }
                if (signalData.CodeResponse != 0)
                {
                    Log($"CodeResponse错误，具体信息：{strJson}", false);
                }
                RTCCallbackType type;
                // Event types that do not parse as RTCCallbackType become None and fall into the
                // default branch, which only logs them.
                if (Enum.TryParse(signalData.EventType, out type) == false)
                {
                    type = RTCCallbackType.None;
                }
                string data = signalData.Data;
                switch (type)
                {
                    case RTCCallbackType.IceConnectionState:
                        {
                            Log(strJson, true);
                            OnHandleStateChaged(Common.GetInteger(data));
                            break;
                        }
                    case RTCCallbackType.LocalCreateOffer:
                        {
                            // Locally created SDP and ICE are stored and then announced through
                            // signal steps, so subscribers can send them to the remote side.
                            LocalSdp = data;
                            OnHandleSignalByStep(RTCStep.SetRemoteSdp);
                            break;
                        }
                    case RTCCallbackType.LocalCreateAnswer:
                        {
                            AnswerSdp = data;
                            OnHandleSignalByStep(RTCStep.SetRemoteAnswer);
                            break;
                        }
                    case RTCCallbackType.LocalCreateICE:
                        {
                            // The candidate JSON is parsed and re-serialized before it is stored,
                            // so the text sent onward has MyJson's own formatting.
                            object dict = MyJson.ConvertFromJsonString(data);
                            LocalIce = MyJson.ConvertToJsonString(dict);
                            OnHandleSignalByStep(RTCStep.SetRemoteIce);
                            break;
                        }
                    case RTCCallbackType.NoticeLiveState:
                        {
                            Log(strJson, true);
                            RTCNoticeLiveState liveState = MyJson.DeserializeFromJsonString<RTCNoticeLiveState>(data);
                            if (liveState != null)
                            {
                                if (liveState.LocalAudioState != RTCOpenState.Unknown)
                                {
                                    // For each reported sub-state, Unknown means no change. Any
                                    // state other than Start counts as paused, and StateChanged is
                                    // raised only when a flag actually flips.
                                    var newState = (liveState.LocalAudioState != RTCOpenState.Start);
                                    if (IsPauseMicrophone != newState)
                                    {
                                        IsPauseMicrophone = newState;
                                        Log($"收到IsPauseMicrophone变更信号，结果：{newState.ToString()}", true);
                                        OnStateChanged(RTCStep.MicrophoneState);
                                    }
                                }

                                if (liveState.LocalVideoState != RTCOpenState.Unknown)
                                {
                                    var newState = (liveState.LocalVideoState != RTCOpenState.Start);
                                    if (IsPauseVideoLocal != newState)
                                    {
                                        IsPauseVideoLocal = newState;
                                        Log($"收到IsPauseVideoLocal变更信号，结果：{newState.ToString()}", true);
                                        OnStateChanged(RTCStep.VideoStateLocal);
                                    }
                                }

                                if (liveState.RemoteAudioState != RTCOpenState.Unknown)
                                {
                                    var newState = (liveState.RemoteAudioState != RTCOpenState.Start);
                                    if (IsPauseAudio != newState)
                                    {
                                        IsPauseAudio = newState;
                                        Log($"收到IsPauseAudio变更信号，结果：{newState.ToString()}", true);
                                        OnStateChanged(RTCStep.AudioState);
                                    }
                                }

                                if (liveState.RemoteVideoState != RTCOpenState.Unknown)
                                {
                                    var newState = (liveState.RemoteVideoState != RTCOpenState.Start);
                                    if (IsPauseVideo != newState)
                                    {
                                        IsPauseVideo = newState;
                                        Log($"收到IsPauseVideo变更信号，结果：{newState.ToString()}", true);
                                        OnStateChanged(RTCStep.VideoState);
                                    }
                                }

                                if (liveState.DCConnectionState != RTCOpenState.Unknown)
                                {
                                    // A reported Stop starts a helper thread that asks the engine
                                    // to reopen the data channel. The per-peer thread key keeps a
                                    // second reopen from starting while one is still running.
                                    if (liveState.DCConnectionState == RTCOpenState.Stop)
                                    {
                                        var threadKey = $"{PeerName}_DCConnectionState_Start";
                                        if (ThreadMgr.CheckThreadIsStop(threadKey))
                                        {
                                            ThreadMgr.Start(new ThreadStart(SetDataChannel), threadKey);
                                        }
                                    }
                                    if (DataChannelParameter.State != liveState.DCConnectionState)
                                    {
                                        DataChannelParameter.State = liveState.DCConnectionState;
                                        this.IsOpenDataChannel = (liveState.DCConnectionState == RTCOpenState.Start);
                                        Log($"收到IsOpenDataChannel变更信号，结果：{liveState.DCConnectionState.ToString()}", true);
                                        OnStateChanged(RTCStep.DataChannelStats);
                                    }
                                }

                                if (liveState.IceConnectionState != RTCIceState.Unknown)
                                {
                                    OnHandleStateChaged((int)liveState.IceConnectionState);
                                }
                            }

                            break;
                        }
                    case RTCCallbackType.Error:
                        Log(strJson, false);
                        break;
                    case RTCCallbackType.Notice:
                        Log(strJson, true);
                        break;
                    case RTCCallbackType.NoticeRTCStats:
                        object stats = MyJson.ConvertFromJsonString(data);
                        OnHandleRTCStatsJson(stats);
                        // Signalling RtcStats after the stats have been applied releases the
                        // one-second wait in StopRTC.
                        Set(RTCStep.RtcStats);
                        break;
                    case RTCCallbackType.CameraInfo:
                        Log(data, true);
                        break;
                    case RTCCallbackType.MideaSupportedCodec:
                        Log(data, true);
                        break;
                    case RTCCallbackType.Message:
                    default:
                        {
                            Log(strJson, true);
                            break;
                        }

                }

            }
            catch (Exception ex)
            {
                LogException(ex, "处理C++传过来的消息体" + strJson);
                return;
            }
        }


        #endregion

        /// <summary>
        /// 处理底层引擎输出的Stats，统一变量方便查看赋值
        /// </summary>
        /// <param name="obj"></param>
        private void OnHandleRTCStatsJson(object obj)
        {
            try
            {
                RTCTransport tmpTransport = null;
                Dictionary<string, RTCCandidatePair> dictCandidatePair = new Dictionary<string, RTCCandidatePair>();
                Dictionary<string, RTCCodec> dictCodecDesc = new Dictionary<string, RTCCodec>();
                var arr = (IList)obj;
                foreach (Dictionary<object, object> item in arr)
                {
                    string type = item["type"].ToString();
                    switch (type)
                    {
                        case "local-candidate":
                            {
                                RTCCandidate lastLocal = MyJson.DeserializeFromObject<RTCCandidate>(item);
                                LocalCandidateDict[lastLocal.id] = lastLocal;
                                break;
                            }
                        case "remote-candidate":
                            {
                                RTCCandidate remoteCandidate = MyJson.DeserializeFromObject<RTCCandidate>(item);
                                RemoteCandidateDict[remoteCandidate.id] = remoteCandidate;
                                break;
                            }
                        case "transport":
                            {
                                tmpTransport = MyJson.DeserializeFromObject<RTCTransport>(item);
                                break;
                            }
                        case "candidate-pair":
                            {
                                RTCCandidatePair tmpPair = MyJson.DeserializeFromObject<RTCCandidatePair>(item);
                                dictCandidatePair[tmpPair.id] = tmpPair;
                                break;
                            }
                        case "codec":
                            {
                                RTCCodec rtcCodec = MyJson.DeserializeFromObject<RTCCodec>(item);
                                dictCodecDesc[rtcCodec.id] = rtcCodec;
                                break;
                            }
                        // Only the receiving side reads inbound RTP, and only the sending side
                        // reads outbound RTP, so each client tracks the direction it displays or
                        // sends.
                        case "inbound-rtp":
                            {
                                if (IsSource == false)
                                {
                                    OnHandleRTP(item);
                                }
                                break;
                            }
                        case "outbound-rtp":
                            {
                                if (IsSource == false)
                                {
                                    continue;
                                }
                                OnHandleRTP(item);
                                break;
                            }
                    }
                }

                if (tmpTransport != null)
                {
                    Transport = tmpTransport;
                    // First-minute snapshots are taken the first time a report's timestamp is at
                    // least 60 units (after dividing by 1,000,000) past FirstRtpVideoTime.
                    // Example: a difference of 61,000,000 gives 61, so the snapshot is taken once
                    // and never replaced.
                    if (FirstMinuteTransport == null && ((tmpTransport.timestamp - FirstRtpVideoTime) / 1000000) >= 60)
                    {
                        FirstMinuteTransport = tmpTransport;
                    }
                    // The transport names the selected pair; its local and remote candidate ids
                    // are resolved through the accumulated dictionaries, which need both
                    // candidates to have been reported.
                    if (dictCandidatePair.ContainsKey(tmpTransport.selectedCandidatePairId))
                    {
                        RTCCandidatePair pairType = dictCandidatePair[tmpTransport.selectedCandidatePairId];
                        CandidatePair = pairType;
                        if (LocalCandidateDict.ContainsKey(pairType.localCandidateId) && RemoteCandidateDict.ContainsKey(pairType.remoteCandidateId))
                        {
                            LocalCandidate = LocalCandidateDict[pairType.localCandidateId];
                            RemoteCandidate = RemoteCandidateDict[pairType.remoteCandidateId];
                            LocalCandidateType = LocalCandidate.candidateType;
                            RemoteCandidateType = RemoteCandidate.candidateType;
                        }

                        if (FirstMinuteCandidatePair == null && ((pairType.timestamp - FirstRtpVideoTime) / 1000000) >= 60)
                        {
                            FirstMinuteCandidatePair = pairType;
                        }
                    }
                }

                // The codec names come from the codec entries of this same report, looked up by
                // the codec id of the latest RTP entries.
                if (RtpVideo != null && dictCodecDesc.ContainsKey(RtpVideo.codecId))
                {
                    CodecVideo = dictCodecDesc[RtpVideo.codecId].CodecName;
                }
                if (RtpAudio != null && dictCodecDesc.ContainsKey(RtpAudio.codecId))
                {
                    CodecAudio = dictCodecDesc[RtpAudio.codecId].CodecName;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, $"{"wbkEZYUdeM"}");
            }
        }
        /// <summary>
        /// Prefers the first server-reflexive local candidate, then the first host candidate whose
        /// address has no colon (an IPv4 address), and otherwise the candidate of the selected
        /// pair. Ties are broken by dictionary enumeration order.
        /// </summary>
        public RTCCandidate GetLocalCandidate()
        {
            RTCCandidate ret = this.LocalCandidate;
            foreach (var item in LocalCandidateDict.Values)
            {
                if (item.Type == RTCCandidateType.srflx)
                {
                    ret = item;
                    return ret;
                }
            }
            foreach (var item in LocalCandidateDict.Values)
            {
                if (item.Type == RTCCandidateType.host && item.ip.Contains(":") == false)
                {
                    ret = item;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Prefers the first server-reflexive remote candidate and otherwise falls back to the
        /// candidate of the selected pair.
        /// </summary>
        public RTCCandidate GetRemoteCandidate()
        {
            RTCCandidate ret = this.RemoteCandidate;
            foreach (var item in RemoteCandidateDict.Values)
            {
                if (item.Type == RTCCandidateType.srflx)
                {
                    ret = item;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Stores the latest video or audio RTP entry. For video, it also derives a frame rate and
        /// raises a RtcStats signal, which also sets the RtcStats reset event through
        /// OnSignalCallback.
        /// </summary>
        protected RTCRtpVideo OnHandleRTP(Dictionary<object, object> dictItem)
        {
            RTCRtpVideo rtp = MyJson.DeserializeFromObject<RTCRtpVideo>(dictItem);
            if (rtp == null)
            {
                return rtp;
            }
            RTCEventArgs e = new RTCEventArgs();
            e.Step = RTCStep.RtcStats;

            if (rtp.IsVideo)
            {
                // The first video entry of a connection only records the base timestamp, because a
                // receive rate needs two samples.
                if (RtpVideo == null)
                {
                    FirstRtpVideoTime = rtp.timestamp;
                }
                else
                {
                    if (this.IsSource)
                    {
                        e.Fps = rtp.framesPerSecond;
                    }
                    else
                    {
                        // The viewer rate is frames over elapsed time between two reports.
                        // Example: framesReceived going from 1200 to 1500 with timestamps
                        // 10,000,000 apart gives 300/10=30. When the scaled span is 0, no Fps is
                        // computed.
                        var spanTime = (rtp.timestamp - RtpVideo.timestamp) / 1000000;
                        var spanFrame = (rtp.framesReceived - RtpVideo.framesReceived);
                        if (spanTime > 0)
                        {
                            e.Fps = spanFrame / spanTime;
                            Log($"回调间计算帧率：{e.Fps}，帧个数{spanFrame}，时长{spanTime}", true);
                        }
                    }

                    if (FirstMinuteRtpVideo == null && ((rtp.timestamp - FirstRtpVideoTime) / 1000000) >= 60)
                    {
                        FirstMinuteRtpVideo = rtp;
                        // The first-minute snapshot also records the size of the screen currently
                        // selected by ScreenIndex.
                        var rect = GetScreenRectByIndex(ScreenIndex);

                        FirstMinuteRtpVideo.ScreenWidth = (long)rect.Width;
                        FirstMinuteRtpVideo.ScreenHeight = (long)rect.Height;
                    }
                }
                RtpVideoFps = e.Fps;
                RtpVideo = rtp;
                OnHandleSignalCallback(this, e);
            }
            else
            {
                RtpAudio = rtp;
            }

            return rtp;
        }

        /// <summary>
        /// Errors that carry a peer name for a different peer are ignored. An empty message is
        /// replaced by the error type name, and the shared event arguments are updated before
        /// ErrorCallback is raised.
        /// </summary>
        protected void OnHandleError(RTCStep step, RTCErrorType errType, string errMsg = "", string peerName = "")
        {
            if (string.IsNullOrEmpty(peerName) == false)
            {
                if (PeerName != peerName)
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(errMsg))
            {
                errMsg = errType.ToString();
            }
            LogException(errMsg, "OnHandleError");
            mEventArgs.Step = step;
            mEventArgs.ErrType = errType;
            mEventArgs.ErrMsg = errMsg;
            OnHandleErrorCallback(this, mEventArgs);
        }

        /// <summary>
        /// Updates only the Step of the shared event arguments, so subscribers see the same object,
        /// with the error fields from any earlier error still set.
        /// </summary>
        protected void OnHandleSignalByStep(RTCStep step)
        {
            mEventArgs.Step = step;
            Log("通知步骤：" + step.ToString(), true);
            OnHandleSignalCallback(this, mEventArgs);
        }

        protected void OnStateChanged(RTCStep step)
        {
            if (StateChanged != null)
            {
                // Each state change gets fresh arguments carrying only the step, unlike the signal
                // and error paths.
                StateChanged(this, new RTCEventArgs() { Step = step });
            }
        }

        protected void OnVideoCallback(object sender, RTCEventArgs e)
        {
            if (VideoCallback != null)
            {
                VideoCallback(sender, e);
            }
        }

        protected void OnErrorCallback(object sender, RTCEventArgs e)
        {
            if (ErrorCallback != null)
            {
                ErrorCallback(sender, e);
            }
        }

        protected void OnSignalCallback(object sender, RTCEventArgs e)
        {
            Set(e.Step);
            if (SignalCallback != null)
            {
                SignalCallback(sender, e);
            }
        }

        /// <summary>
        /// These virtual hooks sit between the internal call sites and the public events, so a
        /// subclass can intercept video, error or signal notifications before subscribers see them.
        /// </summary>
        protected virtual void OnHandleVideoCallback(object sender, RTCEventArgs e)
        {
            OnVideoCallback(sender, e);
        }

        protected virtual void OnHandleErrorCallback(object sender, RTCEventArgs e)
        {
            OnErrorCallback(sender, e);
        }

        protected virtual void OnHandleSignalCallback(object sender, RTCEventArgs e)
        {
            OnSignalCallback(sender, e);
        }

        #endregion

        /// <summary>
        /// Runs on the helper thread started by StopRTC to request the final stats report.
        /// </summary>
        private void Query()
        {
            CallRtcApiWithLocker(RTCInterfaceType.GetRtcState);
        }

        /// <summary>
        /// Runs on the helper thread started when the engine reports the data channel as stopped;
        /// it asks the engine to reopen the channel with the current retransmit settings.
        /// </summary>
        private void SetDataChannel()
        {
            SetDataChannelState(RTCOpenWay.Open);
        }
    }
}
