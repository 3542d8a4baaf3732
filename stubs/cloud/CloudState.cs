// Stand-in of the product's cloud service (*.devicehub.example): the state its answers are computed from.
// Accounts, config sets and releases are files in its data folder; sessions, feedback reports, uploaded files and the
// analytics log are written there too. Share codes, the casts that join them and the open WebSockets live in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud
{
	public sealed class Account
	{
		[JsonProperty ("id")] public string Id;
		[JsonProperty ("mail")] public string Mail;
		[JsonProperty ("password")] public string Password;
		[JsonProperty ("nickname")] public string Nickname;
		[JsonProperty ("country")] public string Country;
		[JsonProperty ("trial_days")] public int TrialDays;
		[JsonProperty ("is_had_trial")] public bool HadTrial;
		[JsonProperty ("phone_verified")] public bool PhoneVerified;
		// Every account is unpaid; only a test's own call (CloudState.MakePremium) sets this, and no file holds it.
		[JsonIgnore] public long PremiumUntil;
		[JsonIgnore] public bool Recurring;

		public bool IsPremium => PremiumUntil > CloudState.Now;
	}

	// One signed-in Mac of an account: its session and its access and refresh tokens (expiries in unix seconds).
	public sealed class Session
	{
		[JsonProperty ("account_id")] public string AccountId;
		[JsonProperty ("session")] public string Id;
		[JsonProperty ("utoken")] public string Token;
		[JsonProperty ("utoken_until")] public long TokenUntil;
		[JsonProperty ("urefresh_token")] public string RefreshToken;
		[JsonProperty ("urefresh_token_until")] public long RefreshUntil;
		[JsonProperty ("device_id")] public string DeviceId;
		[JsonProperty ("unique_id")] public string UniqueId;
		[JsonProperty ("mac")] public string Mac;
	}

	// A code shown by a Mac (the source) and the token its device pipe (/data?type=source) must bring with it.
	public sealed class ShareCode
	{
		public string Code, Token, SourceUniqueId;
	}

	// A Mac that checked a code to share its screen with the source (the node): its cast key (rs_key) and pipe token.
	public sealed class NodeCast
	{
		public string RsKey, Token, Code;
	}

	public sealed class Release
	{
		[JsonProperty ("app_ver")] public string AppVer;
		[JsonProperty ("inner_ver")] public int InnerVer;
		[JsonProperty ("file")] public string File;
		[JsonProperty ("can_ignore")] public bool CanIgnore = true;
		[JsonProperty ("force_update")] public bool ForceUpdate;
	}

	// A multipart upload (feedback pictures and logs): the part signatures handed out and the parts received by ETag.
	public sealed class Upload
	{
		public string Bucket, Key, UploadId;
		public int FeedbackId;
		public readonly ConcurrentDictionary<int, string> Signatures = new ConcurrentDictionary<int, string> ();
		public readonly ConcurrentDictionary<string, byte []> Parts = new ConcurrentDictionary<string, byte []> ();
	}

	public sealed class CloudState
	{
		public const long TokenLifetime = 7200, RefreshLifetime = 7 * 24 * 3600;
		// The trial a Mac is offered while nobody is signed in on it.
		public const int TrialDays = 7;

		public readonly string DataFolder;
		// The port the server listens on: the WebSocket addresses handed out point there.
		public int Port;
		public readonly List<Account> Accounts;
		public readonly ConcurrentDictionary<string, Session> Sessions;
		public readonly ConcurrentDictionary<string, ShareCode> ShareCodes = new ConcurrentDictionary<string, ShareCode> ();
		public readonly ConcurrentDictionary<string, NodeCast> NodeCasts = new ConcurrentDictionary<string, NodeCast> ();
		// Push channels with the session each subscribed with; device pipes of the sources by code, and of the nodes.
		public readonly ConcurrentDictionary<WebSocket, Session> Pushes = new ConcurrentDictionary<WebSocket, Session> ();
		public readonly ConcurrentDictionary<string, WebSocket> Sources = new ConcurrentDictionary<string, WebSocket> ();
		public readonly ConcurrentDictionary<WebSocket, NodeCast> Nodes = new ConcurrentDictionary<WebSocket, NodeCast> ();
		public readonly List<Release> Releases;
		public readonly JObject Configs;
		public readonly ConcurrentDictionary<string, Upload> Uploads = new ConcurrentDictionary<string, Upload> ();
		// Feedback reports by id, each with the keys of the files attached to it.
		public readonly ConcurrentDictionary<int, JObject> Reports = new ConcurrentDictionary<int, JObject> ();
		// Analytics and telemetry calls received, by host and path.
		public readonly ConcurrentDictionary<string, int> Counts = new ConcurrentDictionary<string, int> ();

		public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds ();

		// Named by host name: the program's WebSocket4Net/SuperSocket.ClientEngine drop the connect of an IP address that
		// .NET completes at once (now and then on loopback), and then never send the handshake.
		public string WebSocketUrl => "ws://localhost:" + Port;

		// The data folder starts as a copy of the files shipped with the stand-in (cloud-data) and keeps what it writes.
		public CloudState (string dataFolder)
		{
			DataFolder = Directory.CreateDirectory (dataFolder).FullName;
			var seed = Path.Combine (AppContext.BaseDirectory, "cloud-data");
			foreach (var file in Directory.GetFiles (seed))
				if (!File.Exists (FilePath (Path.GetFileName (file))))
					File.Copy (file, FilePath (Path.GetFileName (file)));
			Accounts = Read<List<Account>> ("accounts.json");
			Releases = Read<List<Release>> ("releases.json");
			Configs = Read<JObject> ("configs.json");
			Sessions = new ConcurrentDictionary<string, Session> ((Read<List<Session>> ("sessions.json") ?? new List<Session> ()).ToDictionary (s => s.Id));
			foreach (var file in Directory.GetFiles (Directory.CreateDirectory (FilePath ("feedback")).FullName, "*.json"))
				Reports [int.Parse (Path.GetFileNameWithoutExtension (file))] = JObject.Parse (File.ReadAllText (file));
		}

		public string FilePath (string name) => Path.Combine (DataFolder, name);

		T Read<T> (string name) => File.Exists (FilePath (name)) ? JsonConvert.DeserializeObject<T> (File.ReadAllText (FilePath (name))) : default;

		void Write (string name, object value)
		{
			lock (this)
				File.WriteAllText (FilePath (name), JsonConvert.SerializeObject (value, Formatting.Indented));
		}

		public static string NewId () => Convert.ToHexString (RandomNumberGenerator.GetBytes (16)).ToLowerInvariant ();

		public static string Md5 (byte [] data) => Convert.ToHexString (MD5.HashData (data)).ToLowerInvariant ();

		public Account FindAccount (string mail) => Accounts.FirstOrDefault (a => string.Equals (a.Mail, mail?.Trim (), StringComparison.OrdinalIgnoreCase));

		public Account AccountById (string id) => Accounts.FirstOrDefault (a => a.Id == id);

		public Session SessionByToken (string token) => string.IsNullOrEmpty (token) ? null : Sessions.Values.FirstOrDefault (s => s.Token == token);

		public Session SessionByRefreshToken (string token) => string.IsNullOrEmpty (token) ? null : Sessions.Values.FirstOrDefault (s => s.RefreshToken == token);

		// A new session for the account on the Mac with this unique id, in place of the one it had; the device id stays
		// the same for that pair.
		public Session SignIn (Account account, string uniqueId, string mac)
		{
			foreach (var old in Sessions.Values.Where (s => s.AccountId == account.Id && s.UniqueId == uniqueId))
				Sessions.TryRemove (old.Id, out _);
			var session = new Session {
				AccountId = account.Id,
				Id = NewId (),
				DeviceId = Md5 (Encoding.UTF8.GetBytes (account.Id + "/" + uniqueId)).Substring (0, 16),
				UniqueId = uniqueId,
				Mac = mac,
			};
			Sessions [session.Id] = session;
			Renew (session);
			return session;
		}

		// New access and refresh tokens for the session, the old ones no longer valid.
		public void Renew (Session session)
		{
			session.Token = NewId ();
			session.TokenUntil = Now + TokenLifetime;
			session.RefreshToken = NewId ();
			session.RefreshUntil = Now + RefreshLifetime;
			Write ("sessions.json", Sessions.Values.ToList ());
		}

		// The code a Mac shows: the one it already has, unless it asks for a new one or has none yet.
		public ShareCode IssueShareCode (string uniqueId, bool refresh)
		{
			lock (ShareCodes) {
				var old = ShareCodes.Values.FirstOrDefault (c => c.SourceUniqueId == uniqueId);
				if (old != null && !refresh)
					return old;
				if (old != null)
					ShareCodes.TryRemove (old.Code, out _);
				var code = new ShareCode { Token = NewId (), SourceUniqueId = uniqueId };
				do
					code.Code = RandomNumberGenerator.GetInt32 (100000000, 1000000000).ToString ();
				while (!ShareCodes.TryAdd (code.Code, code));
				return code;
			}
		}

		public void AddRelease (string appVer, int innerVer, byte [] file)
		{
			var name = string.Format ("GarroVik-{0}.zip", appVer);
			File.WriteAllBytes (FilePath (name), file);
			lock (Releases) {
				Releases.Add (new Release { AppVer = appVer, InnerVer = innerVer, File = name });
				Write ("releases.json", Releases);
			}
		}

		// Test-only: reachable from no call of the program. The account's Macs get its new record over the push channel.
		public void MakePremium (string mail, int days, bool recurring = false)
		{
			var account = FindAccount (mail);
			account.PremiumUntil = Now + days * 86400L;
			account.Recurring = recurring;
			Push.ToAccount (this, account.Id, null, "user_update", s => new JObject { ["info"] = Cloud.Accounts.User (account, s) }.ToString (Formatting.None));
		}

		// Test-only, as MakePremium: the password changed elsewhere; the account's Macs are told over the push channel.
		public void ChangePassword (string mail, string password)
		{
			var account = FindAccount (mail);
			account.Password = password;
			Write ("accounts.json", Accounts);
			Push.ToAccount (this, account.Id, null, "comm_function", s => new JObject { ["uri"] = "/cfunc/password_change/" });
		}

		// Test-only, as MakePremium: the account's phone number verified on the web page; its Macs are told so over the push
		// channel (user_update bind_phone).
		public void VerifyPhone (string mail)
		{
			var account = FindAccount (mail);
			account.PhoneVerified = true;
			Push.ToAccount (this, account.Id, null, "user_update", s => new JObject { ["name"] = "bind_phone" }.ToString (Formatting.None));
		}

		public int AddReport (JObject report)
		{
			lock (Reports) {
				var id = Reports.Keys.DefaultIfEmpty ().Max () + 1;
				report ["keys"] = new JArray ();
				Reports [id] = report;
				Write (Path.Combine ("feedback", id + ".json"), report);
				return id;
			}
		}

		// Attaches an uploaded file (by its key) to a report.
		public bool AttachToReport (int id, string key)
		{
			if (!Reports.TryGetValue (id, out var report))
				return false;
			lock (Reports) {
				((JArray) report ["keys"]).Add (key);
				Write (Path.Combine ("feedback", id + ".json"), report);
			}
			return true;
		}

		public void Count (string call, int bytes)
		{
			var n = Counts.AddOrUpdate (call, 1, (_, c) => c + 1);
			lock (this)
				File.AppendAllText (FilePath ("analytics.log"), string.Format ("{0:u} {1} #{2} {3} bytes\n", DateTime.UtcNow, call, n, bytes));
		}
	}
}
