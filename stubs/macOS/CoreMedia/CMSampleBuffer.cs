// Stand-in for the macOS CoreMedia framework: CMSampleBuffer, CMAudioFormatDescription, holding only the members this program calls.
// No capture device delivers buffers here.
using System;
using AudioToolbox;

namespace CoreMedia
{
	public class CMAudioFormatDescription
	{
		internal CMAudioFormatDescription (AudioStreamBasicDescription? description)
		{
			AudioStreamBasicDescription = description;
		}

		public AudioStreamBasicDescription? AudioStreamBasicDescription { get; }
	}

	public class CMSampleBuffer : IDisposable
	{
		public IntPtr Handle { get; private set; }

		// A buffer that was not made from audio has no audio format.
		public CMAudioFormatDescription GetAudioFormatDescription () => null;

		public void Dispose ()
		{
			Handle = IntPtr.Zero;
		}
	}
}
