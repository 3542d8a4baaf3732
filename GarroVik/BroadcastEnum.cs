namespace GarroVik
{
    /// <summary>
    /// 广播接口状态
    /// </summary>
    public enum BroadcastEnum
    {
        /// <summary>
        /// 停止
        /// </summary>
        Close = 0,

        /// <summary>
        /// 单播状态为开始，广播状态刚开始
        /// </summary>
        Start= 1,

        /// <summary>
        /// 强制暂停
        /// </summary>
        Pause = 2,

        /// <summary>
        /// 单播状态为开始，广播状态继续
        /// </summary>
        Continue=3,

        /// <summary>
        /// 服务端插件安装失败
        /// </summary>
        AddonFail = 4,

        /// <summary>
        /// LocalOnly = 11 and the values 100 and 200 sit outside the 0–4 state range. Keep them
        /// unchanged where they are exchanged as numbers.
        /// </summary>
        LocalOnly=11,

        /// <summary>
        /// 收到视频图片，再次连接时候发送
        /// </summary>
        ReceivedImage=100,

        SourceLogout=200
    }
}
