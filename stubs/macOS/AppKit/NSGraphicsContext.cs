// Stand-in for the macOS AppKit framework: NSGraphicsContext, NSGraphics and NSShadow, holding only the members this program calls.
// A context exists while something has the focus (an image's LockFocus); its settings are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	// The C drawing functions of AppKit; they draw nothing here.
	public static class NSGraphics
	{
		public static void RectFill (CGRect aRect) { }
	}

	[Register ("NSShadow", true)]
	public class NSShadow : NSObject
	{
		public NSShadow () { }

		public virtual NSColor ShadowColor { get; set; }
		public virtual CGSize ShadowOffset { get; set; }
		public virtual nfloat ShadowBlurRadius { get; set; }
	}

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
