// Stand-in for the macOS AppKit framework: NSScrollView, NSClipView and NSScroller, holding only the members this program calls.
// A scroll view holds its clip view, which holds the document view; Tile lays them out, scrollers take the edges.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSScrollView", true)]
	public class NSScrollView : NSView
	{
		const double ScrollerWidth = 15;
		readonly NSClipView clip = new NSClipView ();
		NSScroller vertical, horizontal;
		bool hasVertical, hasHorizontal;

		public NSScrollView () { Setup (); }
		public NSScrollView (IntPtr handle) : base (handle) { Setup (); }
		[Export ("initWithCoder:")]
		public NSScrollView (NSCoder coder) : base (coder) { Setup (); }

		void Setup () => AddSubview (clip);

		public override CGRect Frame {
			get => base.Frame;
			set {
				base.Frame = value;
				Tile ();
			}
		}

		public virtual NSClipView ContentView => clip;

		public virtual NSObject DocumentView {
			get => clip.DocumentView;
			set => clip.DocumentView = value as NSView;
		}

		public virtual CGRect DocumentVisibleRect => clip.DocumentVisibleRect;
		public virtual NSColor BackgroundColor { get; set; }

		public virtual bool HasVerticalScroller {
			get => hasVertical;
			set { hasVertical = value; if (value) vertical ??= Add (new NSScroller ()); Tile (); }
		}

		public virtual bool HasHorizontalScroller {
			get => hasHorizontal;
			set { hasHorizontal = value; if (value) horizontal ??= Add (new NSScroller ()); Tile (); }
		}

		public virtual NSScroller VerticalScroller {
			get => vertical;
			set { vertical?.RemoveFromSuperview (); vertical = value == null ? null : Add (value); Tile (); }
		}

		NSScroller Add (NSScroller s)
		{
			AddSubview (s);
			return s;
		}

		// The clip view takes the bounds less the shown scrollers; each scroller lies along its edge.
		public virtual void Tile ()
		{
			var b = Bounds;
			double v = hasVertical && vertical != null && !vertical.Hidden ? ScrollerWidth : 0;
			double h = hasHorizontal && horizontal != null && !horizontal.Hidden ? ScrollerWidth : 0;
			clip.Frame = new CGRect (0, h, Math.Max (0, b.Width - v), Math.Max (0, b.Height - h));
			if (vertical != null)
				vertical.Frame = new CGRect (b.Width - ScrollerWidth, h, ScrollerWidth, Math.Max (0, b.Height - h));
			if (horizontal != null)
				horizontal.Frame = new CGRect (0, 0, Math.Max (0, b.Width - v), ScrollerWidth);
		}
	}

	[Register ("NSClipView", true)]
	public class NSClipView : NSView
	{
		NSView document;

		public NSClipView () { }
		[Export ("initWithCoder:")]
		public NSClipView (NSCoder coder) : base (coder) { }

		public virtual NSView DocumentView {
			get => document;
			set {
				document?.RemoveFromSuperview ();
				document = value;
				if (value != null)
					AddSubview (value);
			}
		}

		public virtual CGRect DocumentRect => document?.Frame ?? CGRect.Empty;
		public virtual CGRect DocumentVisibleRect => document == null ? CGRect.Empty : ConvertRectToView (Bounds, document);
	}

	[Register ("NSScroller", true)]
	public class NSScroller : NSControl
	{
		public NSScroller () { }
		public NSScroller (IntPtr handle) : base (handle) { }

		public virtual nfloat KnobProportion { get; set; }

		public virtual CGRect RectForPart (NSScrollerPart partCode)
		{
			var b = Bounds;
			if (partCode != NSScrollerPart.Knob)
				return partCode == NSScrollerPart.KnobSlot ? b : CGRect.Empty;
			bool vert = b.Height >= b.Width;
			double length = (vert ? b.Height : b.Width) * (KnobProportion > 0 ? (double) KnobProportion : 1);
			double pos = ((vert ? b.Height : b.Width) - length) * Math.Clamp (DoubleValue, 0, 1);
			return vert ? new CGRect (b.X, b.Y + pos, b.Width, length) : new CGRect (b.X + pos, b.Y, length, b.Height);
		}

		public virtual void DrawKnob () { }
	}
}
