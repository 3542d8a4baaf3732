// Stand-in for the macOS AppKit framework: NSImageRep and NSBitmapImageRep, holding only the members this program calls.
// A bitmap keeps its pixel size; its file forms are blank images of that size.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSImageRep", true)]
	public class NSImageRep : NSObject
	{
	}

	[Register ("NSBitmapImageRep", true)]
	public class NSBitmapImageRep : NSImageRep
	{
		internal NSBitmapImageRep (NSImage image)
		{
			PixelsWide = (nint) image.PixelSize.Width;
			PixelsHigh = (nint) image.PixelSize.Height;
		}

		public NSBitmapImageRep (CGImage cgImage)
		{
			PixelsWide = cgImage.Width;
			PixelsHigh = cgImage.Height;
		}

		public virtual nint PixelsWide { get; }
		public virtual nint PixelsHigh { get; }

		public virtual NSData RepresentationUsingTypeProperties (NSBitmapImageFileType storageType, NSDictionary properties)
		{
			var bytes = storageType == NSBitmapImageFileType.Tiff ? ImageFile.BlankTiff ((int) PixelsWide, (int) PixelsHigh) : ImageFile.BlankPng ((int) PixelsWide, (int) PixelsHigh);
			return NSData.FromArray (bytes);
		}
	}
}
