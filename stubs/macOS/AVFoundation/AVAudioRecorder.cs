// Stand-in for the macOS AVFoundation framework: AVAudioRecorder, holding only the members this program calls.
// This Mac has no microphone: a recorder is made for its file and settings, but it cannot prepare or
// record (both return false) and writes no file.
using System;
using Foundation;

namespace AVFoundation
{
	public class AVAudioRecorder : NSObject
	{
		AVAudioRecorder () { }

		public static AVAudioRecorder Create (NSUrl url, AudioSettings settings, out NSError error)
		{
			if (url == null)
				throw new ArgumentNullException (nameof (url));
			error = null;
			return new AVAudioRecorder ();
		}

		public bool PrepareToRecord () => false;
		public bool Record () => false;
		public void Pause () { }
		public void Stop () { }
	}
}
