// Stand-in for the macOS AppKit framework: sending an action to its target, holding only the members this program calls.
// An action reaches the method exported under its selector, as the Objective-C runtime dispatches it.
using System;
using System.Reflection;
using Foundation;

namespace AppKit
{
	static class ActionInvoker
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// The method exported under the selector, as the runtime knows it.
		internal static MethodInfo Find (Type type, string selector)
		{
			for (var t = type; t != null; t = t.BaseType) {
				foreach (var m in t.GetMethods (All | BindingFlags.DeclaredOnly)) {
					var export = m.GetCustomAttribute<ExportAttribute> (false);
					if (export != null && export.Selector == selector)
						return m;
				}
			}
			return null;
		}

		internal static bool TryInvoke (object target, string selector, NSObject sender)
		{
			if (target == null || selector == null)
				return false;
			var m = Find (target.GetType (), selector);
			if (m == null)
				return false;
			try {
				m.Invoke (target, m.GetParameters ().Length == 1 ? new object [] { sender } : null);
			} catch (TargetInvocationException e) when (e.InnerException != null) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
			}
			return true;
		}
	}
}
