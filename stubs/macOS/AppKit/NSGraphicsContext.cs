// Stand-in for the macOS AppKit framework: NSGraphicsContext, holding only the members this program calls.
// A context exists while something has the focus (an image's LockFocus); its settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	[Register ("NSGraphicsContext", true)]
	public class NSGraphicsContext : NSObject
	{
		[ThreadStatic] static Stack<NSGraphicsContext> focus;
		readonly Stack<(NSImageInterpolation, bool, NSCompositingOperation)> saved = new Stack<(NSImageInterpolation, bool, NSCompositingOperation)> ();

		NSGraphicsContext () { }

		internal static NSGraphicsContext ForWindow (NSWindow window) => new NSGraphicsContext ();

		internal static void Push (NSObject target) => (focus ??= new Stack<NSGraphicsContext> ()).Push (new NSGraphicsContext ());

		internal static void Pop ()
		{
			if (focus != null && focus.Count > 0)
				focus.Pop ();
		}

		public static NSGraphicsContext CurrentContext => focus != null && focus.Count > 0 ? focus.Peek () : null;

		public virtual NSImageInterpolation ImageInterpolation { get; set; }
		public virtual bool ShouldAntialias { get; set; } = true;
		public virtual NSCompositingOperation CompositingOperation { get; set; } = NSCompositingOperation.SourceOver;

		public virtual void SaveGraphicsState () => saved.Push ((ImageInterpolation, ShouldAntialias, CompositingOperation));

		public virtual void RestoreGraphicsState ()
		{
			if (saved.Count > 0)
				(ImageInterpolation, ShouldAntialias, CompositingOperation) = saved.Pop ();
		}
	}
}
