namespace GarroVik
{
    /// <summary>
    /// Camera sharing result. Unknow = -1 keeps 0 as the untouched state.
    /// </summary>
    public enum CameraResultEnum
    {
        Unknow = -1,
        None = 0, // 没有进行过操作
        Ok = 1, // 同意共享
        Connecting = 2, // 连接中
        StopCamera = 3, // 停止摄像头
        RecvImage = 4, // 收到图片
        CameraFail = 5, // 打开摄像头失败
        CameraDestroyed = 6, // 摄像头丢失

        UnPermission = 7, // 没有权限

        WebsocketConnectFailed = 8, // 连接失败
        CantRecvImage = 9, // 一直收到不图片
        NoRemoteAccess = 10, // 没有权限
        UseByOtherClient = 11 // 被其他Windows共享屏幕
    }
}
