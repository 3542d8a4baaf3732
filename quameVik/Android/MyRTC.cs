/*
 * Wraps a native WebRTC library loaded from the app bundle behind static methods that a caller
 * drives per peer name: create the connection, register the media callbacks, feed the remote SDP
 * and ICE candidates, start, and later stop. Peer names key one shared dictionary of client
 * objects, guarded by a single lock. The native callbacks look up a client by peer name and
 * forward connection messages, data-channel bytes or decoded video frames to it. Most live control
 * is serialized as a JSON object with a numeric type and a content map, sent through one native
 * entry point. The static constructor builds the callback delegates and initializes the library
 * before any other member runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using CoreAnimation;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using static quameVik.CoreFoundation.Common;
using quameVik.CoreFoundation;
using quameVik.CoreFoundation.Device;
using quameVik.CoreFoundation.Device.Windows;
using static quameVik.CoreFoundation.Folder;
using static quameVik.CoreFoundation.File;
using quameVik.CoreFoundation.Device.Plist;
using Serilog.Core;
using System.IO;
using System.IO.Compression;
using Quartz;
using SuperSocket.ClientEngine.Proxy;
using static quameVik.Android.MyForm;
using System.Security.Policy;
using quameVik.CoreFoundation.Services.Query;
using static quameVik.CoreFoundation.Device.Contact;

namespace quameVik.Android
{
    /// <summary>
    /// 1、先SetOptions设置屏幕索引、宽、高等
    /// 2、CeratePeerConnection创建peerConnect
    /// 3、SetMediaCallBack设置图像回调
    /// 4、SetRemoteSdp AddIceCandidate
    /// 5、Start
    /// </summary>
    public class MyRTC
    {
        /// <summary>
        /// only each peerconnect have a callback pair,
        /// and a thread call many pair of callback form peerconnect1 and peerconnect2 at one time, if caller's message one while(true) until timeout then caller is not thread_safe
        /// 每个peerConnect只有一个对回调，每个方法都可能会调用一对回调，然而一个线程会调用多个peerconnect里的对回调，阻塞的一直等，导致调用多个peerconnect就拿不到对应回调了        
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="message"></param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate void CreatePeerCallback(string peer_name, string message);
        /// <summary>
        /// The same delegate instance is passed to every AirWebrtc_CeratePeerConnection call, so
        /// all peers share one managed handler that routes each message by its peer_name argument.
        /// </summary>
        private static CreatePeerCallback _createPeerCallback;


        /// <summary>
        /// typedef void(*cb_RenderFrame)(const char* peer_name, uint8_t* buf, int buf_size, int width, int height);
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="hArgbData"></param>
        /// <param name="sizeData"></param>
        /// <param name="imgWidth"></param>
        /// <param name="imgHeight"></param>
        /// <param name="rotation"></param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate void MediaCallback(string peer_name, IntPtr hArgbData, int sizeData, int imgWidth, int imgHeight, int rotation);
        /// <summary>
        /// Frames arriving through this delegate reach MySetMediaCB with vaildFix true, so they are
        /// discarded for clients in ScreenViewer mode.
        /// </summary>
        private static MediaCallback _mediaCallback;
        /// <summary>
        /// Frames arriving through this delegate reach MySetMediaCB with vaildFix false, so they
        /// are drawn for any started client regardless of mode.
        /// </summary>
        private static MediaCallback _mediaFixCallback;



        /// <summary>
        /// MyStateCB handles these reports by logging the type, id, buffer size and dimensions; the
        /// pixel buffer itself is never read.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate void StateCallback(string peer_name, int type, int id, IntPtr hArgbData, int sizeData, int width, int height);
        private static StateCallback _stateCallback;


        /// <summary>
        /// typedef void(*cb_GetFrame)(const char* peer_name, uint8_t* buf, int buf_size);
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="hArgbData"></param>
        /// <param name="sizeData"></param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private delegate void AnimateCallback(string peer_name, IntPtr hArgbData, int sizeData);
        /// <summary>
        /// MyAnimateCB copies the native bytes into a managed array and passes them to the client's
        /// byte-array StartCallback.
        /// </summary>
        private static AnimateCallback _animateCallback;


        #region void methods

        /// <summary>
        /// 初始化环境，只调用一次
        /// </summary>
        /// <param name="config_params">json</param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_Init(string config_params);

        /// <summary>
        /// 创建PeerConnection
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="callback"></param>
        /// <param name="sdpConstraints"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_CeratePeerConnection(string peer_name, CreatePeerCallback callback, string sdpConstraints);

        /// <summary>
        /// 设置图片回调
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="callback"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_SetMediaCallBack(string peer_name, MediaCallback callback, MediaCallback callback_fix, StateCallback callback_state, AnimateCallback callback_animate);

        /// <summary>
        /// 设置远程的sdp
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="typeSdp"></param>
        /// <param name="Sdp"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_RemoteSdpProcess(string peer_name, string typeSdp, string Sdp);

        /// <summary>
        /// 根据;区分
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="iceStr"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_AddIceCandidate(string peer_name, string iceStr);

        /// <summary>
        /// 开始传输
        /// </summary>
        /// <param name="peer_name"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_Start(string peer_name);

        /// <summary>
        /// 停止传输，当切换屏幕时(先Stop)
        /// </summary>
        /// <param name="peer_name"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern void AirWebrtc_Stop(string peer_name);

        /// <summary>
        /// 发送透明通道数据
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="arrData"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_DataChannelSend(string peer_name, IntPtr arrData, int dataLen);

        /// <summary>
        /// 实时发送options或者其他状态变化等
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="message">json</param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_LiveInterface(string peer_name, string message);

        /// <summary>
        /// 退出
        /// </summary>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        static extern bool AirWebrtc_Exit();

        #endregion

        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MemCopy(IntPtr dest, IntPtr src, int count);


        #region const params

        /// <summary>
        /// Holds the ScreenShotFolder value captured in the static constructor; it stays empty if
        /// reading that value throws, because it is the first step there.
        /// </summary>
        public static string ScreenshotFolder { get { return _ScreenshotFolder; } }

        /// <summary>
        /// Set only after native initialization returns, so it stays null if any earlier step in
        /// the static constructor throws.
        /// </summary>
        public static Version DllVersion { get; private set; }

        #endregion

        #region const var

        /// <summary>
        /// Records peer names whose native connection was created successfully. Stop removes the
        /// name before stopping, so a second Stop for the same name is logged as a repeat instead
        /// of calling native stop twice. A name created twice is stored twice, and each Stop
        /// removes one entry.
        /// </summary>
        private static List<string> _lstRTC = new List<string>(); // 用于判断是否已经调用Stop
        /// <summary>
        /// Every GetClient overload locks on this object. That includes RemoveClient and every
        /// native callback that resolves a client by name.
        /// </summary>
        private static object _lockRTCClient = new object();
        /// <summary>
        /// Entries are added on demand by GetClient and removed only through the isRemove path of
        /// GetClient, which RemoveClient uses.
        /// </summary>
        private static Dictionary<string, RTCClient> _dictRTCClient = new Dictionary<string, RTCClient>(); // key is peer_name
        private static string _ScreenshotFolder = string.Empty;
        /// <summary>
        /// Created lazily by ColorSpaceImg on the first frame and then reused for every frame of
        /// every peer.
        /// </summary>
        private static CGColorSpace _cgColorSpaceImg = null;

        #endregion

        /// <summary>
        /// Runs once, before the first use of any MyRTC member. Any exception is logged and
        /// swallowed, so later members run whether or not initialization finished.
        /// </summary>
        static MyRTC()
        {
            try
            {
                _ScreenshotFolder = ScreenShotFolder;
                _createPeerCallback = MyCreatePeerCB; // must be a field of objectc static method, otherwice it will cause crash when free address memory

                // The frame, state and animate delegates are stored before AirWebrtc_Init_Func
                // runs, so they exist by the time SetMediaCallBack hands them to the library.
                _mediaCallback = MySetMediaCB;
                _mediaFixCallback = MySetMediaFixCB;
                _stateCallback = MyStateCB;
                _animateCallback = MyAnimateCB;
                // The bool result is not checked here; a failed init shows up only in the log line
                // written inside AirWebrtc_Init_Func.
                AirWebrtc_Init_Func();
                DllVersion = new Version(4, 15, 4);
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }




        /// <summary>
        /// Adds a "[peer] " prefix unless the name is empty or already appears in the text. For
        /// example, peer "abc" with message "start" becomes "[abc] start", while "abc stopped"
        /// stays unchanged. The remote flag and sendData pass through to MyLog.Log, which receives
        /// a black colour.
        /// </summary>
        private static void LOG(string peer_name, string message, bool show = true, bool remote = false, string sendData = "")
        {
            if (!string.IsNullOrEmpty(peer_name) && !message.Contains(peer_name))
            {
                message = $"[{peer_name}] {message}";
            }
            MyLog.Log(message, "", remote, NSColor.Black, sendData);
        }

        #region methods

        /// <summary>
        /// 得到WebRTC的唯一标识 deviceType为设备类型，clientID为客户端ID
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="targetID"></param>
        /// <param name="clientID"></param>
        /// <returns></returns>
        public static string GetPeerName(MqttDeviceType deviceType, MqttFeatureType featureType, RTCMode mode, string targetID, string clientID, bool newName = false)
        {
            //using mqtt id to replace udid , all queries include peer_name need to replace udid and use mqtt id.
            string result = $"{targetID}_{featureType.ToString()}_{mode.ToString()}_{deviceType.ToString()}";
            // clientID plays no part in the name, so callers that differ only in clientID share a
            // peer name and, through GetClient, the same client. With enum names A, B and C and
            // targetID "42", the name is "42_B_C_A" (feature, mode, device). With newName, the
            // first six hex characters of a fresh GUID in "N" format are appended, giving a name
            // such as "42_B_C_A_3f9a0c" that differs between calls.
            if (newName)
            {
                result = $"{result}_{Guid.NewGuid().ToString("N").Substring(0, 6)}";
            }
            return result;
        }


        /// <summary>
        /// 得到WebRTC根据deviceType
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static MqttRTCClient GetClient(MqttDeviceType deviceType, MqttFeatureType featureType, RTCMode mode, string targetID, string clientID)
        {
            // The lookup and the insertion both happen inside the lock, so two threads asking for
            // the same peer receive one shared client. When an entry already exists it is returned
            // as is, and the type, feature, target and client ID arguments are not applied to it.
            MqttRTCClient client = null;
            lock (_lockRTCClient)
            {
                string peerName = GetPeerName(deviceType, featureType, mode, targetID, clientID);
                if (_dictRTCClient.ContainsKey(peerName))
                {
                    // The stored entry must be an MqttRTCClient; an entry registered as another
                    // RTCClient under the same name makes this cast throw.
                    client = (MqttRTCClient)_dictRTCClient[peerName];
                }
                else
                {
                    // The client is built with its mode and peer name and registered before the
                    // lock is released, so no other caller can create a second client for this
                    // name.
                    client = new MqttRTCClient(mode, peerName)
                    {
                        DeviceType = deviceType,
                        FeatureType = featureType,
                        TargetID = targetID,
                        ClientID = clientID
                    };
                    _dictRTCClient[peerName] = client;
                }
            }
            return client;
        }


        /// <summary>
        /// This overload has three behaviours. With isRemove, it deletes an entry and returns the
        /// client argument. Otherwise it returns the existing entry if there is one. If there is
        /// none, it registers the client argument, or a new RTCClient, only when isNewWhenNull is
        /// set; with the flag clear it returns the argument unchanged, which is null from
        /// callbacks. Exceptions are logged and the current client value is returned.
        /// </summary>
        public static RTCClient GetClient(string peerName, RTCClient client = null, bool isRemove = false, bool isNewWhenNull = true)
        {
            lock (_lockRTCClient)
            {
                try
                {
                    if (isRemove)
                    {
                        // Removal by name comes first. The reference scan runs only when the name
                        // is empty or not a key, for example when a client was registered under a
                        // name other than its PeerName.
                        if (!string.IsNullOrEmpty(peerName) && _dictRTCClient.ContainsKey(peerName))
                        {
                            _dictRTCClient.Remove(peerName);
                        }
                        else if (client != null)
                        {
                            foreach (var tmpPeerName in _dictRTCClient)
                            {
                                if (tmpPeerName.Value == client)
                                {
                                    _dictRTCClient.Remove(tmpPeerName.Key);
                                    // Leaving the loop right after Remove is required. Changing a
                                    // Dictionary while enumerating it makes the next MoveNext
                                    // throw InvalidOperationException.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null peerName makes ContainsKey throw ArgumentNullException. The catch
                        // below logs it, and the method returns the client argument.
                        if (_dictRTCClient.ContainsKey(peerName))
                        {
                            client = _dictRTCClient[peerName];
                        }
                        else if (isNewWhenNull)
                        {
                            // A caller-supplied instance is registered as given, which lets a
                            // subclass object own the name. Without one, a plain RTCClient is
                            // created.
                            if (client == null)
                            {
                                client = new RTCClient(peerName);
                            }
                            _dictRTCClient[peerName] = client;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex);
                }
            }
            return client;
        }


        /// <summary>
        /// Does nothing when the name is not registered.
        /// </summary>
        public static void RemoveClient(string peerName)
        {
            GetClient(peerName, null, true);
        }

        /// <summary>
        /// Tries the client's PeerName first and falls back to an identity scan of the dictionary.
        /// A null client throws at client.PeerName before the lock is taken.
        /// </summary>
        public static void RemoveClient(RTCClient client)
        {
            GetClient(client.PeerName, client, true);
        }

        /// <summary>
        /// Handles connection-level messages from the library for every peer. Messages containing
        /// the library log tag are logged as just the tag, while StartCallback still receives the
        /// full text. The lookup passes isNewWhenNull false, so a message for an unregistered or
        /// removed peer is logged and ignored rather than creating a client. The finally block logs
        /// completion even after an exception.
        /// </summary>
        static void MyCreatePeerCB(string peer_name, string message)
        {
            string msg = message;
            try
            {
                if (message.Contains("[AIRWEBRTCLOG]:"))
                {
                    msg = "[AIRWEBRTCLOG]:";
                }
                LOG(peer_name, $"== WebRTC 回调message：{msg}", true, false);
                if (!string.IsNullOrEmpty(peer_name))
                {
                    var client = GetClient(peer_name, null, false, false);
                    if (client != null)
                    {
                        client.StartCallback(message);
                    }
                }
            }
            catch (Exception ex)
            {
                LOG(peer_name, $"== WebRTC 回调message：{msg}", true, false);
                Common.LogException(ex);
            }
            finally
            {
                LOG(peer_name, $" 回调调用完成:{msg}", true, false);
            }
        }

        static void MyStateCB(string peer_name, int type, int id, IntPtr buf, int buf_size, int width, int height)
        {
            try
            {
                // Each state report is only logged with its raw numbers.
                LOG(peer_name, $" 回调type:{type},id:{id},size:{buf_size},width:{width},height:{height}", true, false, "");
                if (!string.IsNullOrEmpty(peer_name))
                {
                    var client = GetClient(peer_name, null, false, false);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }

        static void MyAnimateCB(string peer_name, IntPtr buf, int buf_size)
        {
            string message = string.Empty;
            try
            {
                // An empty name or a non-positive size returns before any copy. The finally block
                // still runs and logs an empty return line.
                if (string.IsNullOrEmpty(peer_name) || buf_size <= 0) return;
                byte[] arrData = new byte[buf_size];
                // The bytes are copied into a managed array, so the client receives data it holds
                // independently of the native buffer pointer.
                Marshal.Copy(buf, arrData, 0, buf_size);
                message = Common.ToHexString(arrData);
                LOG(peer_name, $" buffer1:{message}", true, false, "HID");
                if (!string.IsNullOrEmpty(peer_name))
                {
                    RTCClient client = GetClient(peer_name, null, false, false);
                    if (client != null)
                    {
                        client.StartCallback(arrData);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
            finally
            {
                LOG(peer_name, $" buffer1 return:{message}", true, false, "HID");
            }
        }

        /// <summary>
        /// Adapts the six-argument delegate signature to the shared handler, with vaildFix set to
        /// true.
        /// </summary>
        static void MySetMediaCB(string peer_name, IntPtr buf, int buf_size, int width, int height, int rotation)
        {
            try
            {
                MySetMediaCB(peer_name, buf, buf_size, width, height, rotation, true);
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }

        /// <summary>
        /// Same adaptation as the main media callback, with vaildFix set to false.
        /// </summary>
        static void MySetMediaFixCB(string peer_name, IntPtr buf, int buf_size, int width, int height, int rotation)
        {
            try
            {
                MySetMediaCB(peer_name, buf, buf_size, width, height, rotation, false);
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }

        /// <summary>
        /// Not locked; the first frame to reach it creates the device RGB space, and later frames
        /// reuse the cached instance.
        /// </summary>
        private static CGColorSpace ColorSpaceImg
        {
            get
            {
                if (_cgColorSpaceImg == null)
                {
                    _cgColorSpaceImg = CGColorSpace.CreateDeviceRGB();
                }
                return _cgColorSpaceImg;
            }
        }

        /// <summary>
        /// A null buffer returns at once. Frames for unknown clients, or for clients that have not
        /// started, are logged and dropped, so frames that arrive before IsStarted is set are lost.
        /// The pixels are read as 32-bit little-endian words with the first byte skipped: in memory
        /// each pixel is blue, green, red and then an ignored byte. Rows are width*4 bytes, so buf
        /// must hold at least width*4*height bytes; for example, a 1280x720 frame needs 3,686,400.
        /// buf_size is not compared against this.
        /// </summary>
        static void MySetMediaCB(string peer_name, IntPtr buf, int buf_size, int width, int height, int rotation, bool vaildFix = false)
        {
            try
            {
                if (buf == IntPtr.Zero) return;
                RTCClient client = GetClient(peer_name, null, false, false);
                if (client == null || !client.IsStarted)
                {
                    LOG(peer_name, $" 回调11:data_size:{buf_size},width:{width},heigth:{height},rotation:{rotation},vaildFix:{vaildFix}");
                    return;
                }
                if (vaildFix)
                {
                    if (client.Mode == RTCMode.ScreenViewer)
                    {
                        LOG(peer_name, $" 回调12:data_size:{buf_size},width:{width},heigth:{height},rotation:{rotation},vaildFix:{vaildFix}");
                        return;
                    }
                }
                // Objective-C objects autoreleased while building the image are released at the
                // end of each frame instead of piling up on the callback thread.
                using (new NSAutoreleasePool())
                {
                    CGImage image;
                    // The bitmap context is disposed right after the CGImage is taken from it. The
                    // NSImage is then built from the CGImage at the frame's pixel size.
                    using (CGBitmapContext ctx = new CGBitmapContext(
                        buf,
                        width,
                        height,
                        8,
                        width * 4,
                        ColorSpaceImg,
                        CGBitmapFlags.NoneSkipFirst | CGBitmapFlags.ByteOrder32Little))
                    {
                        image = ctx.ToImage();
                    }
                    if (image != null)
                    {
                        var img = new NSImage(image, new CGSize(width, height));
                        image.Dispose();
                        client.SetImage(img, rotation);

                        // Rotate is updated after SetImage, so client.Rotate still holds the
                        // previous frame's rotation while SetImage runs.
                        if(client.Rotate != rotation)
                        {
                            client.Rotate = rotation;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to both the peer log and the exception log; the
                // frame is skipped.
                LOG(peer_name, ex.ToString());
                Common.LogException(ex.ToString());
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// 初始化WebRTC环境，传入日志配置
        /// </summary>
        /// <returns></returns>
        private static bool AirWebrtc_Init_Func()
        {
            // Builds the single init JSON passed to the library. It has two logging sections, one
            // for the SDK and one for media, with different minimum severities, plus an H.264
            // encoder switch and the log folder. The native result is both logged and returned.
            bool bRet = false;
            var objLog = new Dictionary<object, object>();
            objLog.Add("log_trace_and_speed_result", true);
            objLog.Add("log_level", 0);
            // For example, a LogPrefix of "P1" gives "and_rtc_SDK:P1", and an empty prefix leaves
            // just "and_rtc_SDK".
            objLog.Add("log_message_prefix", string.IsNullOrEmpty(MyLog.LogPrefix) ? "and_rtc_SDK" : $"and_rtc_SDK:{MyLog.LogPrefix}");
            objLog.Add("log_min_severity", 1);
            var objMediaLog = new Dictionary<object, object>();
            objMediaLog.Add("log_trace_and_speed_result", true);
            objMediaLog.Add("log_level", 0);
            objMediaLog.Add("log_message_prefix", string.IsNullOrEmpty(MyLog.LogPrefix) ? "and_rtc_Media" : $"and_rtc_Media:{MyLog.LogPrefix}");
            objMediaLog.Add("log_min_severity", 5);
            var dictFinal = new Dictionary<object, object>();
            dictFinal.Add("logCfg", objLog);
            dictFinal.Add("mediaLogCfg", objMediaLog);
            dictFinal.Add("enable_h264_encoder", true);
            dictFinal.Add("logDir", LogFolder);
            var json_str = MyJson.ConvertToJsonString(dictFinal);
            // An empty peer name means LOG adds no bracketed prefix.
            LOG("", $"回调包含参数jsonParams:{json_str}");


            bRet = AirWebrtc_Init(json_str);
            // The result also serves as LOG's show flag.
            LOG("", $"回调init:{bRet}", bRet);
            return bRet;
        }

        /// <summary>
        ///  每个PeerConnect只有一个对回调，每个方法都可能会调用一对回调
        /// call AirWebrtc_Init first once only.
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="jsonParams"></param>
        /// <returns></returns>
        public static bool CeratePeerConnection(string peer_name, string jsonParams)
        {
            // Passes the shared connection callback. Only a successful creation is recorded in
            // _lstRTC, so Stop on a name whose creation failed logs a repeat and skips the native
            // stop.
            bool bRet = false;
            LOG(peer_name, $"回调包含参数jsonParams:{jsonParams}");
            bRet = AirWebrtc_CeratePeerConnection(peer_name, _createPeerCallback, jsonParams);
            if (bRet)
            {
                _lstRTC.Add(peer_name);
            }

            LOG(peer_name, $"回调create:{bRet}", bRet);
            return bRet;
        }

        /// <summary>
        /// 设置视频回调
        /// </summary>
        /// <param name="peer_name"></param>
        /// <returns></returns>
        public static bool SetMediaCallBack(string peer_name)
        {
            // Registers all four static delegates for this peer. The frame handlers still ignore
            // frames until the client reports IsStarted.
            bool bRet = false;
            LOG(peer_name, $"回调包含参数jsonParams:", true, false);
            bRet = AirWebrtc_SetMediaCallBack(peer_name, _mediaCallback, _mediaFixCallback, _stateCallback, _animateCallback);
            LOG(peer_name, $"回调mediaCallBack:{bRet}", bRet);
            return bRet;
        }

        public static bool SetRemoteSdp(string peer_name, RTCSdpType typeSdp, string sdp)
        {
            bool bRet = false;
            LOG(peer_name, $"回调设置远程sdp通道typeSdp:{typeSdp},sdp:{sdp}");
            // The SDP type is sent as the enum member's name string, and the SDP text is passed
            // unchanged.
            bRet = AirWebrtc_RemoteSdpProcess(peer_name, typeSdp.ToString(), sdp);
            LOG(peer_name, $"回调setAirRemoteSdp:{bRet}", bRet);
            return bRet;
        }


        public static bool AddIceCandidate(string peer_name, string ice)
        {
            bool bRet = false;
            LOG(peer_name, $"回添加ICEice:{ice}");
            // The candidate string is passed unchanged; no splitting or validation happens on this
            // side.
            bRet = AirWebrtc_AddIceCandidate(peer_name, ice);
            LOG(peer_name, $"回添加ICE:{bRet}", bRet);
            return bRet;
        }


        public static bool Start(string peer_name)
        {
            bool bRet = false;
            LOG(peer_name, $"回调启动start:");
            // The native result is returned directly; readiness for streaming is not checked here.
            bRet = AirWebrtc_Start(peer_name);
            LOG(peer_name, $"回调启动start:{bRet}", bRet);
            return bRet;
        }

        /// <summary>
        /// The name is removed from _lstRTC synchronously, and the native stop runs on a worker
        /// started through ThreadMgr. Stop therefore returns, and logs completion, before the
        /// native stop may have finished. Any further Stop for that name in the meantime is logged
        /// as a repeat.
        /// </summary>
        public static void Stop(string peer_name)
        {
            string name = peer_name;
            LOG(name, $"回调启动stop:{name}");
            if (_lstRTC.Contains(name))
            {
                _lstRTC.Remove(name);
                // The lambda captures the local name, so the worker stops exactly the peer
                // requested even after Stop has returned.
                ThreadMgr.Start(() =>
                 {
                     LOG(name, $"开始stop: {name}");
                     AirWebrtc_Stop(name);
                     LOG(name, "完成stop");
                 }, "", true, ApartmentState.Unknown);
            }
            else
            {
                Common.LogException($"回调重复stop: {name}");
            }
            LOG(name, "回调完成stop");
        }

        /// <summary>
        /// Calls the native exit only. The client dictionary and _lstRTC are left as they are, and
        /// the native result is not returned.
        /// </summary>
        public static void Exit()
        {
            LOG("", "回调启动exit");
            AirWebrtc_Exit();
            LOG("", "回调完成exit");
        }

        /// <summary>
        /// Calls StopRTC on every registered client without taking _lockRTCClient and without
        /// removing any entries here.
        /// </summary>
        public static void DisposeAll()
        {
            string name = "DisposeAll";
            LOG(name, "回调启动stop_all");
            foreach (var client in _dictRTCClient.Values)
            {
                client.StopRTC();
            }
            LOG(name, "回调完成stop_all");
        }


        /// <summary>
        /// Sends message type 0. The content holds the mouse flag, the screen index and a nested
        /// size map with width, height, fps and quality; quality is sent as its integer value. For
        /// example, screen 1 at 1920x1080 and 30 fps nests those numbers under the full-size key.
        /// The key strings come from the Txt constants.
        /// </summary>
        public static bool SetOptions(string peer_name, int screenIndex, int fps, int screenWidth, int screenHeight, RTCQuality quality, bool showMouse = true)
        {
            bool bRet = true;
            var listSize = new Dictionary<object, object>
            {
                {TxtScreenWidth, screenWidth},
                {TxtScreenHeight, screenHeight},
                {TxtFPS, fps},
                {TxtQuality, (int)quality},
            };

            var listContent = new Dictionary<object, object>
            {
                {TxtShowMouse, showMouse},
                {TxtScreenIndex, screenIndex},
                {TxtFullSize, listSize},
            };
            var buffer = new Dictionary<object, object>
            {
                {TxtType, 0},
                {TxtContent, listContent}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调设置option:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调setOption:{bRet}", bRet);
            return bRet;
        }
        /// <summary>
        /// {"uid":19,"destpath":"/assets/strings.xml","type":1,"chunk_seq":0,"chunk_total":3,"chunk":"<resources/>\n"}
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="dictParams"></param>
        /// <returns></returns>
        public static bool SetLivingState(string peer_name, Dictionary<object, object> dictParams)
        {
            // Sends message type 4 with the caller's dictionary as the content, unchanged. Any
            // chunking fields must already be present in dictParams.
            bool bRet = true;

            var buffer = new Dictionary<object, object>
            {

                {TxtType, 4},
                {TxtContent,dictParams}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调设置输入通道:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调setInput:{bRet}", bRet);
            return bRet;
        }
        /// <summary>
        /// 控制鼠标状态
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="MouseEnabled"></param>
        /// <returns></returns>
        public static bool SetMouseState(string peer_name, bool MouseEnabled)
        {
            // Sends message type 5 with a single enable flag.
            bool bRet = true;

            var dict = new Dictionary<object, object>
            {
                {TxtEnable, MouseEnabled}
            };
            var buffer = new Dictionary<object, object>
            {

                {TxtType, 5},
                {TxtContent,dict}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调设置输入通道:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调setInput:{bRet}", bRet);
            return bRet;
        }

        /// <summary>
        /// Sends message type 6 with the camera index and the enable flag. Only the native call's
        /// bool is returned, not any camera state.
        /// </summary>
        public static bool GetCameraState(string peer_name, int CameraIndex, bool CameraEnabled)
        {
            bool bRet = true;

            var dict = new Dictionary<object, object>
            {
                {TxtCameraIndex, CameraIndex},
                {TxtEnable, CameraEnabled}
            };
            var buffer = new Dictionary<object, object>
            {

                {TxtType, 6},
                {TxtContent,dict}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调设置输入通道:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调setInput:{bRet}", bRet);
            return bRet;
        }

        /// <summary>
        /// Sends message type 7 with a fixed channel label, the retransmit time, the retransmit
        /// count, the retransmit mode and the open mode as an integer. When those arguments are
        /// omitted, the values sent are 2000, 5 and 0.
        /// </summary>
        public static bool SetDataChannelState(string peer_name, RTCOpenWay openWay, int MaxRetransmitTime = 2000, int MaxRetransmits = 5, int RetransmitsMode = 0)
        {
            bool bRet = true;

            var dict = new Dictionary<object, object>
            {
                {TxtLable, "hy_rtc_data_channel"},
                {TxtMaxRetransmitTime, MaxRetransmitTime },
                {TxtMaxRetransmits, MaxRetransmits },
                {TxtRetransmitsMode, RetransmitsMode },
                {TxtOpenMode, (int)openWay},
            };
            var buffer = new Dictionary<object, object>
            {

                {TxtType, 7},
                {TxtContent,dict}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调设置输入通道:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调setInput:{bRet}", bRet);
            return bRet;
        }
        /// <summary>
        /// Sends message type 8 with an empty content map.
        /// </summary>
        public static bool GetCodecDetail(string peer_name, bool isGet = true)
        {
            bool bRet = true;

            var dict = new Dictionary<object, object>
            {
            };

            var buffer = new Dictionary<object, object>
            {

                {TxtType, 8},
                {TxtContent,dict}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调设置输入通道:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调setInput:{bRet}", bRet);
            return bRet;
        }
        /// <summary>
        /// Maps the control type to a pause or resume state and computes the owner number. All uses
        /// 1 for ScreenShare and 2 for ScreenViewer. Video uses 3 when local or for ScreenShare,
        /// and 5 for ScreenViewer. Audio ignores mode and uses 4 when local, 6 otherwise. Any case
        /// not matched keeps state Live_Starting or owner 0. For example, Video, ScreenViewer,
        /// isPause true and not local sends Pause_Video with owner 5. The result goes out as
        /// message type 1.
        /// </summary>
        public static bool ChangeState(string peer_name, RTCMode mode, RTCControlType controlType, bool isPause, bool isLocal = false)
        {
            bool bRet = false;
            int owner = 0;
            RTCControlOperate state = RTCControlOperate.Live_Starting;
            switch (controlType)
            {
                case RTCControlType.All:
                    state = isPause ? RTCControlOperate.Pause_All : RTCControlOperate.Resume_All;
                    switch (mode)
                    {
                        case RTCMode.ScreenShare:
                            owner = 1;
                            break;
                        case RTCMode.ScreenViewer:
                            owner = 2;
                            break;
                    }
                    break;
                case RTCControlType.Video:
                    state = isPause ? RTCControlOperate.Pause_Video : RTCControlOperate.Resume_Video;

                    if (isLocal)
                    {
                        owner = 3;
                    }
                    else
                    {
                        switch (mode)
                        {
                            case RTCMode.ScreenShare:
                                owner = 3;
                                break;
                            case RTCMode.ScreenViewer:
                                owner = 5;
                                break;
                        }
                    }
                    break;
                case RTCControlType.Audio:
                    state = isPause ? RTCControlOperate.Pause_Audio : RTCControlOperate.Resume_Audio;
                    if (isLocal)
                    {
                        owner = 4;
                    }
                    else
                    {
                        owner = 6;
                    }
                    break;
            }

            var listContent = new Dictionary<object, object>
            {
                {TxtState, (int)state },
                {TxtOwner, owner},
            };

            var buffer = new Dictionary<object, object>
            {

                {TxtType, 1},
                {TxtContent,listContent}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调设置状态json_params:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调changeState:{bRet}", bRet);
            return bRet;
        }
        /// <summary>
        /// A negative index sends ScreenState 0 with no index key; a non-negative index sends
        /// ScreenState 1 plus the index. For example, -1 gives {ScreenState:0, State:0}, and 2
        /// gives {ScreenState:1, State:0, ScreenIndex:2}. The message type is 2.
        /// </summary>
        public static bool GetScreenInfo(string peer_name, int screenIndex = -1)
        {
            bool bRet = false;
            var listContent = new Dictionary<object, object>
            {
                {TxtScreenState, (screenIndex < 0 ? 0 : 1) },
                {TxtState, 0},
            };
            if (screenIndex >= 0)
            {
                listContent.Add(TxtScreenIndex, screenIndex);
            }
            var buffer = new Dictionary<object, object>
            {
                {TxtType, 2},
                {TxtContent,listContent}
            };

            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调getScreenInfo:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调getScreenInfo:{bRet}", bRet);
            return bRet;
        }


        /// <summary>
        /// 同步获取RTC状态
        /// </summary>
        /// <param name="peer_name"></param>
        /// <returns></returns>
        public static bool GetRtcState(string peer_name)
        {
            // Sends message type 3 with a null content; the returned bool is only the result of
            // the native call.
            bool bRet = false;
            var buffer = new Dictionary<object, object>
            {
                {TxtType, 3},
                {TxtContent, null},
            };
            var json_params = MyJson.ConvertToJsonString(buffer);
            LOG(peer_name, $"回调getState:{json_params}");
            bRet = AirWebrtc_LiveInterface(peer_name, json_params);
            LOG(peer_name, $"回调getState:{bRet}", bRet);
            return bRet;
        }
        /// <summary>
        /// 透明通道发送数据
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="arrData"></param>
        /// <param name="showInRichTextBox"></param>
        /// <returns></returns>
        public static bool SendData(string peer_name, byte[] arrData, bool showInRichTextBox = true)
        {
            bool bRet = false;
            // The array is pinned for the native call, so its address stays valid while the
            // library reads it. arrData must not be empty, because index 0 is read.
            GCHandle hData = GCHandle.Alloc(arrData, GCHandleType.Pinned);
            try
            {
                IntPtr ptrContent = Marshal.UnsafeAddrOfPinnedArrayElement(arrData, 0);
                // The hex dump is logged before sending, under the "HID" tag.
                LOG(peer_name, $"回调发送Data:{Common.ToHexString(arrData)}", true, false, "HID");
                bRet = AirWebrtc_DataChannelSend(peer_name, ptrContent, arrData.Length);
            }
            finally
            {
                // Freeing in finally unpins the array even if the native call throws. Without it,
                // the array would stay fixed in the managed heap.
                hData.Free();
            }
            // showInRichTextBox is passed to LOG as its remote argument, and only on this result
            // line.
            LOG(peer_name, $"回调sendData:{bRet}", bRet, showInRichTextBox, "HID");
            return bRet;
        }

        #endregion
    }
}
