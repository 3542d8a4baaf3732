// Stand-in for the macOS AVFoundation framework: AVAssetWriter, its input and pixel-buffer adaptor, AVFileType, holding only the members this program calls.
// Video encoding is not rebuilt: a writer cannot start writing (StartWriting returns false),
// so its inputs never ask for media data and no file is written.
using System;
using CoreMedia;
using CoreVideo;
using Foundation;

namespace AVFoundation
{
	public static class AVFileType
	{
		public static readonly NSString Mpeg4 = new NSString ("public.mpeg-4");
	}

	public class AVAssetWriter : NSObject
	{
		AVAssetWriter () { }

		public static AVAssetWriter FromUrl (NSUrl outputUrl, string outputFileType, out NSError error)
		{
			if (outputUrl == null)
				throw new ArgumentNullException (nameof (outputUrl));
			error = null;
			return new AVAssetWriter ();
		}

		public void AddInput (AVAssetWriterInput input)
		{
			if (input == null)
				throw new ArgumentNullException (nameof (input));
		}

		public bool StartWriting () => false;

		public void StartSessionAtSourceTime (CMTime startTime) { }

		public bool FinishWriting () => false;
	}

	public class AVAssetWriterInput : NSObject
	{
		public AVAssetWriterInput (string mediaType, AudioSettings outputSettings) { }

		public bool ExpectsMediaDataInRealTime { get; set; }
		public bool ReadyForMoreMediaData => false;

		public void MarkAsFinished () { }
	}

	public class AVAssetWriterInputPixelBufferAdaptor : NSObject
	{
		AVAssetWriterInputPixelBufferAdaptor (AVAssetWriterInput input, CVPixelBufferAttributes attributes)
		{
			AssetWriterInput = input;
		}

		public AVAssetWriterInput AssetWriterInput { get; }

		public static AVAssetWriterInputPixelBufferAdaptor FromInput (AVAssetWriterInput input, CVPixelBufferAttributes attributes)
		{
			if (input == null)
				throw new ArgumentNullException (nameof (input));
			return new AVAssetWriterInputPixelBufferAdaptor (input, attributes);
		}

		public bool AppendPixelBufferWithPresentationTime (CVPixelBuffer pixelBuffer, CMTime presentationTime) => false;
	}
}
