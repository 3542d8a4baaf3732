// Stand-in for the macOS AudioToolbox framework: AudioStreamBasicDescription and the format enums, holding only the members this program calls.
using System;

namespace AudioToolbox
{
	public enum AudioFormatType : uint
	{
		LinearPCM = 0x6c70636d, // 'lpcm'
		MPEG4AAC = 0x61616320, // 'aac '
	}

	[Flags]
	public enum AudioFormatFlags : uint
	{
	}

	public enum MPEG4ObjectID
	{
		AacLc = 2,
	}

	public struct AudioStreamBasicDescription
	{
		public double SampleRate;
		public AudioFormatType Format;
		public AudioFormatFlags FormatFlags;
		public int BytesPerPacket;
		public int FramesPerPacket;
		public int BytesPerFrame;
		public int ChannelsPerFrame;
		public int BitsPerChannel;

		// Fills what the format fixes: AAC packs 1024 frames a packet of no fixed size; linear PCM
		// takes 16-bit samples, one frame a packet. Returns an AudioFormatError: 0 when done,
		// 'fmt?' (1718449215) for another format.
		public static int GetFormatInfo (ref AudioStreamBasicDescription format)
		{
			switch (format.Format) {
			case AudioFormatType.MPEG4AAC:
				format.FramesPerPacket = 1024;
				format.BytesPerPacket = 0;
				format.BytesPerFrame = 0;
				format.BitsPerChannel = 0;
				return 0;
			case AudioFormatType.LinearPCM:
				if (format.BitsPerChannel == 0)
					format.BitsPerChannel = 16;
				format.FramesPerPacket = 1;
				format.BytesPerFrame = format.BitsPerChannel / 8 * format.ChannelsPerFrame;
				format.BytesPerPacket = format.BytesPerFrame;
				return 0;
			default:
				return 1718449215;
			}
		}
	}
}
