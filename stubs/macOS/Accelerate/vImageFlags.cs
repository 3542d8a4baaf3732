// Stand-in for the macOS Accelerate framework: vImageFlags (passed to the program's own vImage imports), holding only the members this program calls.
using System;

namespace Accelerate
{
	[Flags]
	public enum vImageFlags : uint
	{
		NoFlags = 0,
		PrintDiagnosticsToConsole = 128,
	}
}
