// Stand-in for the macOS Foundation framework: NSUrlAuthenticationChallenge, NSUrlProtectionSpace and NSUrlCredential, holding only the members this program calls.
namespace Foundation
{
	public class NSUrlProtectionSpace : NSObject
	{
		public static readonly NSString AuthenticationMethodServerTrust = new NSString ("NSURLAuthenticationMethodServerTrust");

		public string Host { get; internal set; }
		public string AuthenticationMethod { get; internal set; }
	}

	public class NSUrlAuthenticationChallenge : NSObject
	{
		public NSUrlProtectionSpace ProtectionSpace { get; internal set; }
	}

	public class NSUrlCredential : NSObject
	{
	}
}
