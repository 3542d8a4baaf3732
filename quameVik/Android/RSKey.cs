namespace quameVik.Android
{
    /// <summary>
    /// Command keys carried in the rskey field of remote-support messages. The values are path-like
    /// and must match the peer byte for byte.
    /// </summary>
    public class RSKey
    {
        /// <summary>
        /// 远控发心跳
        /// </summary>
        public const string SvrHeartBeat = "forwardsvr/heartbeat/";
        /// <summary>
        /// 远控端上线通知
        /// </summary>
        public const string SvrWebStatusOn = "forwardsvr/webstatus/on";
        /// <summary>
        /// 远控端下线通知
        /// </summary>
        public const string SvrWebStatusOff = "forwardsvr/webstatus/off";

        /// <summary>
        /// Also ends in a slash, unlike most remote_support keys. Keep that form when comparing or
        /// concatenating.
        /// </summary>
        public const string Ping = "sdctl/comm/ping/";

        /// <summary>
        /// 请求连接
        /// </summary>
        public const string Connect = "remote_support/connect";
        /// <summary>
        /// 设置远控画质
        /// </summary>
        public const string SetConfig = "remote_support/set_config";
        /// <summary>
        /// 断开远控
        /// </summary>
        public const string Disconnect = "remote_support/disconnect";
        /// <summary>
        /// 文本消息
        /// </summary>
        public const string Text = "remote_support/text";
        /// <summary>
        /// 控制tips
        /// </summary>
        public const string Tip = "remote_support/tip";
        /// <summary>
        /// 文件管理
        /// </summary>
        public const string File = "remote_support/file";
        /// <summary>
        /// 获取屏幕录制权限
        /// </summary>
        public const string ScreenSharePermission = "remote_support/req_sc_permission";
        /// <summary>
        /// 屏幕成影　请求
        /// </summary>
        public const string ScreenShareRequest = "remote_support/request_screen_share";
        /// <summary>
        /// ARCamera　请求
        /// </summary>
        public const string ARCameraRequest = "remote_support/request_ar_camera";
        /// <summary>
        /// ARCamera　关闭
        /// </summary>
        public const string ARCameraClose = "remote_support/close_ar_camera";
        /// <summary>
        /// 发送ARCamera
        /// </summary>
        public const string ARCamera = "remote_support/ar_camera";
        /// <summary>
        /// RTC校验相关
        /// </summary>
        public const string WebRtcStatus = "remote_support/webrtc_status";
        /// <summary>
        /// 广播相关
        /// </summary>
        public const string Broadcast = "remote_support/broadcast";
        /// <summary>
        /// VoIP
        /// </summary>
        public const string VoIP = "remote_support/voip";
        /// <summary>
        /// 设备端控制麦克风，web端同步状态
        /// </summary>
        public const string VoIPMicrophoneStatusSync = "remote_support/voip_microphone_status_sync";
        /// <summary>
        /// 设备端控制扬声器，web端同步状态
        /// </summary>
        public const string VoIPSpeakerStatusSync = "remote_support/voip_speaker_status_sync";
        /// <summary>
        /// 获取远程设备信息
        /// </summary>
        public const string DeviceInfoRequest = "remote_support/request_device_info";
        /// <summary>
        /// 控制手势请求
        /// </summary>
        public const string GestureRequest = "remote_support/request_gesture";
        /// <summary>
        /// 控制手势
        /// </summary>
        public const string Gesture = "remote_support/gesture";
        /// <summary>
        /// 插件是否安装消息
        /// </summary>
        public const string AddonCheck = "remote_support/addon_check";
        /// <summary>
        /// 请求安装插件
        /// </summary>
        public const string AddonRequest = "remote_support/request_addon";
        /// <summary>
        /// 插件状态消息
        /// </summary>
        public const string AddonStatus = "remote_support/addon_status";
        /// <summary>
        /// 插件手势消息
        /// </summary>
        public const string AddonGesture = "remote_support/addon_gesture";
        /// <summary>
        /// 插件执行控制消息
        /// </summary>
        public const string AddonAction = "remote_support/addon_action";
        /// <summary>
        /// 安全控制器模式设置
        /// </summary>
        public const string SafeModeSet = "remote_support/set_safe_mode";
        /// <summary>
        /// 控制消息和手势消息内容如下：
        /// </summary>
        public const string SafeModeStatus = "remote_support/safe_mode_status";
        /// <summary>
        /// 切换输入法
        /// </summary>
        public const string ImeSwitch = "remote_support/switch_ime";
        /// <summary>
        /// 切换输入法状态
        /// </summary>
        public const string ImeStatus = "remote_support/ime_status";
        /// <summary>
        /// 输入法选中变化
        /// </summary>
        public const string ImeSelected = "remote_support/ime_selected";
        /// <summary>
        /// 输入文本
        /// </summary>
        public const string ImeInput = "remote_support/ime_input";
        /// <summary>
        /// web和手机间剪贴板数据通信
        /// </summary>
        public const string ImeClipboardMsg = "remote_support/ime_clipboard_msg";
        /// <summary>
        /// 开启软键盘－文本输入使用
        /// </summary>
        public const string ImeKeyboardAdjust = "remote_support/ime_keyboard_adjust";
        /// <summary>
        /// 通知输入法插件已经ｏｋ
        /// </summary>
        public const string ImeReady = "remote_support/ime_ready";
        /// <summary>
        /// 通知输入法插件未安装
        /// </summary>
        public const string ImeAddonError = "remote_support/addon_error";
        /// <summary>
        /// 控制心跳
        /// </summary>
        public const string HeartBeat = "remote_support/heartbeat";
    }
}
