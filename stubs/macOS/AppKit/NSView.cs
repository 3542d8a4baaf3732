// Stand-in for the macOS AppKit framework: NSView, holding only the members this program calls.
// A view keeps its frame, bounds, subviews, superview, window and flags; drawing is accepted and does nothing.
using System;
using System.Collections.Generic;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSView", true)]
	public partial class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView> ();
		CGRect frame;
		CGRect bounds;
		NSView superview;
		NSWindow window;
		CALayer layer;

		public NSView () { }
		public NSView (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSView (NSCoder coder) : base (coder) { }
		public NSView (CGRect frameRect) { frame = frameRect; bounds = new CGRect (CGPoint.Empty, frameRect.Size); }

		public virtual CGRect Frame {
			get => frame;
			set {
				var oldSize = frame.Size;
				frame = value;
				bounds.Size = value.Size;
				if (oldSize != value.Size && AutoresizesSubviews)
					ResizeSubviewsWithOldSize (oldSize);
			}
		}

		public virtual CGRect Bounds { get => bounds; set => bounds = value; }

		public virtual void SetFrameOrigin (CGPoint newOrigin) => Frame = new CGRect (newOrigin, frame.Size);
		public virtual void SetFrameSize (CGSize newSize) => Frame = new CGRect (frame.Location, newSize);

		public virtual NSView Superview => superview;
		public virtual NSView [] Subviews {
			get => subviews.ToArray ();
			set {
				foreach (var v in subviews.ToArray ())
					v.RemoveFromSuperview ();
				foreach (var v in value ?? new NSView [0])
					AddSubview (v);
			}
		}
		public virtual NSWindow Window => window ?? superview?.Window;
		public override NSResponder NextResponder { get => base.NextResponder ?? (NSResponder) superview ?? window; set => base.NextResponder = value; }

		public virtual bool Hidden { get; set; }
		public virtual nfloat AlphaValue { get; set; } = 1;
		public virtual nint Tag { get; set; }
		public virtual string Identifier { get; set; }
		public virtual string ToolTip { get; set; }
		public virtual bool NeedsDisplay { get; set; }
		public virtual bool IsFlipped => false;
		public virtual bool IsOpaque => false;
		public virtual bool AutoresizesSubviews { get; set; } = true;
		public virtual NSViewResizingMask AutoresizingMask { get; set; }
		public virtual NSFocusRingType FocusRingType { get; set; }
		public virtual NSAppearance Appearance { get; set; }
		public virtual NSView Animator => this;
		public virtual NSView NextKeyView { get; set; }
		public virtual NSShadow Shadow { get; set; }
		public virtual bool MouseDownCanMoveWindow => !IsOpaque;

		public virtual bool WantsLayer {
			get => layer != null;
			set { if (value && layer == null) layer = new CALayer (); }
		}

		public virtual CALayer Layer { get => layer; set => layer = value; }

		public virtual CGRect VisibleRect () {
			var r = Bounds;
			for (var v = this; v.superview != null; v = v.superview) {
				var inSuper = v.ConvertRectToView (r, v.superview);
				var clipped = Intersect (inSuper, v.superview.Bounds);
				r = v.ConvertRectFromView (clipped, v.superview);
			}
			return r;
		}

		static CGRect Intersect (CGRect a, CGRect b)
		{
			double x = Math.Max (a.X, b.X), y = Math.Max (a.Y, b.Y);
			double r = Math.Min (a.Right, b.Right), t = Math.Min (a.Bottom, b.Bottom);
			return r <= x || t <= y ? CGRect.Empty : new CGRect (x, y, r - x, t - y);
		}

		public virtual void AddSubview (NSView aView)
		{
			aView.RemoveFromSuperview ();
			subviews.Add (aView);
			aView.Attach (this);
			DidAddSubview (aView);
		}

		public virtual void AddSubview (NSView aView, NSWindowOrderingMode place, NSView otherView)
		{
			aView.RemoveFromSuperview ();
			int i = otherView == null ? -1 : subviews.IndexOf (otherView);
			if (i < 0)
				i = place == NSWindowOrderingMode.Below ? 0 : subviews.Count;
			else if (place == NSWindowOrderingMode.Above)
				i++;
			subviews.Insert (i, aView);
			aView.Attach (this);
			DidAddSubview (aView);
		}

		void Attach (NSView parent)
		{
			superview = parent;
			ViewDidMoveToSuperview ();
			MovedToWindow ();
		}

		// The view and everything inside it learn of their new window.
		void MovedToWindow ()
		{
			ViewDidMoveToWindow ();
			foreach (var v in subviews.ToArray ())
				v.MovedToWindow ();
		}

		public virtual void RemoveFromSuperview ()
		{
			if (superview == null)
				return;
			superview.subviews.Remove (this);
			superview = null;
			ViewDidMoveToSuperview ();
			MovedToWindow ();
		}

		internal void SetWindow (NSWindow w)
		{
			window = w;
			MovedToWindow ();
		}

		public virtual void DidAddSubview (NSView subview) { }
		public virtual void ViewDidMoveToSuperview () { }
		public virtual void ViewDidMoveToWindow () { }
		public virtual void ViewDidHide () { }

		public virtual NSView HitTest (CGPoint aPoint)
		{
			if (Hidden || !Frame.Contains (aPoint))
				return null;
			var p = FromSuperview (aPoint);
			for (int i = subviews.Count - 1; i >= 0; i--) {
				var hit = subviews [i].HitTest (p);
				if (hit != null)
					return hit;
			}
			return this;
		}

		public virtual void ResizeSubviewsWithOldSize (CGSize oldSize)
		{
			foreach (var v in subviews.ToArray ())
				v.ResizeWithOldSuperviewSize (oldSize);
		}

		// Springs and struts: the superview's change in size is shared out among the flexible parts of this view.
		public virtual void ResizeWithOldSuperviewSize (CGSize oldSize)
		{
			var mask = AutoresizingMask;
			if (mask == NSViewResizingMask.NotSizable || superview == null)
				return;
			var f = frame;
			var newSize = superview.Bounds.Size;
			double x = f.X, w = f.Width, y = f.Y, h = f.Height;
			Share (newSize.Width - oldSize.Width, mask.HasFlag (NSViewResizingMask.MinXMargin), mask.HasFlag (NSViewResizingMask.WidthSizable), mask.HasFlag (NSViewResizingMask.MaxXMargin), ref x, ref w, f.X, oldSize.Width - f.Right);
			bool flipped = superview.IsFlipped;
			Share (newSize.Height - oldSize.Height, mask.HasFlag (flipped ? NSViewResizingMask.MaxYMargin : NSViewResizingMask.MinYMargin), mask.HasFlag (NSViewResizingMask.HeightSizable), mask.HasFlag (flipped ? NSViewResizingMask.MinYMargin : NSViewResizingMask.MaxYMargin), ref y, ref h, f.Y, oldSize.Height - f.Bottom);
			Frame = new CGRect (x, y, Math.Max (0, w), Math.Max (0, h));
		}

		static void Share (double delta, bool minFlex, bool sizeFlex, bool maxFlex, ref double pos, ref double size, double minMargin, double maxMargin)
		{
			if (delta == 0 || !(minFlex || sizeFlex || maxFlex))
				return;
			double total = (minFlex ? minMargin : 0) + (sizeFlex ? size : 0) + (maxFlex ? maxMargin : 0);
			int parts = (minFlex ? 1 : 0) + (sizeFlex ? 1 : 0) + (maxFlex ? 1 : 0);
			double dMin, dSize;
			if (total > 0) {
				dMin = minFlex ? delta * minMargin / total : 0;
				dSize = sizeFlex ? delta * size / total : 0;
			} else {
				dMin = minFlex ? delta / parts : 0;
				dSize = sizeFlex ? delta / parts : 0;
			}
			pos += dMin;
			size += dSize;
		}

		// Coordinates: a point in this view's bounds goes up to the superview through the frame; a window's root view has
		// the window's base coordinates.
		CGPoint ToSuperview (CGPoint p)
		{
			double lx = p.X - bounds.X, ly = p.Y - bounds.Y;
			if (IsFlipped)
				ly = bounds.Height - ly;
			double y = superview != null && superview.IsFlipped ? frame.Y + frame.Height - ly : frame.Y + ly;
			return new CGPoint (frame.X + lx, y);
		}

		CGPoint FromSuperview (CGPoint p)
		{
			double lx = p.X - frame.X;
			double ly = superview != null && superview.IsFlipped ? frame.Y + frame.Height - p.Y : p.Y - frame.Y;
			if (IsFlipped)
				ly = bounds.Height - ly;
			return new CGPoint (lx + bounds.X, ly + bounds.Y);
		}

		CGPoint ToBase (CGPoint p)
		{
			for (var v = this; v != null; v = v.superview)
				p = v.ToSuperview (p);
			return p;
		}

		CGPoint FromBase (CGPoint p)
		{
			var chain = new List<NSView> ();
			for (var v = this; v != null; v = v.superview)
				chain.Add (v);
			for (int i = chain.Count - 1; i >= 0; i--)
				p = chain [i].FromSuperview (p);
			return p;
		}

		public virtual CGPoint ConvertPointToView (CGPoint aPoint, NSView aView)
		{
			var b = ToBase (aPoint);
			return aView == null ? b : aView.FromBase (b);
		}

		public virtual CGPoint ConvertPointFromView (CGPoint aPoint, NSView aView)
		{
			var b = aView == null ? aPoint : aView.ToBase (aPoint);
			return FromBase (b);
		}

		public virtual CGRect ConvertRectToView (CGRect aRect, NSView aView) => Corners (aRect, p => ConvertPointToView (p, aView));
		public virtual CGRect ConvertRectFromView (CGRect aRect, NSView aView) => Corners (aRect, p => ConvertPointFromView (p, aView));
		public virtual CGPoint ConvertPointToBase (CGPoint aPoint) => ToBase (aPoint);

		static CGRect Corners (CGRect r, Func<CGPoint, CGPoint> f)
		{
			var a = f (r.Location);
			var b = f (new CGPoint (r.Right, r.Bottom));
			return new CGRect (Math.Min (a.X, b.X), Math.Min (a.Y, b.Y), Math.Abs (b.X - a.X), Math.Abs (b.Y - a.Y));
		}

		public virtual void AddTrackingArea (NSTrackingArea trackingArea) { }
		public virtual void RemoveTrackingArea (NSTrackingArea trackingArea) { }
		public virtual void UpdateTrackingAreas () { }

		public virtual void ResetCursorRects () { }
		public virtual void AddCursorRect (CGRect aRect, NSCursor cursor) { }
		public virtual void RemoveCursorRect (CGRect aRect, NSCursor cursor) { }

		public virtual void DrawRect (CGRect dirtyRect) { }
		public virtual void SetNeedsDisplayInRect (CGRect invalidRect) => NeedsDisplay = true;

		public virtual bool PerformKeyEquivalent (NSEvent theEvent)
		{
			foreach (var v in subviews.ToArray ())
				if (v.PerformKeyEquivalent (theEvent))
					return true;
			return false;
		}

		public virtual void WillOpenMenu (NSMenu menu, NSEvent theEvent) { }
		public virtual void DidCloseMenu (NSMenu menu, NSEvent theEvent) { }
		public virtual void ScrollPoint (CGPoint aPoint) { }
		public virtual CGRect AdjustScroll (CGRect newVisible) => newVisible;

		// Whether a point of this view's coordinates lies in a rectangle of them (the bottom edge inside when flipped).
		public virtual bool IsMouseInRect (CGPoint aPoint, CGRect aRect)
			=> aPoint.X >= aRect.X && aPoint.X < aRect.Right && (IsFlipped ? aPoint.Y > aRect.Y && aPoint.Y <= aRect.Bottom : aPoint.Y >= aRect.Y && aPoint.Y < aRect.Bottom);
		public virtual void RemoveAllToolTips () => ToolTip = null;
		public virtual void RegisterForDraggedTypes (string [] newTypes) { }
		public virtual void UnregisterDraggedTypes () { }
	}
}
