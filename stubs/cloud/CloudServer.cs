// Stand-in of the product's cloud service (*.devicehub.example): the server. The program reaches it as its HTTP proxy
// (http_proxy), so each request line carries the absolute URL (GET http://uct.devicehub.example/... HTTP/1.1); the
// server routes by host and path to the handlers that the files beside this one register. Only this machine may call it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using GarroVik;
using Newtonsoft.Json.Linq;

namespace Cloud
{
	// One request, with what the handlers read from it.
	public sealed class Call
	{
		public readonly HttpListenerContext Context;
		public readonly CloudState State;
		public readonly NameValueCollection Query;
		public readonly byte [] Body;

		public Call (HttpListenerContext context, CloudState state)
		{
			Context = context;
			State = state;
			var raw = context.Request.RawUrl;
			Query = HttpUtility.ParseQueryString (raw.Contains ('?') ? raw.Substring (raw.IndexOf ('?') + 1) : "");
			var body = new MemoryStream ();
			context.Request.InputStream.CopyTo (body);
			Body = body.ToArray ();
		}

		public string Host => Context.Request.Url.Host;

		public string Path => Context.Request.Url.AbsolutePath;

		public string Text => Encoding.UTF8.GetString (Body);

		// The access token the program adds to every URL (empty before sign-in), and the session some calls add.
		public string Jtoken => Query ["jtoken"] ?? "";

		public Session Session => State.SessionByToken (Jtoken) ?? (Query ["session"] is string id && State.Sessions.TryGetValue (id, out var s) ? s : null);

		public Account Account => Session is Session s ? State.AccountById (s.AccountId) : null;

		// The form field, else the query parameter, of that name.
		public string Param (string name)
		{
			var form = (Context.Request.ContentType ?? "").StartsWith ("application/x-www-form-urlencoded") ? HttpUtility.ParseQueryString (Text) : null;
			return form?[name] ?? Query [name];
		}

		// The program's q parameter: JSON, DES-encrypted with the key and hex-encoded (AirHelper.GetEncryptString). Null when absent or unreadable.
		public JToken Q (byte [] key)
		{
			try {
				var q = Param ("q");
				return q == null ? null : JToken.Parse (AirHelper.GetDecryptString (q, key));
			} catch (Newtonsoft.Json.JsonException) {
				return null;
			}
		}
	}

	// A JSON reply that the program decrypts: sent as hex DES with the key (AirHelper.GetEncryptString), logged in clear.
	public sealed class Sealed
	{
		public readonly JToken Json;
		public readonly byte [] Key;

		public Sealed (JToken json, byte [] key)
		{
			Json = json;
			Key = key;
		}
	}

	public sealed class CloudServer
	{
		readonly HttpListener listener = new HttpListener ();
		readonly Dictionary<string, Func<Call, object>> routes = new Dictionary<string, Func<Call, object>> ();
		public readonly CloudState State;

		public CloudServer (CloudState state, int port)
		{
			State = state;
			state.Port = port;
			listener.Prefixes.Add (string.Format ("http://*:{0}/", port));
			Accounts.Register (this);
			ShareCodes.Register (this);
			Updates.Register (this);
			Feedback.Register (this);
			Stats.Register (this);
			Push.Register (this);
			Relay.Register (this);
			IssueTracker.Register (this);
		}

		// A handler answers with JSON (a JToken, or Sealed), text, bytes, or null for "not found"; path "*" takes every path of
		// the host. A handler that returns a Task has taken the request over (a WebSocket on ws://localhost:<port>).
		public void Route (string host, string path, Func<Call, object> handler) => routes [host + path] = handler;

		public void Start ()
		{
			listener.Start ();
			Task.Run (serve);
		}

		async Task serve ()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = await listener.GetContextAsync ();
				} catch (Exception) {
					return;
				}
				_ = Task.Run (() => answer (context));
			}
		}

		void answer (HttpListenerContext context)
		{
			var response = context.Response;
			string text = "";
			try {
				var call = new Call (context, State);
				object reply = null;
				if (!IPAddress.IsLoopback (context.Request.RemoteEndPoint.Address))
					response.StatusCode = 403;
				else if (routes.TryGetValue (call.Host + call.Path, out var handler) || routes.TryGetValue (call.Host + "*", out handler))
					reply = handler (call);
				if (reply is Task)
					return;
				text = (reply as Sealed)?.Json.ToString (Newtonsoft.Json.Formatting.None) ?? (reply as JToken)?.ToString (Newtonsoft.Json.Formatting.None) ?? reply as string ?? "";
				var body = reply as byte [] ?? Encoding.UTF8.GetBytes (reply is Sealed s ? AirHelper.GetEncryptString (text, s.Key) : text);
				if (reply == null && response.StatusCode == 200)
					response.StatusCode = 404;
				response.ContentType = reply is JToken ? "application/json" : reply is byte [] ? "application/octet-stream" : "text/plain";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write (body, 0, body.Length);
			} catch (Exception ex) {
				text = ex.Message;
				response.StatusCode = 500;
			}
			Console.WriteLine ("{0:HH:mm:ss.fff} {1} http://{2}{3} -> {4} {5}", DateTime.Now, context.Request.HttpMethod, context.Request.Url.Host,
				context.Request.Url.AbsolutePath, response.StatusCode, text.Length > 160 ? text.Substring (0, 160) + "..." : text);
			response.Close ();
		}
	}
}
