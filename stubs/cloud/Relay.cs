// Stand-in of the product's cloud service (*.devicehub.example): the device-pipe relay, the WebSocket
// ws://localhost:<port>/data that the share-code replies name. The Mac that shows a code (the source) connects with the
// code and the token issued with it; a device that casts to the code (a node: a phone, or a Mac sharing its screen)
// connects with the code and the cast key (rs_key) and token the code check issued. Frames go from a node to the source
// unchanged, and from the source to the node whose cast key they name (to all the code's nodes when they name none);
// heart-beats are answered, and the nodes are told when the source comes (ps 1) and goes (ps 0).
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud
{
	static class Relay
	{
		// The answer to a pipe's "h": it sends the next one after t seconds.
		const string heartbeat = "{\"ptype\":\"event\",\"body\":{\"command\":\"/forwardsvr/heartbeat/\",\"t\":10}}";

		internal static void Register (CloudServer server)
		{
			server.Route ("localhost", "/data", connect);
		}

		static object connect (Call call)
		{
			var state = call.State;
			var code = call.Query ["key"] ?? "";
			if (call.Query ["type"] == "source" && state.ShareCodes.TryGetValue (code, out var share) && share.Token == call.Query ["token"])
				return source (call, code);
			if (call.Query ["type"] == "node" && state.NodeCasts.TryGetValue (call.Query ["rs_key"] ?? "", out var cast) && cast.Token == call.Query ["token"] && cast.Code == code)
				return node (call, cast);
			call.Context.Response.StatusCode = 403;
			return "code, cast key or token unknown";
		}

		static string presence (int ps) => "{\"ptype\":\"event\",\"body\":{\"ps\":" + ps + "}}";

		static string rsKey (string frame)
		{
			try {
				return JObject.Parse (frame) ["rskey"]?.ToString ();
			} catch (JsonException) {
				return null;
			}
		}

		static void toNodes (CloudState state, string code, string rsKey, string frame)
		{
			foreach (var node in state.Nodes.Where (n => n.Value.Code == code && (string.IsNullOrEmpty (rsKey) || n.Value.RsKey == rsKey)))
				Push.Send (node.Key, frame);
		}

		// One source a code: a new one takes the old one's place.
		static async Task source (Call call, string code)
		{
			var state = call.State;
			var what = "/data source " + code;
			var socket = await Push.Accept (call, what);
			state.Sources.AddOrUpdate (code, socket, (_, old) => {
				old.Abort ();
				return socket;
			});
			toNodes (state, code, null, presence (1));
			try {
				for (string frame; (frame = await Push.Receive (socket)) != null;) {
					if (frame == "h") {
						Push.Send (socket, heartbeat);
					} else {
						Push.Log (what + " -> node", frame);
						toNodes (state, code, rsKey (frame), frame);
					}
				}
			} finally {
				if (state.Sources.TryRemove (new KeyValuePair<string, WebSocket> (code, socket)))
					toNodes (state, code, null, presence (0));
				socket.Dispose ();
				Push.Log (what, "closed");
			}
		}

		static async Task node (Call call, NodeCast cast)
		{
			var state = call.State;
			var what = "/data node " + cast.RsKey;
			var socket = await Push.Accept (call, what);
			state.Nodes [socket] = cast;
			Push.Send (socket, presence (state.Sources.ContainsKey (cast.Code) ? 1 : 0));
			try {
				for (string frame; (frame = await Push.Receive (socket)) != null;) {
					if (frame == "h") {
						Push.Send (socket, heartbeat);
					} else if (rsKey (frame) == cast.RsKey && state.Sources.TryGetValue (cast.Code, out var source)) {
						Push.Log (what + " -> source", frame);
						Push.Send (source, frame);
					}
				}
			} finally {
				state.Nodes.TryRemove (socket, out _);
				socket.Dispose ();
				Push.Log (what, "closed");
			}
		}
	}
}
