// Stand-in for the macOS AVFoundation framework: AVCaptureVideoPreviewLayer, holding only the members this program calls.
// Nothing is shown.
using CoreAnimation;

namespace AVFoundation
{
	public class AVCaptureVideoPreviewLayer : CALayer
	{
		AVCaptureVideoPreviewLayer () { }

		public static AVCaptureVideoPreviewLayer FromSession (AVCaptureSession session) => new AVCaptureVideoPreviewLayer ();
	}
}
