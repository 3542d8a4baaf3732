// Stand-in for the macOS AVFoundation framework: AudioSettings, AVVideoSettingsUncompressed, AVVideo keys, holding only the members this program calls.
// Settings keep their values; the video settings give them as a dictionary under AVFoundation's key names.
using System.Collections.Generic;
using AudioToolbox;
using CoreVideo;
using Foundation;

namespace AVFoundation
{
	public enum AVAudioQuality : long
	{
		High = 0x60,
	}

	public enum AVVideoScalingMode
	{
		Fit,
	}

	public static class AVVideo
	{
		public static readonly NSString CodecKey = new NSString ("AVVideoCodecKey");
		public static readonly NSString WidthKey = new NSString ("AVVideoWidthKey");
		public static readonly NSString HeightKey = new NSString ("AVVideoHeightKey");
		public static readonly NSString CodecH264 = new NSString ("avc1");
	}

	public class AudioSettings
	{
		public AudioSettings () { }

		public AudioSettings (NSDictionary dictionary) { }

		public AudioFormatType? Format { get; set; }
		public double? SampleRate { get; set; }
		public int? NumberChannels { get; set; }
		public AVAudioQuality? AudioQuality { get; set; }
	}

	public class AVVideoSettingsUncompressed
	{
		public nint? Width { get; set; }
		public nint? Height { get; set; }
		public AVVideoScalingMode? ScalingMode { get; set; }
		public CVPixelFormatType? PixelFormatType { get; set; }

		public NSDictionary Dictionary {
			get {
				var keys = new List<NSObject> ();
				var values = new List<NSObject> ();
				if (Width.HasValue) {
					keys.Add (AVVideo.WidthKey);
					values.Add (NSNumber.FromInt32 ((int) Width.Value));
				}
				if (Height.HasValue) {
					keys.Add (AVVideo.HeightKey);
					values.Add (NSNumber.FromInt32 ((int) Height.Value));
				}
				if (ScalingMode.HasValue) {
					keys.Add (new NSString ("AVVideoScalingModeKey"));
					values.Add (new NSString ("AVVideoScalingMode" + ScalingMode.Value));
				}
				if (PixelFormatType.HasValue) {
					keys.Add (new NSString ("PixelFormatType"));
					values.Add (NSNumber.FromInt32 ((int) PixelFormatType.Value));
				}
				return NSDictionary.FromObjectsAndKeys (values.ToArray (), keys.ToArray ());
			}
		}
	}
}
