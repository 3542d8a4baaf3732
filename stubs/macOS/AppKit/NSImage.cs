// Stand-in for the macOS AppKit framework: NSImage, holding only the members this program calls.
// An image keeps its size (read from an image file's header); pixels are not drawn.
using System;
using System.IO;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSImage", true)]
	public class NSImage : NSObject
	{
		NSImageRep [] representations;

		public NSImage () { }
		public NSImage (CGSize aSize) { Size = aSize; }

		// As on macOS, a file or data that is no image fails to make one.
		public NSImage (string fileName) : this (File.Exists (fileName) ? File.ReadAllBytes (fileName) : null, fileName) { }
		public NSImage (NSData data) : this (data?.ToArray (), "data") { }

		public NSImage (CGImage cgImage, CGSize size)
		{
			Size = size.IsEmpty && cgImage != null ? new CGSize (cgImage.Width, cgImage.Height) : size;
			pixels = cgImage == null ? Size : new CGSize (cgImage.Width, cgImage.Height);
		}

		NSImage (byte [] bytes, string what)
		{
			if (bytes == null || !ImageFile.TryGetSize (bytes, out var w, out var h))
				throw new Exception ($"Could not initialize an instance of the type 'AppKit.NSImage': no image in '{what}'.");
			Size = new CGSize (w, h);
			pixels = Size;
		}

		CGSize pixels;

		public virtual CGSize Size { get; set; }
		public virtual bool Template { get; set; }
		public virtual bool IsValid => Size.Width > 0 && Size.Height > 0;

		internal CGSize PixelSize => pixels.IsEmpty ? Size : pixels;

		// Named images are looked up in the application's resources, then among the system's template images.
		public static NSImage ImageNamed (string name)
		{
			if (string.IsNullOrEmpty (name))
				return null;
			var dir = Path.Combine (AppContext.BaseDirectory, "Resources");
			foreach (var candidate in new [] { name, name + ".png", name + ".tiff", name + ".tif", name + ".icns", name + ".jpg", name + ".pdf" }) {
				var path = Path.Combine (dir, candidate);
				if (File.Exists (path)) {
					try {
						return new NSImage (path);
					} catch (Exception) {
						return null;
					}
				}
			}
			return null;
		}

		// The system's own template images, drawn by AppKit itself.
		public static NSImage ImageNamed (NSImageName name) => new NSImage (new CGSize (10, 12)) { Template = true };

		public virtual NSImageRep [] Representations ()
			=> representations ??= new NSImageRep [] { new NSBitmapImageRep (this) };

		public virtual CGImage CGImage => new CGImage ((nint) PixelSize.Width, (nint) PixelSize.Height, 8, 32, CGColorSpace.CreateDeviceRGB ());

		// A TIFF of the image's size; the pixels are blank.
		public virtual NSData AsTiff () => NSData.FromArray (ImageFile.BlankTiff ((int) PixelSize.Width, (int) PixelSize.Height));

		public virtual void LockFocus () => NSGraphicsContext.Push (this);
		public virtual void UnlockFocus () => NSGraphicsContext.Pop ();

		public virtual void Draw (CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }
		public virtual void Draw (CGPoint point, CGRect fromRect, NSCompositingOperation op, nfloat delta) { }
		public virtual void DrawInRect (CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }
		public virtual void Draw (CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha, bool respectContextIsFlipped, NSDictionary hints) { }
	}
}
