/*
 * Static extension helpers used across the app. Some wrap strings in small HTML fragments. Others
 * map NSKey names to display text, test flag enums, check load-balancer data for missing URLs, and
 * close menus. Some read RGB components and screen IDs/names from AppKit objects. One copies a
 * login response JSON object into an AirUser, and another converts a rotation enum to degrees.
 * Each helper is independent; none shares state with another.
 */
using AppKit;
using Foundation;
using System;
using System.Drawing;
using System.Linq;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// 常用核心扩展集
    /// </summary>
    public static class NSObject_Extension
    {
        #region String

        /// <summary>
        /// The value is inserted as is, without escaping, so any markup in it passes through.
        /// </summary>
        public static string ToBolodStyle(this string value)
        {
            value = string.Format("<b>{0}</b>", value);
            return value;
        }

        public static string ToColorStyle(this string value, string color)
        {
            // For example "Hi".ToColorStyle("red") returns <span style="color:red">Hi</span>;
            // color goes verbatim into the style attribute.
            value = string.Format("<span style=\"color:{0}\">{1}</span>", color, value);
            return value;
        }

        public static string ToBoldColorStyle(this string value, string color)
        {
            // Bold wraps the outside of the colored span.
            value = string.Format("<b><span style=\"color:{0}\">{1}</span></b>", color, value);
            return value;
        }

        public static string ToLinkStyle(this string value, string key)
        {
            // key becomes the href target and value the link text.
            value = string.Format("<a href=\"{0}\">{1}</a>", key, value);
            return value;
        }

        #endregion

        #region NSKey

        /// <summary>
        /// Turns an NSKey's enum name into display text; names matching none of the branches are
        /// returned unchanged.
        /// </summary>
        public static string ToKeyString(this NSKey key)
        {
            string ret = key.ToString();
            if (ret.Contains("NSF") && ret.Length == 2)
                ret = ret.Substring(1);
            else if (ret.Contains("NSBackspace"))
                ret = ret.Substring("NSBackspace".Length);
            else if (ret.Compare("ArrowUp"))
                ret = "Up arrow";
            else if (ret.Compare("ArrowDown"))
                ret = "Down arrow";
            else if (ret.Compare("ArrowLeft"))
                ret = "Left arrow";
            else if (ret.Compare("ArrowRight"))
                ret = "Right arrow";

            return ret;
        }

        #endregion

        #region Drawing

        /// <summary>
        /// True when every bit of value is set in self; a value of 0 is always contained. For
        /// example self 0b0101, value 0b0001 gives true; value 0b0011 gives false.
        /// </summary>
        public static bool Contains(this DrawLineBorder_Enum self, DrawLineBorder_Enum value)
        {
            return (value & self) == value;
        }

        public static bool Contains(this DrawCorner_Enum self, DrawCorner_Enum value)
        {
            return (value & self) == value;
        }

        #endregion

        #region AirLBSData

        /// <summary>
        /// A null object counts as empty, as does any one of the four URLs being empty.
        /// </summary>
        public static bool IsEmpty(this AirLBSData lb)
        {
            if (lb == null) return true;
            return lb.WssUrl.IsEmpty() || lb.WsUrl.IsEmpty() || lb.Ws_Back_Url.IsEmpty() || lb.Wss_Back_Url.IsEmpty();
        }

        #endregion

        #region AppKit

        /// <summary>
        /// Null-safe; CancelTracking dismisses the menu if it is open.
        /// </summary>
        public static void Close(this NSMenu menu)
        {
            if (menu != null)
                menu.CancelTracking();
        }

        #endregion

        #region NSColor

        /// <summary>
        /// The given alpha replaces any existing alpha; colors in other color spaces come out black
        /// because GetRgb leaves them at zero.
        /// </summary>
        public static NSColor ToAlpha(this NSColor color, float alpha)
        {
            nfloat r, g, b;
            color.GetRgb(out r, out g, out b);
            return NSColor.FromRgba(r, g, b, alpha);
        }

        /// <summary>
        /// Reads the CGColor's components. A monochrome gray of 0.5 becomes (0.5, 0.5, 0.5); RGB
        /// uses the first three components; any other model leaves all three at 0.
        /// </summary>
        public static void GetRgb(this NSColor color, out nfloat red, out nfloat green, out nfloat blue)
        {
            nfloat[] components = color.CGColor.Components;

            red = 0; green = 0; blue = 0;
            if (color.CGColor.ColorSpace.Model == CoreGraphics.CGColorSpaceModel.Monochrome)
            {
                red = components[0];
                green = components[0];
                blue = components[0];
            }
            else if (color.CGColor.ColorSpace.Model == CoreGraphics.CGColorSpaceModel.RGB)
            {
                red = components[0];
                green = components[1];
                blue = components[2];
            }
        }

        #endregion

        #region NSScreen

        public static bool IsHD(this NSScreen screen)
        {
            // Only a factor of exactly 2 counts; 1 or 3 returns false.
            return screen.BackingScaleFactor == 2;
        }

        /// <summary>
        /// Reads the NSScreenNumber entry of the device description and parses it through its
        /// string form; returns -1 for a null screen or when reading fails, logging the exception.
        /// </summary>
        public static int GetDisplayID(this NSScreen screen)
        {
            if (screen == null) return -1;

            try
            {
                return ((NSObject)screen.DeviceDescription.ValueForKey(new NSString("NSScreenNumber"))).ToString().ToInt32();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "get screen info error");
            }

            return -1;
        }

        /// <summary>
        /// Returns an empty string for a null screen or on failure, logging the exception in the
        /// latter case.
        /// </summary>
        public static string GetScreenName(this NSScreen screen)
        {
            if (screen == null) return "";

            try
            {
                return ((NSObject)screen.DeviceDescription.ValueForKey(new NSString("kCGDisplayModelName"))).ToString();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "get screen info error");
            }

            return "";
        }


        #endregion

        #region AirUser

        /// <summary>
        /// Copies a login response into user. The account id comes from accountId, else UID; an
        /// empty id logs and returns with no change. A user already holding a different id
        /// (case-insensitive) is also left untouched. Otherwise each field is overwritten only when
        /// its key is present.
        /// </summary>
        public static void UpdateUserInfo(this AirUser user, JsonObject dict, bool fromLogin = false)
        {
            string _accountid = "";
            if (dict.ContainsKey("accountId"))
                _accountid = dict.GetString("accountId");
            else if (dict.ContainsKey("UID"))
                _accountid = dict.GetString("UID");

            if (_accountid.IsEmpty())
            {
                Log.Information($"get login info error,account id is empty");
                return;
            }

            if (user.AccountId.IsNotEmpty() && string.Compare(user.AccountId, _accountid, true) != 0)
            {
                Log.Information($"login: from {user.AccountId} to {_accountid}, not login..");
                return;
            }

            user.AccountId = _accountid;

            if (dict.ContainsKey("info"))
                user.Country = (dict["info"] as JsonObject).GetString("region");
            if (dict.ContainsKey("Acct"))
                user.Account = (dict.GetString("Acct")).Trim();
            if (dict.ContainsKey("Nick"))
                user.NickName = dict.GetString("Nick");
            // When Nick is absent or empty, a nickname is derived from the account.
            if (user.NickName.IsEmpty() && !user.Account.IsEmpty())
                user.NickName = AirHelper.GetNickName(user.Account);
            if (dict.ContainsKey("mailVerify"))
                user.MailVerify = dict.GetInt("mailVerify") == 1;
            if (dict.ContainsKey("Guest"))
                user.DeviceID = dict.GetString("Guest");
            if (dict.ContainsKey("SI"))
                user.SessionToken = dict.GetString("SI");
            if (dict.ContainsKey("MU"))
                user.FeatureType = (CastFeatureTypeEnum)dict.GetInt("MU");
            // UT matching "Team" gives Pro; any other value gives Free.
            if (dict.ContainsKey("UT"))
                user.UserType = dict.GetString("UT").Compare("Team") ? UserTypeEnum.Pro : UserTypeEnum.Free;
            if (dict.ContainsKey("Team"))
            {
                // Team is reset before its role and status are filled from the nested object.
                user.Team = Team.Empty;
                var teamInfo = dict.GetObject("Team");
                if (teamInfo != null)
                {
                    user.Team.Role = (UserRoleEnum)teamInfo.GetInt("Role");
                    user.Team.Status = (TeamStatusEnum)teamInfo.GetInt("Status");
                }
            }

            if (dict.ContainsKey("hasGetTrial"))
                user.HasGetTrial = dict.GetInt("hasGetTrial") == 1;
            if (dict.ContainsKey("trialDayNum"))
                user.TrialDays = dict.GetInt("trialDayNum");
            if (dict.ContainsKey("needPhoneVerify"))
                user.NeedPhoneVerify = dict.GetBool("needPhoneVerify");

            if (dict.ContainsKey("Icon"))
            {
                var dictavatar = new JsonObject
                {
                    { "avatar", dict.GetString("Icon") },
                    {"backup_account", dict.GetString("backup_account")}
                };
                // The avatar download is queued on ThreadManager under "downloadavatar" and runs
                // with the captured dictavatar, not inside this call.
                ThreadManager.Shares.Add(
                    "downloadavatar",
                    () =>
                    {
                        AirHelper.DownloadPersonImage(user, dictavatar);
                    });
            }

            if (dict.ContainsKey("SBU"))
                user.IsVip = dict.GetInt("SBU") > 0;


            // -999 marks that neither days key was present; vip_left_Day wins over vip_leftday.
            int vip_expireday = -999;
            if (dict.ContainsKey("vip_left_Day"))
                vip_expireday = dict.GetInt("vip_left_Day");
            else if (dict.ContainsKey("vip_leftday"))
                vip_expireday = dict.GetInt("vip_leftday");


            // Left_Day changes only when SBU and a days key are both present; a VIP is also marked
            // as having used the trial.
            if (dict.ContainsKey("SBU") && vip_expireday != -999)
            {
                user.Left_Day = vip_expireday;
                if (user.IsVip && user.Left_Day <= 0)
                    user.Left_Day = vip_expireday;
                if (user.IsVip)
                    user.HasGetTrial = true;
            }


            if (dict.ContainsKey("vip_endtime"))
            {
                var endtime = dict.GetLong("vip_endtime");
                // vip_endtime is in seconds; zero or negative values leave Vip_EndTime unchanged.
                if (endtime > 0)
                {
                    user.Vip_EndTime = DateTimeHelper.FromSeconds(endtime);
                }
            }

            if (dict.ContainsKey("autoRenewal"))
                user.IsRecurring = dict.GetInt("autoRenewal") == 1;


            Log.Information($"Login succ,version:{Common.GetSoftVersion()},{user.LastAndroidVersion},mac:{Common.GetMacOSVersion()}");
        }

        #endregion

        #region SeldeVia

        /// <summary>
        /// Maps rotation to degrees: Normal 0, Left 90, Bottom 180, Right 270; any other value
        /// gives 0.
        /// </summary>
        public static int ToInt(this ScreenRotationEnum screenRotation)
        {
            switch (screenRotation)
            {
                case ScreenRotationEnum.Normal:
                    return 0;
                case ScreenRotationEnum.Left:
                    return 90;
                case ScreenRotationEnum.Bottom:
                    return 180;
                case ScreenRotationEnum.Right:
                    return 270;
                default:
                    return 0;
            }
        }

        #endregion
    }
}
