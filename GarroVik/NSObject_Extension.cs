/*
 * String helpers wrap text in tag-style markup, and AppKit and app types get small extensions: key
 * names, flag tests, colour channels, screen lookup by display number, and user-profile updates.
 * Most helpers are stateless conversions. UpdateUserInfo is the exception: it changes the passed
 * AirUser, queues a background avatar download and ends by raising a RefreshUserInfo callback on
 * AirSocket.Shares. The screen helpers catch exceptions, log a warning and return null or -1
 * instead of throwing.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;

using SeldeVia;
using System.Threading;

namespace GarroVik
{
	public static class NSObject_Extension
	{
		public static string ToBolodStyle (this string value)
		{
			value = string.Format ("<Bold>{0}</Bold>", value);
			return value;
		}
		public static string ToColorStyle (this string value, string color)
		{
			value = string.Format ("<Color={0}>{1}</Color>", color, value);
			return value;
		}
		public static string ToBoldColorStyle (this string value, string color)
		{
			value = string.Format ("<BoldColor={0}>{1}</BoldColor>", color, value);
			return value;
		}
		public static string ToLinkStyle (this string value, string key)
		{
			value = string.Format ("<{0}>{1}</{0}>", key, value);
			return value;
		}
		 
		/// <summary>
		/// Shortens NSKey names for display. A two-character name containing "D" keeps its second
		/// character, e.g. "D5" becomes "5". Names containing "Keypad" lose that prefix length,
		/// e.g. "Keypad7" becomes "7". A few named keys get fixed short labels, and all other names
		/// are returned unchanged.
		/// </summary>
		public static string ToKeyString (this NSKey key)
		{
			string name = key.ToString ();
			if (name.Contains ("D") && 2 == name.Length)
				name = name.Substring (1);
			else if (name.Contains ("Keypad")) {
				name = name.Substring ("Keypad".Length);
			} else if (name.Compare ("Escape"))
				name = "ESC";
			else if (name.Compare ("RightBracket"))
				name = ")";
			else if (name.Compare ("LeftBracket"))
				name = "(";
			else if (name.Compare ("Delete"))
				name = "Del";
			return name;
		}

		public static bool Contains (this DrawLineBorder_Enum self, DrawLineBorder_Enum value)
		{
			// True only when every bit set in value is also set in self, so a combined value
			// passes only if all its flags are present.
			return (value & self) == value;
		}

		public static bool Contains (this DrawCorner_Enum self, DrawCorner_Enum value)
		{
			return (value & self) == value;
		}

		#region AirLBSData
		public static bool IsEmpty(this AirLBSData lb){
			if (null == lb) {
				return true;
			}

			// Counts as empty when any one of the four URLs is empty, so a record is usable only
			// with every primary and back URL filled in.
			return lb.WssUrl.IsEmpty () || lb.WsUrl.IsEmpty () || lb.Ws_Back_Url.IsEmpty () || lb.Wss_Back_Url.IsEmpty ();
		}
		#endregion



		#region NSMenu Extend
		public static void Close(this NSMenu menu){
			if (null != menu) {
				menu.CancelTracking ();
			}
		}
		#endregion


		#region NSColor Extend
		/// <summary>
		/// The channels come from GetRgb, so a colour in any space other than monochrome or RGB
		/// becomes black at the given alpha.
		/// </summary>
		public static NSColor ToAlpha (this NSColor color, float alpha)
		{
			nfloat r, g, b;
			color.GetRgb (out r, out g, out b);
			return NSColor.FromRgba (r, g, b, (nfloat)alpha);
		}

		public static void GetRgb (this NSColor color, out nfloat red, out nfloat green, out nfloat blue)
		{
			nfloat[] components = color.CGColor.Components;
			red = 0;
			green = 0;
			blue = 0;

			// A monochrome colour has one gray component, which is copied to all three channels.
			// Other colour models leave the zeros set above.
			if (color.CGColor.ColorSpace.Model == CoreGraphics.CGColorSpaceModel.Monochrome) {
				red = components [0];
				green = components [0];
				blue = components [0];
			} else if (color.CGColor.ColorSpace.Model == CoreGraphics.CGColorSpaceModel.RGB) {
				red = components [0];
				green = components [1];
				blue = components [2];
			}
		}
		#endregion
		#region NSScreen
		public static bool IsHD (this NSScreen screen){

			// Only an exact backing scale of 2 counts as HD, so a factor of 3 returns false.
			return screen.BackingScaleFactor == 2;
		}

		public static NSScreen GetScreen(this int displayId){
			try{
				foreach (NSScreen	screen in NSScreen.Screens)
				{
					if (screen.DeviceDescription.ValueForKey (new NSString ("NSScreenNumber")).ToString().ToInt32() == displayId) {
						return screen;
					}
				}
			}catch(Exception ex){
				Log.Warning(ex,"GetScreen");
			}
			return null;
		}
		public static int GetDisplayID(this NSScreen screen){
			if (null == screen) {
				return -1;
			} 
			try{
				return screen.DeviceDescription.ValueForKey (new NSString ("NSScreenNumber")).ToString().ToInt32();
			}catch(Exception ex){
				Log.Warning(ex,"GetDisplayID");
			}

			return -1;
		}
		#endregion 

		#region AirUser
		/// <summary>
		/// Takes the account id from "id", or from "account_id" if "id" is absent, and stops with
		/// nothing changed when it is empty. A non-empty AccountId that differs from the incoming
		/// id, compared ignoring case, also stops the update.
		/// </summary>
		public static void UpdateUserInfo(this AirUser user,JsonObject dict,bool fromLogin = false){
			string newaccountId = "";
			if (dict.ContainsKey ("id")) {
				newaccountId = dict.GetString ("id");
			} else if(dict.ContainsKey ("account_id")) {
				newaccountId = dict.GetString ("account_id");
			}
			if (newaccountId.IsEmpty ()) {
				Log.Information ("UpdateUserInfo->id is empty");
				return;
			}
			//新帐号登录
			if (user.AccountId.IsNotEmpty () && string.Compare(user.AccountId,newaccountId,true) != 0) {
				
				Log.Information ("AccountId error,old id:{0}, new id:{1}", user.AccountId, newaccountId);
				return;
			}
			user.AccountId = newaccountId;

			if (dict.ContainsKey("country")) {
				user.Country = (dict ["country"] as JsonObject).GetString ("en_key");
			}
			if (dict.ContainsKey ("mail")) {
				user.Account = dict.GetString ("mail").Trim ();
			}
			if (dict.ContainsKey ("nickname")) {
				user.NickName = dict.GetString ("nickname");
			}
			// Runs after "mail" is read, so a nickname missing from dict can still be derived from
			// the newly set Account.
			if (user.NickName.IsEmpty () && !user.Account.IsEmpty ()) {
				user.NickName = AirHelper.GetNickName (user.Account);
			}
			if (dict.ContainsKey ("mail_verify")) {
				user.MailVerify = dict.GetInt ("mail_verify") == 1;
			}
			if (dict.ContainsKey("device_id")) {
				user.DeviceID = dict.GetString ("device_id");
			}
			if (dict.ContainsKey ("session")) {
				user.SessionToken = dict.GetString ("session");
			}
			if (dict.ContainsKey ("vip")) {
				user.IsVip = dict.GetInt ("vip") > 0;
			}
			if (dict.ContainsKey ("cast_feature_type")) {
				user.FeatureType = (CastFeatureTypeEnum)dict.GetInt ("cast_feature_type");
			}
			if (dict.ContainsKey ("is_had_trial")) {
				user.HasGetTrial = dict.GetInt ("is_had_trial") == 1;
			}
			if (dict.ContainsKey ("trial_days")) {
				user.TrialDays = dict.GetInt ("trial_days");
			}
			if (dict.ContainsKey ("isPremium")) {
				user.Left_Day = dict.GetInt ("isPremium");
			}
			///用户头像
			if (dict.ContainsKey ("avatar_url")) {
				JsonObject dictavatar = new JsonObject ();
				dictavatar.Add ("url", dict.GetString ("avatar_url"));
				dictavatar.Add ("last_updated", dict.GetString ("last_updated"));
				// The avatar download is queued under a fixed key on ThreadManager instead of
				// running on the calling thread.
				ThreadManager.Shares.Add ("UpdateUserInfo.getavatar",
					 new ThreadStart (() => {
                         AirHelper.DownloadPersonImage(user,dictavatar);
				     })
                );
			}
			// Runs after "isPremium" is read, so a VIP whose Left_Day is 0 or negative ends up
			// with 1. Being VIP also marks the trial as taken.
			if (user.IsVip && user.Left_Day <= 0)
				user.Left_Day = 1;
			if (user.IsVip) {
				user.HasGetTrial = true;
			}
			// VIP到期时间
			if (dict.ContainsKey ("vip_endtime")) {
				Int64 vipSecond = dict.GetLong ("vip_endtime");
				// A zero or negative end time leaves the earlier Vip_EndTime in place.
				if (vipSecond > 0) {
					user.Vip_EndTime = DateTimeHelper.FromSeconds (vipSecond);
				}
			}
			if (dict.ContainsKey("is_recurring")) {
				user.IsRecurring = dict.GetInt("is_recurring")==1;
			}
			Log.Information("AirUser->current_soft_version:{0}, last_phone_version:{1}, macOS:{2}",Common.GetSoftVersion(),user.LastAndroidVersion,Common.GetMacOSVersion());
			AirSocket.Shares.OnCallBack (AirMsgType.RefreshUserInfo,"UpdateUserInfo");
		}
		#endregion
        /// <summary>
        /// Maps a rotation to degrees clockwise from portrait, e.g. reverseLandscape gives 270. Any
        /// unlisted value gives 0.
        /// </summary>
        public static int ToInt(this ScreenRotationEnum screenRotation)
        {
			switch(screenRotation)
            {
				case ScreenRotationEnum.portrait:
					return 0;
				case ScreenRotationEnum.landscape:
					return 90;
				case ScreenRotationEnum.reversePortrait:
					return 180;
				case ScreenRotationEnum.reverseLandscape:
					return 270;
				default:
					return 0;
            }
        }
	}
}
