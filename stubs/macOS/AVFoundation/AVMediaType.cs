// Stand-in for the macOS AVFoundation framework: media types and authorization enums, holding only the members this program calls.
using Foundation;

namespace AVFoundation
{
	public static class AVMediaType
	{
		public static readonly NSString Video = new NSString ("vide");
		public static readonly NSString Audio = new NSString ("soun");
	}

	public enum AVMediaTypes
	{
		Audio = 1,
	}

	public enum AVAuthorizationMediaType
	{
		Video,
	}

	public enum AVAuthorizationStatus : long
	{
		NotDetermined = 0,
		Restricted = 1,
		Denied = 2,
		Authorized = 3,
	}

	public delegate void AVRequestAccessStatus (bool accessGranted);
}
