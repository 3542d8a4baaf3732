// Stand-in for the macOS CoreGraphics framework: CGVirtualDisplay (a private class the program reads from a native pointer), holding only the members this program calls.
using System.Runtime.InteropServices;

namespace CoreGraphics
{
	[StructLayout (LayoutKind.Sequential)]
	public class CGVirtualDisplay
	{
	}
}
