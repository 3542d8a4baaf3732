// Stand-in for the macOS ObjCRuntime framework: MonoPInvokeCallbackAttribute (marks a static method that native code calls back), holding only the members this program calls.
using System;

namespace ObjCRuntime
{
	[AttributeUsage (AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute (Type t) { }
	}
}
