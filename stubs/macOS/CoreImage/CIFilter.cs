// Stand-in for the macOS CoreImage framework: CIFilter and the QR code generator filter, holding only the members this program calls.
// A filter keeps its input values; no code is encoded: the output image has the size the code would have.
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace CoreImage
{
	public class CIFilter : NSObject
	{
		readonly Dictionary<string, object> inputs = new Dictionary<string, object> ();

		internal T GetInput<T> (string key) => inputs.TryGetValue (key, out var v) ? (T) v : default (T);
		internal void SetInput (string key, object value) => inputs [key] = value;
	}

	public class CIQRCodeGenerator : CIFilter
	{
		// Bytes a QR code holds in byte mode at correction level H, versions 1 to 40 (ISO/IEC 18004).
		static readonly int [] capacityH = {
			7, 14, 24, 34, 44, 58, 64, 84, 98, 119, 137, 155, 177, 194, 220, 250, 280, 310, 338, 382,
			403, 439, 461, 511, 535, 593, 625, 658, 698, 742, 790, 842, 898, 958, 983, 1051, 1093, 1139, 1219, 1273 };
		// Level L, M and Q hold more, roughly by these factors of level H.
		static readonly Dictionary<string, double> levelFactor = new Dictionary<string, double> {
			{ "L", 2.5 }, { "M", 2.0 }, { "Q", 1.4 }, { "H", 1.0 } };

		public CIQRCodeGenerator ()
		{
			CorrectionLevel = "M";
		}

		public NSData Message {
			get => GetInput<NSData> ("inputMessage");
			set => SetInput ("inputMessage", value);
		}

		public string CorrectionLevel {
			get => GetInput<string> ("inputCorrectionLevel");
			set => SetInput ("inputCorrectionLevel", value);
		}

		// 17 + 4 * version modules, and a quiet zone of one module on each side; null without a message
		// or when the message is too long for any version.
		public CIImage OutputImage {
			get {
				var message = Message;
				if (message == null)
					return null;
				long length = (long) message.Length;
				double factor = levelFactor.TryGetValue (CorrectionLevel ?? "M", out var f) ? f : 2.0;
				for (int v = 1; v <= capacityH.Length; v++) {
					if (length <= capacityH [v - 1] * factor) {
						int side = 17 + 4 * v + 2;
						return new CIImage (new CGRect (0, 0, side, side));
					}
				}
				return null;
			}
		}
	}
}
