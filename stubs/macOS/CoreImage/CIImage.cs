// Stand-in for the macOS CoreImage framework: CIImage, holding only the members this program calls.
// An image keeps its extent; transforms move the extent for real, pixels are not made.
using CoreGraphics;
using Foundation;

namespace CoreImage
{
	public class CIImage : NSObject
	{
		internal CIImage (CGRect extent)
		{
			Extent = extent;
		}

		public CGRect Extent { get; }

		public CIImage ImageByApplyingTransform (CGAffineTransform matrix) => new CIImage (matrix.TransformRect (Extent));
	}
}
