// Stand-in for the macOS Foundation framework: NSUrlAuthenticationChallenge, NSUrlProtectionSpace and NSUrlCredential, holding only the members this program calls.
using Security;

namespace Foundation
{
	public class NSUrlProtectionSpace : NSObject
	{
		public static readonly NSString AuthenticationMethodServerTrust = new NSString ("NSURLAuthenticationMethodServerTrust");

		public string AuthenticationMethod { get; internal set; }
		public SecTrust ServerSecTrust { get; internal set; }
	}

	public class NSUrlAuthenticationChallenge : NSObject
	{
		public NSUrlProtectionSpace ProtectionSpace { get; internal set; }
	}

	public class NSUrlCredential : NSObject
	{
		NSUrlCredential () { }

		public static NSUrlCredential FromTrust (SecTrust trust) => new NSUrlCredential ();
	}
}
