// Stand-in of the product's cloud service (*.devicehub.example): feedback. A report gets an id and is kept in the data
// folder (feedback/<id>.json); pictures and logs upload in parts as to S3: an upload token, a signature per part, the
// parts (ETag = quoted MD5 of the bytes), then the completion, which joins the parts into uploads/<key> and attaches the
// file to its report; pictures are attached by the bind call that follows the report.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace Cloud
{
	static class Feedback
	{
		const string Files = "filemanager.devicehub.example";

		static readonly byte [] userKey = Encoding.UTF8.GetBytes (Common.GET_USER_INFO_KEY);

		internal static void Register (CloudServer server)
		{
			server.Route ("api.devicehub.example", "/feedback", report);
			server.Route (Files, "/api/feedbacktoken", uploadToken);
			server.Route (Files, "/api/feedbacktoken/partauth", partSignature);
			server.Route ("s3.devicehub.example", "*", part);
			server.Route (Files, "/api/feedbacktoken/completepart", complete);
			server.Route (Files, "/api/bindfeedback", bind);
		}

		static object report (Call call)
		{
			if (!(call.Q (Common.Get_Persion_Key) is JObject q))
				return Accounts.Reply (-2, "parameters missing");
			return Accounts.Reply (1, "", new JObject { ["feedbackid"] = call.State.AddReport (q) });
		}

		static object uploadToken (Call call)
		{
			if (!(call.Q (userKey) is JObject q))
				return Accounts.Reply (-2, "parameters missing");
			var upload = new Upload {
				Bucket = "feedback",
				Key = CloudState.NewId () + "-" + Path.GetFileName ((string) q ["filename"] ?? "file"),
				UploadId = CloudState.NewId (),
				FeedbackId = (int?) q ["feedback_id"] ?? 0,
			};
			call.State.Uploads [upload.UploadId] = upload;
			var xml = new XDocument (new XDeclaration ("1.0", "UTF-8", null), new XElement ("InitiateMultipartUploadResult",
				new XElement ("Bucket", upload.Bucket), new XElement ("Key", upload.Key), new XElement ("UploadId", upload.UploadId)));
			return new Sealed (new JObject {
				["cloud"] = "a",
				["data"] = new JObject (),
				["multipart_data"] = Convert.ToBase64String (Encoding.UTF8.GetBytes (xml.Declaration + xml.ToString (SaveOptions.DisableFormatting))),
			}, userKey);
		}

		static Upload upload (Call call, string name) => call.State.Uploads.TryGetValue (call.Query [name] ?? "", out var u) ? u : null;

		// The headers the part's PUT must carry; the signature binds the part number to the SHA-256 of its bytes.
		static object partSignature (Call call)
		{
			var u = upload (call, "upload_id");
			if (u == null || call.Query ["key"] != u.Key || !int.TryParse (call.Query ["part_number"], out var n))
				return null;
			var sha = call.Query ["sha256"];
			var signature = Convert.ToHexString (HMACSHA256.HashData (Encoding.UTF8.GetBytes (u.UploadId), Encoding.UTF8.GetBytes (n + ":" + sha))).ToLowerInvariant ();
			u.Signatures [n] = "AWS4-HMAC-SHA256 Credential=" + u.Bucket + ", Signature=" + signature;
			var now = DateTime.UtcNow;
			return new JObject {
				["Authorization"] = u.Signatures [n],
				["Date"] = now.ToString ("r"),
				["x-amz-content-sha256"] = sha,
				["x-amz-date"] = now.ToString ("yyyyMMdd'T'HHmmss'Z'"),
			};
		}

		// PUT /<bucket>/<key>?partNumber=<n>&uploadId=<id>, signed as partauth said and with the bytes it was signed for.
		static object part (Call call)
		{
			var u = upload (call, "uploadId");
			var request = call.Context.Request;
			if (u == null || request.HttpMethod != "PUT" || call.Path != "/" + u.Bucket + "/" + u.Key || !int.TryParse (call.Query ["partNumber"], out var n))
				return null;
			if (!u.Signatures.TryGetValue (n, out var signature) || request.Headers ["Authorization"] != signature
				|| request.Headers ["x-amz-content-sha256"] != Convert.ToHexString (SHA256.HashData (call.Body)).ToLowerInvariant ()) {
				call.Context.Response.StatusCode = 403;
				return "SignatureDoesNotMatch";
			}
			var etag = "\"" + CloudState.Md5 (call.Body) + "\"";
			u.Parts [etag] = call.Body;
			call.Context.Response.AddHeader ("ETag", etag);
			return "";
		}

		// <CompleteMultipartUpload><Part><PartNumber>1</PartNumber><ETag>…</ETag></Part>…</CompleteMultipartUpload>
		static object complete (Call call)
		{
			var u = upload (call, "upload_id");
			if (u == null || call.Query ["key"] != u.Key)
				return Accounts.Reply (-2, "no such upload");
			var etags = XDocument.Parse (call.Text).Root.Elements ("Part").OrderBy (p => (int) p.Element ("PartNumber")).Select (p => (string) p.Element ("ETag")).ToList ();
			if (etags.Count == 0 || etags.Any (e => !u.Parts.ContainsKey (e)))
				return Accounts.Reply (-2, "parts missing");
			var file = call.State.FilePath (Path.Combine ("uploads", u.Key));
			Directory.CreateDirectory (Path.GetDirectoryName (file));
			File.WriteAllBytes (file, etags.SelectMany (e => u.Parts [e]).ToArray ());
			call.State.Uploads.TryRemove (u.UploadId, out _);
			if (u.FeedbackId != 0)
				call.State.AttachToReport (u.FeedbackId, u.Key);
			return Accounts.Reply (1, "");
		}

		// q: [{"key":<uploaded file>,"feedback_id":<report>},…]
		static object bind (Call call)
		{
			if (!(call.Q (userKey) is JArray list))
				return Accounts.Reply (-2, "parameters missing");
			foreach (var item in list)
				if (!File.Exists (call.State.FilePath (Path.Combine ("uploads", Path.GetFileName ((string) item ["key"] ?? "")))) || !call.State.AttachToReport ((int) item ["feedback_id"], (string) item ["key"]))
					return Accounts.Reply (-2, "no such file or report");
			return Accounts.Reply (1, "");
		}
	}
}
