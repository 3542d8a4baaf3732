// Stand-in for the macOS Foundation framework: NSUrlResponse and NSHttpUrlResponse (status, headers of a reply), holding only the members this program calls.
using System;

namespace Foundation
{
	public class NSUrlResponse : NSObject
	{
		public NSUrlResponse () { ExpectedContentLength = -1; }

		internal NSUrlResponse (NSUrl url, string mimeType, long expectedContentLength, string textEncodingName)
		{
			Url = url;
			MimeType = mimeType;
			ExpectedContentLength = expectedContentLength;
			TextEncodingName = textEncodingName;
		}

		public virtual NSUrl Url { get; }
		public virtual string MimeType { get; }
		public virtual long ExpectedContentLength { get; }
		public virtual string TextEncodingName { get; }
	}

	public class NSHttpUrlResponse : NSUrlResponse
	{
		internal NSHttpUrlResponse (NSUrl url, nint statusCode, NSDictionary headers, string mimeType, long expectedContentLength, string textEncodingName)
			: base (url, mimeType, expectedContentLength, textEncodingName)
		{
			StatusCode = statusCode;
			AllHeaderFields = headers;
		}

		public virtual nint StatusCode { get; }
		public virtual NSDictionary AllHeaderFields { get; }
	}
}
