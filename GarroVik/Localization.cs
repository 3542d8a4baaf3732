namespace GarroVik
{
    /// <summary>
    /// Keys of localized strings (looked up with LocalString), each named as its key.
    /// </summary>
    public static class Localization
    {
        public const string Cast_Guide_v2_1 = "Cast_Guide_v2_1";
        public const string Cast_Guide_v2_2 = "Cast_Guide_v2_2";
        public const string Cast_Guide_v2_3 = "Cast_Guide_v2_3";
        public const string Cast_Guide_v2_4 = "Cast_Guide_v2_4";
        public const string Cast_Guide_v2_5 = "Cast_Guide_v2_5";
    }
}
