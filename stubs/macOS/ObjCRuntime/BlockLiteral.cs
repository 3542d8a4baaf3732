// Stand-in for the macOS ObjCRuntime framework: BlockLiteral (an Objective-C block on the stack: a native function pointer and the managed delegate it calls back), holding only the members this program calls.
using System;
using System.Runtime.InteropServices;

namespace ObjCRuntime
{
	[StructLayout (LayoutKind.Sequential)]
	public struct BlockLiteral
	{
		IntPtr isa;
		int flags;
		int reserved;
		IntPtr invoke;
		IntPtr block_descriptor;
		IntPtr local_handle;

		// trampoline is the function native code calls with the block; target is the delegate it finds in Target.
		public void SetupBlock (Delegate trampoline, Delegate target)
		{
			invoke = Marshal.GetFunctionPointerForDelegate (trampoline);
			local_handle = GCHandle.ToIntPtr (GCHandle.Alloc (target));
		}

		public object Target => local_handle == IntPtr.Zero ? null : GCHandle.FromIntPtr (local_handle).Target;
	}
}
