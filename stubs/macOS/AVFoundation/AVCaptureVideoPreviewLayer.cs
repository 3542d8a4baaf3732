// Stand-in for the macOS AVFoundation framework: AVCaptureVideoPreviewLayer, holding only the members this program calls.
// The layer keeps its session; nothing is shown.
using CoreAnimation;

namespace AVFoundation
{
	public class AVCaptureVideoPreviewLayer : CALayer
	{
		AVCaptureVideoPreviewLayer (AVCaptureSession session)
		{
			Session = session;
		}

		internal AVCaptureSession Session { get; }

		public static AVCaptureVideoPreviewLayer FromSession (AVCaptureSession session) => new AVCaptureVideoPreviewLayer (session);
	}
}
