// Stand-in for the macOS AVFoundation framework: AVCaptureDevice, holding only the members this program calls.
// This Mac has no camera. It has one built-in microphone only while GARROVIK_MICROPHONE names a file in the program's
// environment: the file holds the user's answer to the system's permission prompt, read at each look ("authorized" or
// "denied"; anything else leaves access "not determined", and a request waits until an answer is written).
// Without a device, access stays "not determined" and a request is answered "not granted".
// A request is answered on another thread, as the real answer comes.
using System;
using System.IO;
using System.Threading.Tasks;
using Foundation;

namespace AVFoundation
{
	public class AVCaptureDevice : NSObject
	{
		AVCaptureDevice () { }

		public string UniqueID { get; private set; }
		public AVCaptureDeviceInputSource ActiveInputSource { get; private set; }

		// The user's answer to the microphone prompt, from the file GARROVIK_MICROPHONE names; null without a microphone.
		static AVAuthorizationStatus? MicrophoneAnswer ()
		{
			var path = Environment.GetEnvironmentVariable ("GARROVIK_MICROPHONE");
			if (string.IsNullOrEmpty (path))
				return null;
			var answer = File.Exists (path) ? File.ReadAllText (path).Trim () : "";
			return answer == "authorized" ? AVAuthorizationStatus.Authorized : answer == "denied" ? AVAuthorizationStatus.Denied : AVAuthorizationStatus.NotDetermined;
		}

		static AVCaptureDevice Microphone ()
			=> MicrophoneAnswer () == null ? null : new AVCaptureDevice { UniqueID = "BuiltInMicrophoneDevice", ActiveInputSource = new AVCaptureDeviceInputSource () };

		public static AVCaptureDevice DefaultDeviceWithMediaType (string mediaType) => mediaType == AVMediaType.Audio ? Microphone () : null;
		public static AVCaptureDevice GetDefaultDevice (AVMediaTypes mediaType) => mediaType == AVMediaTypes.Audio ? Microphone () : null;
		public static AVCaptureDevice DeviceWithUniqueID (string deviceUniqueID) => null;

		public static AVAuthorizationStatus GetAuthorizationStatus (AVAuthorizationMediaType mediaType) => AVAuthorizationStatus.NotDetermined;
		public static AVAuthorizationStatus GetAuthorizationStatus (NSString avMediaTypeToken)
			=> avMediaTypeToken == AVMediaType.Audio ? MicrophoneAnswer () ?? AVAuthorizationStatus.NotDetermined : AVAuthorizationStatus.NotDetermined;

		public static void RequestAccessForMediaType (NSString avMediaTypeToken, AVRequestAccessStatus completion)
		{
			if (completion == null)
				return;
			Task.Run (async () => {
				var answer = avMediaTypeToken == AVMediaType.Audio ? MicrophoneAnswer () : null;
				while (answer == AVAuthorizationStatus.NotDetermined) {
					await Task.Delay (100);
					answer = MicrophoneAnswer ();
				}
				completion (answer == AVAuthorizationStatus.Authorized);
			});
		}
	}

	public class AVCaptureDeviceInputSource : NSObject
	{
		internal AVCaptureDeviceInputSource () { }
	}
}
