namespace GarroVik
{
    /// <summary>
    /// Each member's number is the reported error code, so renumbering changes what gets reported.
    /// </summary>
    public enum ControlErrorEnum
    {
        NotInstall = 1000,
        NeedUpdate = 1001,
        NoAuthorizeAuxiliary = 1002,
        Refused = 1004,
        MacOsVersion10136 = 1103,
        MacOsVersion10153 = 1104,
        OSIsLower = 1105,
        CastVerLower = 1106,
        AndroidLower7x = 1107,
        FeatureTypeLower = 1108,
        BluetoothNotMatch = 1109,
        OsVersion12 = 1110,
        OsVersion13 = 1111,
        OsVersion14 = 1112
    }
}
