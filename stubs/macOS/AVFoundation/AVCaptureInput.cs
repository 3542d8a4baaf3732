// Stand-in for the macOS AVFoundation framework: AVCaptureInput, AVCaptureDeviceInput, holding only the members this program calls.
using System;
using Foundation;

namespace AVFoundation
{
	public class AVCaptureInput : NSObject
	{
	}

	public class AVCaptureDeviceInput : AVCaptureInput
	{
		public AVCaptureDeviceInput (AVCaptureDevice device, out NSError error)
		{
			Device = device ?? throw new ArgumentNullException (nameof (device));
			error = null;
		}

		public AVCaptureDevice Device { get; }

		public static AVCaptureDeviceInput FromDevice (AVCaptureDevice device) => new AVCaptureDeviceInput (device, out _);
	}
}
