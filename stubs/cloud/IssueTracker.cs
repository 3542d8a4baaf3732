// Stand-in of the issue tracker the developer menu's "Upload Log" posts to (jira.example:8090): the one call the program
// makes, an attachment added to an issue (POST /rest/api/2/issue/<key>/attachments, multipart/form-data with a part
// "file"). The file is kept in the data folder (jira/<key>/<file name>) and the reply lists the issue's attachments there.
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Cloud
{
	static class IssueTracker
	{
		internal static void Register (CloudServer server)
		{
			server.Route ("jira.example", "*", attach);
		}

		// An issue key is a project key and a number (GV-17); another path is no issue here (404), a form without a file
		// part is refused (400).
		static object attach (Call call)
		{
			var match = Regex.Match (call.Path, "^/rest/api/2/issue/([A-Z][A-Z0-9]*-[0-9]+)/attachments$");
			var boundary = Regex.Match (call.Context.Request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups [1].Value;
			if (!match.Success || call.Context.Request.HttpMethod != "POST" || boundary == "")
				return null;
			// Latin-1 keeps one character per byte, so the file's bytes are cut out where its text is.
			var body = Encoding.Latin1.GetString (call.Body);
			var part = body.Split ("--" + boundary).FirstOrDefault (p => p.Contains ("name=\"file\""));
			var name = part == null ? null : Regex.Match (part, "filename=\"([^\"]+)\"").Groups [1].Value;
			if (string.IsNullOrEmpty (name)) {
				call.Context.Response.StatusCode = 400;
				return new JObject { ["errorMessages"] = new JArray ("no file part") };
			}
			var start = part.IndexOf ("\r\n\r\n") + 4;
			var folder = Directory.CreateDirectory (call.State.FilePath (Path.Combine ("jira", match.Groups [1].Value))).FullName;
			File.WriteAllBytes (Path.Combine (folder, Path.GetFileName (name)), Encoding.Latin1.GetBytes (part.Substring (start, part.Length - start - 2)));
			return new JArray (new DirectoryInfo (folder).GetFiles ().OrderBy (f => f.Name).Select (f => new JObject {
				["filename"] = f.Name,
				["size"] = f.Length,
				["self"] = "http://jira.example:8090/rest/api/2/attachment/" + match.Groups [1].Value + "/" + f.Name,
			}));
		}
	}
}
