// Stand-in for the macOS CoreAnimation framework: CALayer, holding only the members this program calls.
// A layer keeps its look (corner radius, border); nothing is drawn.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		public CALayer () { }

		public nfloat CornerRadius { get; set; }
		public nfloat BorderWidth { get; set; }
		public CGColor BorderColor { get; set; }
	}
}
