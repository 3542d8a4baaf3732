// Stand-in for the macOS CoreGraphics framework: the CGDisplay functions, holding only the members this program calls.
// They answer as one main display; the cursor is not drawn, its hidden count is kept.
namespace CoreGraphics
{
	public static class CGDisplay
	{
		static readonly object gate = new object ();
		static int hideCount;

		public static int MainDisplayID => 1;

		// Returns a CGError: 0 when done, 1001 (kCGErrorIllegalArgument) for a display that is not there.
		public static int MoveCursor (int display, CGPoint point)
		{
			return display != MainDisplayID ? 1001 : 0;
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
