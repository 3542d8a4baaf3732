// Stand-in for the macOS AVFoundation framework: AVAudioPlayer, AVStatusEventArgs, holding only the members this program calls.
// This Mac has no sound output: a player opens a file that exists, keeps its volume, and Play returns
// false as the real player does when it cannot start; nothing is heard and FinishedPlaying never comes.
using System;
using System.IO;
using Foundation;

namespace AVFoundation
{
	public class AVStatusEventArgs : EventArgs
	{
	}

	public class AVAudioPlayer : NSObject
	{
		AVAudioPlayer () { }

		public float Volume { get; set; } = 1.0f;

#pragma warning disable CS0067 // never raised: nothing plays
		public event EventHandler<AVStatusEventArgs> FinishedPlaying;
#pragma warning restore CS0067

		// Null for a file that cannot be read, as the real player gives.
		public static AVAudioPlayer FromUrl (NSUrl url)
		{
			var path = url?.Path;
			if (string.IsNullOrEmpty (path) || !File.Exists (path))
				return null;
			return new AVAudioPlayer ();
		}

		public bool Play () => false;

		public void Stop () { }
	}
}
