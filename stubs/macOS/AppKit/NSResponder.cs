// Stand-in for the macOS AppKit framework: NSResponder, the base of views, windows and controllers, holding only the members this program calls.
using System;
using Foundation;

namespace AppKit
{
	[Register ("NSResponder", true)]
	public class NSResponder : NSObject
	{
		public NSResponder () { }
		public NSResponder (IntPtr handle) : base (handle) { }
		public NSResponder (NSCoder coder) { }

		public virtual NSResponder NextResponder { get; set; }
		public virtual NSMenu Menu { get; set; }

		public virtual void AwakeFromNib () { }

		public virtual bool AcceptsFirstResponder () => false;
		public virtual bool BecomeFirstResponder () => true;
		public virtual bool ResignFirstResponder () => true;

		public virtual void MouseDown (NSEvent theEvent) => NextResponder?.MouseDown (theEvent);
		public virtual void MouseUp (NSEvent theEvent) => NextResponder?.MouseUp (theEvent);
		public virtual void MouseDragged (NSEvent theEvent) => NextResponder?.MouseDragged (theEvent);
		public virtual void MouseMoved (NSEvent theEvent) => NextResponder?.MouseMoved (theEvent);
		public virtual void MouseEntered (NSEvent theEvent) => NextResponder?.MouseEntered (theEvent);
		public virtual void MouseExited (NSEvent theEvent) => NextResponder?.MouseExited (theEvent);
		public virtual void RightMouseDown (NSEvent theEvent) => NextResponder?.RightMouseDown (theEvent);
		public virtual void OtherMouseUp (NSEvent theEvent) => NextResponder?.OtherMouseUp (theEvent);
		public virtual void ScrollWheel (NSEvent theEvent) => NextResponder?.ScrollWheel (theEvent);
		public virtual void KeyDown (NSEvent theEvent) => NextResponder?.KeyDown (theEvent);
		public virtual void KeyUp (NSEvent theEvent) => NextResponder?.KeyUp (theEvent);
		public virtual void FlagsChanged (NSEvent theEvent) => NextResponder?.FlagsChanged (theEvent);
		public virtual void CursorUpdate (NSEvent theEvent) => NextResponder?.CursorUpdate (theEvent);
		public virtual void TouchesBeganWithEvent (NSEvent theEvent) { }
		public virtual void TouchesMovedWithEvent (NSEvent theEvent) { }
		public virtual void TouchesEndedWithEvent (NSEvent theEvent) { }
	}
}
