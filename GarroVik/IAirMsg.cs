namespace GarroVik
{
    /// <summary>
    /// Shared fields of a pushed message.
    /// </summary>
    public interface IAirMsg
    {
        /// <summary>
        /// 消息的MD5（替代原来的msgID）非并发数据记录
        /// </summary>
        string PID { get; set; }

        /// <summary>
        /// 请求方的MD5（替代原先的mesgID以及fromID）
        /// </summary>
        string PIDSrc { get; set; }

        /// <summary>
        /// 电脑标识，非并发数据记录
        /// </summary>
        string From { get; set; }

        /// <summary>
        /// 设备推送消息（未认证的设备）
        /// </summary>
        AirDevice Device { get; set; }

        /// <summary>
        /// 标识推送的类别（原模块来路模块，分类来路）
        /// </summary>
        string PType { get; set; }

        /// <summary>
        /// 标识推送的类别（子类型）
        /// </summary>
        string Identifier { get; set; }
    }
}
