// Stand-in for the macOS Foundation framework: NSUrlResponse and NSHttpUrlResponse (status and headers of a reply), holding only the members this program calls.
namespace Foundation
{
	public class NSUrlResponse : NSObject
	{
		public NSUrlResponse () { }
	}

	public class NSHttpUrlResponse : NSUrlResponse
	{
		internal NSHttpUrlResponse (nint statusCode, NSDictionary headers)
		{
			StatusCode = statusCode;
			AllHeaderFields = headers;
		}

		public virtual nint StatusCode { get; }
		public virtual NSDictionary AllHeaderFields { get; }
	}
}
