// Stand-in for the macOS Foundation framework: NSError (domain, code, user info), holding only the members this program calls.
using System;
using System.IO;

namespace Foundation
{
	public class NSError : NSObject
	{
		internal const string NSUrlErrorDomain = "NSURLErrorDomain";
		internal const string CocoaErrorDomain = "NSCocoaErrorDomain";

		public NSError (NSString domain, nint code) : this (domain, code, null) { }

		public NSError (NSString domain, nint code, NSDictionary userInfo)
		{
			Domain = domain?.ToString () ?? throw new ArgumentNullException (nameof (domain));
			Code = code;
			UserInfo = userInfo ?? new NSDictionary ();
		}

		internal static NSError Make (string domain, nint code, string description)
		{
			var info = new NSMutableDictionary ();
			if (description != null)
				info.Add (new NSString ("NSLocalizedDescription"), new NSString (description));
			return new NSError (new NSString (domain), code, info);
		}

		internal static NSError FromException (Exception ex)
		{
			nint code = ex is FileNotFoundException || ex is DirectoryNotFoundException ? 4 : ex is UnauthorizedAccessException ? 513 : 512;
			return Make (CocoaErrorDomain, code, ex.Message);
		}

		public string Domain { get; }
		public nint Code { get; }
		public NSDictionary UserInfo { get; }

		public string LocalizedDescription {
			get {
				var d = UserInfo? ["NSLocalizedDescription"];
				return d != null ? d.ToString () : $"The operation couldn’t be completed. ({Domain} error {Code}.)";
			}
		}

		public override string Description => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
	}
}
