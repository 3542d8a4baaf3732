// Stand-in for the macOS Foundation framework: NSUrlRequest and NSMutableUrlRequest (URL, method, headers, body, timeout of an HTTP request), holding only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public enum NSUrlRequestCachePolicy : ulong
	{
		UseProtocolCachePolicy = 0,
		ReloadIgnoringLocalCacheData = 1,
		ReloadIgnoringCacheData = ReloadIgnoringLocalCacheData,
	}

	public class NSUrlRequest : NSObject
	{
		private protected readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>> ();

		public NSUrlRequest () : this (null) { }

		public NSUrlRequest (NSUrl url) : this (url, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60) { }

		public NSUrlRequest (NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
		{
			Url = url;
			CachePolicy = cachePolicy;
			TimeoutInterval = timeoutInterval;
			HttpMethod = "GET";
		}

		public virtual NSUrl Url { get; set; }
		public virtual string HttpMethod { get; set; }
		public virtual NSData Body { get; set; }
		public virtual double TimeoutInterval { get; set; }
		public virtual NSUrlRequestCachePolicy CachePolicy { get; set; }

		internal IReadOnlyList<KeyValuePair<string, string>> HeaderList => headers;

		public virtual NSDictionary Headers {
			get {
				var d = new NSMutableDictionary ();
				foreach (var h in headers)
					d.Add (new NSString (h.Key), new NSString (h.Value));
				return d;
			}
			set {
				headers.Clear ();
				if (value != null)
					foreach (var p in value)
						headers.Add (new KeyValuePair<string, string> (p.Key.ToString (), p.Value?.ToString () ?? ""));
			}
		}

		// Header names are case-insensitive.
		public string this [string key] {
			get => headers.FirstOrDefault (h => string.Equals (h.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
			set {
				headers.RemoveAll (h => string.Equals (h.Key, key, StringComparison.OrdinalIgnoreCase));
				if (value != null)
					headers.Add (new KeyValuePair<string, string> (key, value));
			}
		}
	}

	public class NSMutableUrlRequest : NSUrlRequest
	{
		public NSMutableUrlRequest () { }
		public NSMutableUrlRequest (NSUrl url) : base (url) { }
		public NSMutableUrlRequest (NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval) : base (url, cachePolicy, timeoutInterval) { }
	}
}
