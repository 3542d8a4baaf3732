// Stand-in of the product's cloud service (*.devicehub.example): analytics and telemetry, accepted and counted (the
// calls are logged in analytics.log of the data folder), and the load balancers of the push channel: they name the push
// WebSocket of this server (ws://localhost:<port>/sub) and the address messages to phones are posted to.
using Newtonsoft.Json.Linq;

namespace Cloud
{
	static class Stats
	{
		internal static void Register (CloudServer server)
		{
			// The action log is accepted with the body "1", every other log with code 1.
			server.Route ("console.devicehub.example", "/api/json/events", call => count (call, "1"));
			foreach (var path in new [] { "/api/json/qrcode_logs", "/api/json/start_logs", "/api/json/appmsg_logs", "/api/json/push_logs", "/api/json/phone_op_logs" })
				server.Route ("stat.devicehub.example", path, call => count (call, Accounts.Reply (1, "")));
			foreach (var path in new [] { "/stat/api/json/console_logs", "/stat/api/gzip/stream_logs", "/stat/api/json/control_logs" })
				server.Route ("cast.devicehub.example", path, call => count (call, Accounts.Reply (1, "")));
			server.Route ("console.devicehub.example", "/api/json/push_logs", call => count (call, Accounts.Reply (1, "")));

			server.Route ("push.devicehub.example", "/debug.php", call => new JObject { ["code"] = 1, ["push_wss_sub_url"] = call.State.WebSocketUrl });
			server.Route ("console.devicehub.example", "/debug.php", call => new JObject { ["code"] = 1, ["push_pub_url"] = "http://push.devicehub.example" });
			// A message posted to a phone is recorded; no phone subscribes here (subCount 0).
			server.Route ("push.devicehub.example", "/push", call => count (call, new JObject { ["ret"] = 0, ["subCount"] = 0 }));
		}

		static object count (Call call, object reply)
		{
			call.State.Count (call.Host + call.Path, call.Body.Length);
			return reply;
		}
	}
}
