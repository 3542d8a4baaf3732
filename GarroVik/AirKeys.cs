/*
 * Constant string identifiers grouped in a struct; because they are const, they are read through
 * AirKeys itself and an instance holds no data.
 */
namespace GarroVik
{
	public struct AirKeys
	{
		public const string Open_NotifyKey = "Open_Notify";

		public const string OpenFileTransferKey = "openFileTransfer";

		/// <summary>
		/// Its value "disable" does not repeat the constant's name, unlike most values here.
		/// </summary>
		public const string Disable_Notify_Key = "disable";

		public const string OpenSystem_Notify_Key = "openSystemNotify";

		public const string Open_AirMirror = "Open_AirMirror";

		public const string CastGuid_Identifier = "castguid";

		public const string CastMain_Identifier = "castmain";

		public const string UpdateSoft_Identifier = "updatesoft";

		public const string RequestTip_Identifier = "requestTip";

		public const string PushConnectKey = "pushconnect";

		public const string Setting_Identifier = "setting";

		public const string DockWindow_Identifier = "dock";

		public const string ShareDesktop_Identifier = "shareDesktop";

		public const string SwitchDesktop_Identifier = "switchdesktop";

		public const string PhoneVerifyKey = "phoneVerify";
	}
}
