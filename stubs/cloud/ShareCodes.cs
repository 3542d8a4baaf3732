// Stand-in of the product's cloud service (*.devicehub.example): the share code a Mac shows, the check of a typed code
// before this Mac shares its screen to it, and the signalling/TURN settings of a WebRTC cast. The device pipes these
// answers name (ws://localhost:<port>/data) belong to the relay, which checks the codes, tokens and cast keys kept here.
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace Cloud
{
	static class ShareCodes
	{
		const string Uct = "uct.devicehub.example";

		internal static void Register (CloudServer server)
		{
			server.Route (Uct, "/20_12_30/referral/get_share_code", issue);
			server.Route (Uct, "/20_12_30/referral/check_share_code_exsits", check);
			server.Route ("api.devicehub.example", "/address/request", turn);
		}

		static JObject forwardUrl (CloudState state) => new JObject {
			["ws"] = state.WebSocketUrl,
			["wss"] = state.WebSocketUrl,
			["https"] = "http://127.0.0.1:" + state.Port,
		};

		// The Mac names itself by its unique id; it keeps its code until it asks for a fresh one (force_refresh).
		static object issue (Call call)
		{
			var q = call.Q (Common.Get_Persion_Key) as JObject;
			if (q == null || string.IsNullOrEmpty ((string) q ["unique_id"]))
				return new Sealed (Accounts.Reply (-2, "parameters missing"), Common.Get_Persion_Key);
			var code = call.State.IssueShareCode ((string) q ["unique_id"], (bool?) q ["force_refresh"] ?? false);
			return new Sealed (Accounts.Reply (1, "", new JObject {
				["code"] = code.Code,
				["token"] = code.Token,
				["forward_url"] = forwardUrl (call.State),
			}), Common.Get_Persion_Key);
		}

		// A typed code that no Mac shows is refused with -3 (wrong code), one whose Mac has no source pipe on the relay with
		// -1 (offline); a code online gives the node a cast key and a token.
		static object check (Call call)
		{
			var q = call.Q (Common.Get_Persion_Key) as JObject;
			if (q == null || q ["code"] == null)
				return new Sealed (Accounts.Reply (-2, "parameters missing"), Common.Get_Persion_Key);
			if (!call.State.ShareCodes.TryGetValue ((string) q ["code"], out var code))
				return new Sealed (Accounts.Reply (-3, "no Mac shows this code"), Common.Get_Persion_Key);
			if (!call.State.Sources.ContainsKey (code.Code))
				return new Sealed (Accounts.Reply (-1, "the Mac that shows this code is offline"), Common.Get_Persion_Key);
			var node = new NodeCast { RsKey = CloudState.NewId (), Token = CloudState.NewId (), Code = code.Code };
			call.State.NodeCasts [node.RsKey] = node;
			return new Sealed (Accounts.Reply (1, "", new JObject {
				["token"] = node.Token,
				["cast_key"] = node.RsKey,
				["unique_id"] = code.SourceUniqueId,
				["forward_url"] = forwardUrl (call.State),
			}), Common.Get_Persion_Key);
		}

		// Credentials of this cast alone for the signalling broker and the TURN server of this machine.
		static object turn (Call call)
		{
			JObject login (string client) => new JObject { ["username"] = CloudState.NewId (), ["password"] = CloudState.NewId (), ["client"] = client };
			var q = call.Q (Common.Get_Persion_Key) as JObject;
			return new Sealed (Accounts.Reply (1, "", new JObject {
				["signal"] = new JObject {
					["tcp"] = "tcp://127.0.0.1:1883",
					["node"] = login ((string) q?["target_device_id"] ?? CloudState.NewId ()),
					["source"] = login ((string) q?["device_id"] ?? CloudState.NewId ()),
				},
				["turn"] = new JObject {
					["username"] = CloudState.NewId (),
					["password"] = CloudState.NewId (),
					["uris"] = new JArray ("turn:127.0.0.1:3478"),
				},
			}), Common.Get_Persion_Key);
		}
	}
}
