// Stand-in for the macOS AudioToolbox framework: AudioConverter and the encoder list, holding only the members this program calls.
// No codec is present: the encoder list is empty and no converter is made.
using System;

namespace AudioToolbox
{
	public enum AudioCodecManufacturer : uint
	{
		AppleSoftware = 0x6170706c, // 'appl'
	}

	public struct AudioClassDescription
	{
		public AudioCodecManufacturer Manufacturer;
	}

	public static class AudioFormatAvailability
	{
		public static AudioClassDescription [] GetEncoders (AudioFormatType format) => Array.Empty<AudioClassDescription> ();
	}

	public class AudioConverter : IDisposable
	{
		AudioConverter () { }

		public uint EncodeBitRate { get; set; }

		// Null: no converter between these formats is available.
		public static AudioConverter Create (AudioStreamBasicDescription sourceFormat, AudioStreamBasicDescription destinationFormat, AudioClassDescription [] descriptions) => null;

		public void Dispose () { }
	}
}
