/*
 * Control error codes in two ranges: 1000 to 1004 for the setup states documented below, with 1003
 * unassigned, and 1103 to 1110 for the version and compatibility checks.
 */
namespace GarroVik
{
    public enum ControlErrorEnum
    {
        /// <summary>
        /// 没安装
        /// </summary>
        NotInstall = 1000,

        /// <summary>
        /// 需要启动和升级
        /// </summary>
        NeedUpdate = 1001,

        /// <summary>
        /// 没打开辅助功能
        /// </summary>
        NoAuthorizeAuxiliary = 1002,

        /// <summary>
        /// 拒绝
        /// </summary>
        Refused = 1004,

        OsIs10136 = 1103,

        OsIs10153 = 1104,

        /// <summary>
        /// The version and feature mismatch codes continue one by one from 1105 to 1110.
        /// </summary>
        OSIsLower = 1105,
        CastVerLower = 1106,
        AndroidLower7x = 1107,

        FeatureTypeLower = 1108,
        BluetoothNotMatch = 1109,
        OsIs12 = 1110

    }
}
