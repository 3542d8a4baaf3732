// Stand-in for the macOS CoreGraphics framework: CGColor, CGColorSpace, holding only the members this program calls.
// A color keeps its color space and components; nothing is drawn.
using System;

namespace CoreGraphics
{
	public enum CGColorSpaceModel
	{
		Monochrome = 0,
		RGB = 1,
	}

	public class CGColorSpace : IDisposable
	{
		CGColorSpace (CGColorSpaceModel model) { Model = model; }

		public static CGColorSpace CreateDeviceRGB () => new CGColorSpace (CGColorSpaceModel.RGB);
		public static CGColorSpace CreateDeviceGray () => new CGColorSpace (CGColorSpaceModel.Monochrome);

		public CGColorSpaceModel Model { get; }
		internal int Components => Model == CGColorSpaceModel.RGB ? 3 : 1;

		public void Dispose () { }
	}

	public class CGColor : IDisposable
	{
		readonly nfloat [] components;

		public CGColor (CGColorSpace colorspace, nfloat [] components)
		{
			if (colorspace == null)
				throw new ArgumentNullException (nameof (colorspace));
			if (components == null || components.Length != colorspace.Components + 1)
				throw new ArgumentException ("components must hold the color space's components and alpha", nameof (components));
			ColorSpace = colorspace;
			this.components = (nfloat []) components.Clone ();
		}

		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
			: this (CGColorSpace.CreateDeviceRGB (), new [] { red, green, blue, alpha }) { }

		public CGColor (nfloat gray, nfloat alpha)
			: this (CGColorSpace.CreateDeviceGray (), new [] { gray, alpha }) { }

		public CGColorSpace ColorSpace { get; }

		// The color components followed by alpha, as CGColorGetComponents gives them.
		public nfloat [] Components => (nfloat []) components.Clone ();

		public void Dispose () { }
	}
}
