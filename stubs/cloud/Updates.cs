// Stand-in of the product's cloud service (*.devicehub.example): the update check against the releases it holds
// (releases.json and their files), the remote PC configuration (config sets in configs.json) and the HTML resource
// pack (the file "garrovik" in its data folder, when there is one). Files are served from the data folder.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace Cloud
{
	static class Updates
	{
		const string Api = "api.devicehub.example", Pack = "garrovik";

		internal static void Register (CloudServer server)
		{
			server.Route (Api, "/zsupgrade/checkupdate/pc", checkUpdate);
			server.Route (Api, "/zsupgrade", htmlPack);
			server.Route (Api, "*", download);
			server.Route (Api, "/info/deviceconfig", config);
		}

		static string downloadUrl (string file) => "http://" + Api + "/zsupgrade/download/" + file;

		static string md5 (CloudState state, string file) => CloudState.Md5 (File.ReadAllBytes (state.FilePath (file)));

		// The newest release, when its inner version is above the one the program sends; else code 0 (up to date).
		static object checkUpdate (Call call)
		{
			int.TryParse (call.Query ["version"], out var version);
			var newest = call.State.Releases.Where (r => File.Exists (call.State.FilePath (r.File))).OrderBy (r => r.InnerVer).LastOrDefault ();
			if (newest == null || newest.InnerVer <= version)
				return Accounts.Reply (0, "up to date");
			return Accounts.Reply (1, "", new JObject {
				["app_ver"] = newest.AppVer,
				["inner_ver"] = newest.InnerVer,
				["can_ignore"] = newest.CanIgnore,
				["force_update"] = newest.ForceUpdate,
				["md5"] = md5 (call.State, newest.File),
				["url_download"] = downloadUrl (newest.File),
				["url_updatelog"] = "",
				["url_navigate"] = "",
			});
		}

		static object htmlPack (Call call)
		{
			if (!File.Exists (call.State.FilePath (Pack)))
				return Accounts.Reply (0, "no HTML pack on this server");
			return Accounts.Reply (1, "", new JObject { ["hash"] = md5 (call.State, Pack), ["url"] = downloadUrl (Pack) });
		}

		// Only the pack and the files of releases are served, each under /zsupgrade/download/<its name>.
		static object download (Call call)
		{
			var file = Path.GetFileName (call.Path);
			if (call.Path != "/zsupgrade/download/" + file || file != Pack && !call.State.Releases.Any (r => r.File == file) || !File.Exists (call.State.FilePath (file)))
				return null;
			return File.ReadAllBytes (call.State.FilePath (file));
		}

		// The config set named by the key in q; the first the program asks (cast_pcconfig_key) names the set of its version.
		static object config (Call call)
		{
			var key = (string) call.Q (Common.Get_Persion_Key)?["key"];
			var set = key == null ? null : call.State.Configs [key];
			return new Sealed (set == null ? Accounts.Reply (0, "no such config set") : Accounts.Reply (1, "", set), Common.Get_Persion_Key);
		}
	}
}
