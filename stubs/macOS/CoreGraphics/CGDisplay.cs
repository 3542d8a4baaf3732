// Stand-in for the macOS CoreGraphics framework: the CGDisplay functions, holding only the members this program calls.
// They answer as one 1920x1080 main display; the cursor is not drawn, its place and hidden count are kept.
namespace CoreGraphics
{
	public static class CGDisplay
	{
		static readonly object gate = new object ();
		static CGPoint cursor = new CGPoint (960, 540);
		static int hideCount;

		public static int MainDisplayID => 1;

		internal static CGRect MainDisplayBounds => new CGRect (0, 0, 1920, 1080);

		// Returns a CGError: 0 when done, 1001 (kCGErrorIllegalArgument) for a display that is not there.
		public static int MoveCursor (int display, CGPoint point)
		{
			if (display != MainDisplayID)
				return 1001;
			lock (gate)
				cursor = point;
			return 0;
		}

		public static int HideCursor (int display)
		{
			if (display != MainDisplayID)
				return 1001;
			lock (gate)
				hideCount++;
			return 0;
		}

		public static int ShowCursor (int display)
		{
			if (display != MainDisplayID)
				return 1001;
			lock (gate)
				if (hideCount > 0)
					hideCount--;
			return 0;
		}
	}
}
