// Stand-in for the macOS AVFoundation framework: AVCaptureDevice, holding only the members this program calls.
// This Mac has no camera and no microphone: no device is found, and access stays "not determined":
// a request for it is answered "not granted" on another thread, as the real answer comes.
using System.Threading.Tasks;
using Foundation;

namespace AVFoundation
{
	public class AVCaptureDevice : NSObject
	{
		AVCaptureDevice () { }

		public string UniqueID { get; }
		public AVCaptureDeviceInputSource ActiveInputSource { get; }

		public static AVCaptureDevice DefaultDeviceWithMediaType (string mediaType) => null;
		public static AVCaptureDevice GetDefaultDevice (AVMediaTypes mediaType) => null;
		public static AVCaptureDevice DeviceWithUniqueID (string deviceUniqueID) => null;

		public static AVAuthorizationStatus GetAuthorizationStatus (AVAuthorizationMediaType mediaType) => AVAuthorizationStatus.NotDetermined;
		public static AVAuthorizationStatus GetAuthorizationStatus (NSString avMediaTypeToken) => AVAuthorizationStatus.NotDetermined;

		public static void RequestAccessForMediaType (NSString avMediaTypeToken, AVRequestAccessStatus completion)
		{
			if (completion != null)
				Task.Run (() => completion (false));
		}
	}

	public class AVCaptureDeviceInputSource : NSObject
	{
		AVCaptureDeviceInputSource () { }
	}
}
