// Stand-in of the product's cloud service (*.devicehub.example): sign-in, automatic sign-in and token refresh, the
// trial query, the phone check before a cast over the internet, the cast status and the user info. Every account is
// unpaid (vip 0) unless a test made it premium; its trial is what its record in accounts.json says. A sign-in knocks the
// account out on its other Macs (push channel, Push.cs).
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace Cloud
{
	static class Accounts
	{
		const string Uct = "uct.devicehub.example", Api = "api.devicehub.example";

		internal static void Register (CloudServer server)
		{
			server.Route (Uct, "/20_12_30/account/login", signIn);
			server.Route (Uct, "/20_12_30/thirdpartylogin/refresh", refresh);
			server.Route (Uct, "/20_12_30/payment/apptrial/cantrial", canTrial);
			server.Route (Uct, "/20_12_30/referral/check", phoneCheck);
			server.Route (Api, "/garrovikcast/check", castStatus);
			server.Route (Api, "/device/info", userInfo);
		}

		internal static JObject Reply (int code, string msg, JToken data = null)
		{
			var reply = new JObject { ["code"] = code, ["msg"] = msg };
			if (data != null)
				reply ["data"] = data;
			return reply;
		}

		// The failure codes are those the program tells apart: -2 no such account, -3 wrong password, -4 token invalid,
		// 40001 token expired (the program refreshes it and signs in again).
		static object signIn (Call call)
		{
			var q = call.Q (Common.Get_Persion_Key) as JObject;
			if (q == null)
				return Reply (-1, "unreadable request");
			var state = call.State;
			Account account;
			if (q ["utoken"] != null) {
				var old = state.SessionByToken ((string) q ["utoken"]);
				if (old == null || old.AccountId != (string) q ["account_id"])
					return Reply (-4, "token invalid");
				if (old.TokenUntil < CloudState.Now)
					return Reply (40001, "token expired");
				account = state.AccountById (old.AccountId);
			} else {
				account = state.FindAccount ((string) q ["mail"]);
				if (account == null)
					return Reply (-2, "no such account");
				if (account.Password != (string) q ["pwd"])
					return Reply (-3, "wrong password");
			}
			var session = state.SignIn (account, (string) q ["unique_id"], (string) q ["mac"]);
			// The account's other Macs are knocked out; each leaves only if the new sign-in is from a Mac other than itself.
			Push.ToAccount (state, account.Id, session, "comm_function", s => new JObject { ["uri"] = "/cfunc/knockout/", ["key"] = session.Mac, ["type"] = 0 });
			var data = User (account, session);
			data ["utoken"] = session.Token;
			data ["utoken_expired"] = CloudState.TokenLifetime;
			data ["urefresh_token"] = session.RefreshToken;
			data ["urefresh_token_expired"] = CloudState.RefreshLifetime;
			data ["need_verify_2fa"] = false;
			data ["server_timestamp"] = CloudState.Now;
			return Reply (1, "", data);
		}

		// The account record as the program reads it after sign-in and in user-info pushes.
		internal static JObject User (Account account, Session session)
		{
			var premium = account.IsPremium;
			return new JObject {
				["id"] = account.Id,
				["mail"] = account.Mail,
				["nickname"] = account.Nickname,
				["mail_verify"] = 1,
				["country"] = new JObject { ["en_key"] = account.Country },
				["session"] = session.Id,
				["device_id"] = session.DeviceId,
				["unique_id"] = session.UniqueId,
				["vip"] = premium ? 1 : 0,
				["isPremium"] = premium ? leftDays (account) : 0,
				["vip_endtime"] = premium ? account.PremiumUntil : 0,
				["is_recurring"] = premium && account.Recurring ? 1 : 0,
				["cast_feature_type"] = premium ? 63 : 1,
				["is_had_trial"] = account.HadTrial || premium ? 1 : 0,
				["trial_days"] = account.TrialDays,
			};
		}

		static int leftDays (Account account) => (int) Math.Ceiling ((account.PremiumUntil - CloudState.Now) / 86400.0);

		// The refresh token names the session (the access token, possibly expired, when no refresh token comes); a
		// refresh token past its lifetime gets 40003, which signs the program out.
		static object refresh (Call call)
		{
			var session = call.State.SessionByRefreshToken (call.Query ["urefresh_token"]) ?? call.State.SessionByToken (call.Jtoken);
			if (session == null || session.RefreshUntil < CloudState.Now)
				return Reply (40003, "refresh token invalid");
			call.State.Renew (session);
			return Reply (1, "", new JObject {
				["utoken"] = session.Token,
				["utoken_expired"] = CloudState.TokenLifetime,
				["urefresh_token"] = session.RefreshToken,
				["urefresh_token_expired"] = CloudState.RefreshLifetime,
			});
		}

		// Signed out, a Mac may still have a trial: it gets the length of an account's trial.
		static object canTrial (Call call)
		{
			var account = call.Account;
			return Reply (1, "", new JObject {
				["is_had_trial"] = account != null && (account.HadTrial || account.IsPremium) ? 1 : 0,
				["trial_days"] = account?.TrialDays ?? CloudState.TrialDays,
			});
		}

		static object phoneCheck (Call call)
		{
			var account = call.Account ?? call.State.AccountById ((string) call.Q (Common.Get_Persion_Key)?["account_id"]);
			if (account == null)
				return Reply (-1, "not signed in");
			return account.PhoneVerified ? Reply (1, "") : Reply (-30001, "phone number not verified");
		}

		static object castStatus (Call call)
		{
			var account = call.Account;
			if (account == null)
				return Reply (-1, "not signed in");
			var premium = account.IsPremium;
			return Reply (1, "", new JObject {
				["is_vip"] = premium ? 1 : 0,
				["left_day"] = premium ? leftDays (account) : 0,
				["is_recurring"] = premium && account.Recurring ? 1 : 0,
				["is_had_trial"] = account.HadTrial || premium ? 1 : 0,
				["cast_feature_type"] = premium ? 63 : 1,
				["vip_endtime"] = premium ? account.PremiumUntil : 0,
			});
		}

		// Asked on the push /bind_state/changed/: the account's record under "info".
		static object userInfo (Call call)
		{
			var session = call.Session;
			if (session == null)
				return Reply (-1, "not signed in");
			var reply = Reply (1, "");
			reply ["info"] = User (call.State.AccountById (session.AccountId), session);
			return new Sealed (reply, Encoding.UTF8.GetBytes (Common.GET_USER_INFO_KEY));
		}
	}
}
