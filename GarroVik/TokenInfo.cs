/*
 * Holds an access token and a refresh token, with their lifetimes and the times they were
 * obtained. Parse fills it from a server JSON object, Clear resets it to defaults, and JObject
 * exports a subset of the fields under their property names.
 */
using System;
namespace GarroVik
{
	public class TokenInfo
	{
		public string Mode_Type { get; set; }
		public string Token { get; set; }
		public string RefreshToken { get; set; }

		/// <summary>
		/// Clear restores these defaults: 7200 here, and 604800 for the refresh token, which is the
		/// number of seconds in seven days.
		/// </summary>
		public long TokenExpired { get; set; } = 7200;

		public long RefreshTokenExpired { get; set; } = 7 * 24 * 60 * 60;

		public long LastTokenTime { get; set; }

		public long LastRefreshTime { get; set; }

		public bool NeedVerify2fa { get; set; }

		public string DeviceID { get; set; }

		/// <summary>
		/// Public object for synchronizing access; nothing in this class locks on it.
		/// </summary>
		public object Locker = new object();

		public TokenInfo(string mode_Type)
		{
			Mode_Type = mode_Type;
			Token = "";
			RefreshToken = "";
		}

		public Newtonsoft.Json.Linq.JObject JObject
		{
			get
			{
				// A new object is built on every access, keyed by property names rather than by
				// the utoken keys that Parse reads.
				var kvs = new Newtonsoft.Json.Linq.JObject();
				kvs.Add("Token", Token);
				kvs.Add("RefreshToken", RefreshToken);
				kvs.Add("Mode_Type", Mode_Type);
				kvs.Add("TokenExpired", TokenExpired);
				kvs.Add("RefreshTokenExpired", RefreshTokenExpired);
				kvs.Add("LastTokenTime", LastTokenTime);
				return kvs;
			}
		}

		public string RereshTokenUrl
		{
			get
			{
				var url = AirSetting.UrlOfRefreshToken;
				return url;
			}
		}

		public string Device_Type
		{
			get { return AirHelper.Device_Type; }
		}

		public void Parse(SeldeVia.JsonObject dict)
		{
			// Only keys present in dict overwrite fields, so absent ones keep their current
			// values. Both timestamps are set to now even when no token key is present, and an
			// exception is logged and skips the remaining assignments.
			try
			{
				if (dict.ContainsKey("utoken"))
					this.Token = dict.GetString("utoken");

				if (dict.ContainsKey("utoken_expired"))
					this.TokenExpired = dict.GetLong("utoken_expired");


				if (dict.ContainsKey("urefresh_token"))
					this.RefreshToken = dict.GetString("urefresh_token");

				if (dict.ContainsKey("urefresh_token_expired"))
					this.RefreshTokenExpired = dict.GetLong("urefresh_token_expired");

				if (dict.ContainsKey("need_verify_2fa"))
					this.NeedVerify2fa = dict.GetBool("need_verify_2fa");

				if (dict.ContainsKey("device_id"))
					this.DeviceID = dict.GetString("device_id");

				this.LastTokenTime = DateTimeHelper.CurrentUnixSeconds;

				this.LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;

			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TokenInfo.Parse");
			}
		}

		public void Clear()
		{
			this.Token = "";
			this.RefreshToken = "";
			this.NeedVerify2fa = false;
			this.TokenExpired = 7200;
			this.RefreshTokenExpired = 7 * 24 * 60 * 60;
			this.LastTokenTime = 0;
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="GarroVik.TokenInfo"/> is valid.
		/// </summary>
		/// <value><c>true</c> if is valid; otherwise, <c>false</c>.</value>
		public bool IsValid
		{
			// Checks only that both tokens are non-empty; the expiry and time fields are not
			// consulted.
			get { return Token.IsNotEmpty() && RefreshToken.IsNotEmpty(); }
		}
	}
}
