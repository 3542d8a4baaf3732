// Stand-in of the product's cloud service (*.devicehub.example): the push channel, the WebSocket
// ws://localhost:<port>/sub that the push load balancer names. A signed-in Mac subscribes with its push key, the key's
// token and its session; the channel answers its heart-beats, gives it its settings, and tells it of its account's
// events: a sign-in of the account on another Mac (knock-out), a password change, a change of the account's record.
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace Cloud
{
	static class Push
	{
		// The settings the channel gives a subscribed Mac: heart-beat every 20 s (interval less 10), answered within 10 s.
		static readonly JObject config = new JObject {
			["ptype"] = "pushclient_config",
			["body"] = new JObject {
				["heartbeat_interval"] = 30,
				["heartbeat_timeout"] = 10,
				["heartbeat_retry_num"] = 5,
				["heartbeat_retry_interval"] = 30,
				["reconnect_interval"] = 10,
				["reconnect_max_num"] = 10,
				["connecting_timeout"] = 30,
			},
		};
		static long mid = CloudState.Now * 1000;

		internal static void Register (CloudServer server)
		{
			server.Route ("localhost", "/sub", subscribe);
		}

		// The key names the session's device (t-713-<device_id> on the test servers, p-713- otherwise) and its token is
		// md5(salt + md5(key + salt)), as the program computes them.
		static string token (string key) => Common.GetHashString (Common.Salt + Common.GetHashString (key + Common.Salt));

		static object subscribe (Call call)
		{
			var key = call.Query ["key"] ?? "";
			var session = call.Query ["session"] is string id && call.State.Sessions.TryGetValue (id, out var s) ? s : null;
			if (session == null || !key.EndsWith ("-713-" + session.DeviceId) || call.Query ["token"] != token (key)) {
				call.Context.Response.StatusCode = 403;
				return "push key, token or session unknown";
			}
			return serve (call, session, key);
		}

		// The first frame is the subscription, in the RESP form *5 sub <key> <token> <session> <mac>; "h" is a heart-beat.
		static async Task serve (Call call, Session session, string key)
		{
			var socket = await Accept (call, "/sub " + key);
			try {
				for (string frame; (frame = await Receive (socket)) != null;) {
					var args = frame.Split ("\r\n").Where ((a, i) => i % 2 == 0).Skip (1).ToArray ();
					if (frame == "h") {
						Send (socket, "+h");
					} else if (args.Length == 5 && args [0] == "sub" && args [1] == key && args [2] == token (key) && args [3] == session.Id) {
						call.State.Pushes [socket] = session;
						Send (socket, config.ToString (Formatting.None));
					}
				}
			} finally {
				call.State.Pushes.TryRemove (socket, out _);
				socket.Dispose ();
				Log ("/sub " + key, "closed");
			}
		}

		// A server frame to each Mac subscribed with a session of the account but the one left out, each with a new mid
		// and bid; the body is computed for the receiving session.
		internal static void ToAccount (CloudState state, string accountId, Session except, string ptype, Func<Session, JToken> body)
		{
			foreach (var push in state.Pushes.Where (p => p.Value.AccountId == accountId && p.Value != except)) {
				var frame = new JObject {
					["mid"] = Interlocked.Increment (ref mid),
					["msg"] = new JObject {
						["from"] = "server",
						["ptype"] = ptype,
						["account_id"] = accountId,
						["etype"] = 0,
						["bid"] = CloudState.NewId (),
						["body"] = body (push.Value),
					},
				}.ToString (Formatting.None);
				Send (push.Key, frame);
				Log ("/sub session " + push.Value.Id, frame);
			}
		}

		internal static async Task<WebSocket> Accept (Call call, string what)
		{
			var socket = (await call.Context.AcceptWebSocketAsync (null)).WebSocket;
			Log (what, "open");
			return socket;
		}

		// The next frame as text; null once the other end has closed or gone.
		internal static async Task<string> Receive (WebSocket socket)
		{
			var buffer = new byte [16384];
			var text = new MemoryStream ();
			try {
				while (true) {
					var got = await socket.ReceiveAsync (buffer, CancellationToken.None);
					if (got.MessageType == WebSocketMessageType.Close)
						return null;
					text.Write (buffer, 0, got.Count);
					if (got.EndOfMessage)
						return Encoding.UTF8.GetString (text.ToArray ());
				}
			} catch (WebSocketException) {
				return null;
			}
		}

		// One frame at a time on a socket; a socket that has gone takes none.
		internal static void Send (WebSocket socket, string text)
		{
			try {
				lock (socket)
					socket.SendAsync (Encoding.UTF8.GetBytes (text), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter ().GetResult ();
			} catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException) {
			}
		}

		internal static void Log (string what, string text)
		{
			Console.WriteLine ("{0:HH:mm:ss.fff} ws://localhost{1}: {2}", DateTime.Now, what, text.Length > 160 ? text.Substring (0, 160) + "..." : text);
		}
	}
}
