// Stand-in for the macOS AppKit framework: NSWindow, holding only the members this program calls.
// A window keeps its frame, content view (inside a frame view with the title bar), title, level, key and visible state;
// nothing is shown on a screen.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSWindow", true)]
	public partial class NSWindow : NSResponder
	{
		internal const double TitleBarHeight = 22;
		static nint lastNumber;

		readonly NSView frameView = new NSView ();
		readonly Dictionary<NSWindowButton, NSButton> standardButtons = new Dictionary<NSWindowButton, NSButton> ();
		readonly List<NSWindow> childWindows = new List<NSWindow> ();
		NSView titleBarContainer;
		NSView contentView;
		CGRect frame;
		NSWindowStyle styleMask;

		public NSWindow () : this (new CGRect (0, 0, 480, 270), NSWindowStyle.Titled, NSBackingStore.Buffered, false) { }
		public NSWindow (IntPtr handle) : base (handle) { Setup (new CGRect (0, 0, 480, 270), NSWindowStyle.Titled); }
		[Export ("initWithCoder:")]
		public NSWindow (NSCoder coder) : base (coder) { Setup (new CGRect (0, 0, 480, 270), NSWindowStyle.Titled); }

		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
		{
			Setup (contentRect, aStyle);
		}

		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen)
			: this (contentRect, aStyle, bufferingType, deferCreation) { }

		void Setup (CGRect contentRect, NSWindowStyle style)
		{
			WindowNumber = ++lastNumber;
			styleMask = style;
			frame = FrameRectFor (contentRect);
			frameView.Frame = new CGRect (CGPoint.Empty, frame.Size);
			frameView.SetWindow (this);
			ContentView = new NSView (ContentRectFor (frame));
			NSApplication.SharedApplication.AddWindow (this);
		}

		internal void ReplaceStyle (NSWindowStyle style, CGRect contentRect)
		{
			styleMask = style;
			SetFrame (FrameRectFor (contentRect), false);
		}

		double TitleHeightFor => (styleMask & NSWindowStyle.Titled) != 0 && (styleMask & NSWindowStyle.FullSizeContentView) == 0 ? TitleBarHeight : 0;
		CGRect FrameRectFor (CGRect content) => new CGRect (content.X, content.Y, content.Width, content.Height + TitleHeightFor);
		CGRect ContentRectFor (CGRect f) => new CGRect (0, 0, f.Width, Math.Max (0, f.Height - TitleHeightFor));

		public virtual CGRect Frame => frame;
		public virtual nint WindowNumber { get; private set; }
		public virtual string Title { get; set; } = "";
		public virtual string Identifier { get; set; }
		public virtual NSWindowLevel Level { get; set; } = NSWindowLevel.Normal;
		public virtual bool IsVisible {
			get => visible;
			set {
				if (value)
					OrderFront (this);
				else
					OrderOut (this);
			}
		}
		bool visible;
		public virtual bool HidesOnDeactivate { get; set; }
		// The host has one space, the one every window is on.
		public virtual bool IsOnActiveSpace => true;
		public virtual NSWindow AttachedSheet { get; internal set; }
		public virtual bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
		public virtual bool IsMiniaturized { get; private set; }
		public virtual bool IsZoomed { get; private set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool IsOpaque { get; set; } = true;
		public virtual nfloat AlphaValue { get; set; } = 1;
		public virtual bool IgnoresMouseEvents { get; set; }
		public virtual bool HasShadow { get; set; } = true;
		public virtual bool MovableByWindowBackground { get; set; }
		public virtual bool AcceptsMouseMovedEvents { get; set; }
		public virtual bool ReleasedWhenClosed { get; set; } = true;
		public virtual bool TitlebarAppearsTransparent { get; set; }
		public virtual bool Restorable { get; set; }
		public virtual NSWindowCollectionBehavior CollectionBehavior { get; set; }
		public virtual NSWindowAnimationBehavior AnimationBehavior { get; set; }
		public virtual CGSize MinSize { get; set; }
		public virtual NSAppearance Appearance { get; set; }
		public virtual NSView InitialFirstResponder { get; set; }
		public virtual NSButtonCell DefaultButtonCell { get; set; }
		public virtual NSWindowController WindowController { get; set; }
		public virtual NSResponder FirstResponder { get; internal set; }
		public virtual NSWindow Animator => this;
		public virtual NSScreen Screen => NSScreen.MainScreen;
		public virtual NSGraphicsContext GraphicsContext => NSGraphicsContext.ForWindow (this);
		public virtual NSEvent CurrentEvent () => NSApplication.SharedApplication.CurrentEvent;
		public virtual NSWindow ParentWindow { get; set; }

		public virtual INSWindowDelegate Delegate { get; set; }

		public virtual NSView ContentView {
			get => contentView;
			set {
				contentView?.RemoveFromSuperview ();
				contentView = value;
				if (value != null) {
					value.Frame = ContentRectFor (frame);
					frameView.AddSubview (value, NSWindowOrderingMode.Below, null);
				}
			}
		}

		// The frame view holds the content view and, for a titled window, the title bar with the standard buttons.
		void LayoutFrameView ()
		{
			frameView.Frame = new CGRect (CGPoint.Empty, frame.Size);
			if (contentView != null)
				contentView.Frame = ContentRectFor (frame);
			if (titleBarContainer != null)
				titleBarContainer.Frame = new CGRect (0, frame.Height - TitleBarHeight, frame.Width, TitleBarHeight);
		}

		public virtual NSButton StandardWindowButton (NSWindowButton b)
		{
			if ((styleMask & NSWindowStyle.Titled) == 0)
				return null;
			if (standardButtons.TryGetValue (b, out var button))
				return button;
			if (titleBarContainer == null) {
				titleBarContainer = new NSView (new CGRect (0, frame.Height - TitleBarHeight, frame.Width, TitleBarHeight));
				titleBarContainer.AddSubview (new NSView (new CGRect (0, 0, frame.Width, TitleBarHeight)));
				frameView.AddSubview (titleBarContainer);
			}
			button = new NSButton (new CGRect (7 + 20 * standardButtons.Count, 3, 14, 16));
			titleBarContainer.Subviews [0].AddSubview (button);
			standardButtons [b] = button;
			return button;
		}

		public virtual void SetFrame (CGRect frameRect, bool display)
		{
			var old = frame;
			if (Delegate is NSWindowDelegate d && old.Size != frameRect.Size)
				frameRect.Size = d.WillResize (this, frameRect.Size);
			frame = frameRect;
			LayoutFrameView ();
			if (old.Location != frame.Location)
				Notify (NSWindowDelegate.DidMoveNotification);
			if (old.Size != frame.Size)
				Notify (NSWindowDelegate.DidResizeNotification);
		}

		public virtual void SetFrame (CGRect frameRect, bool display, bool animate) => SetFrame (frameRect, display);
		public virtual void SetFrameOrigin (CGPoint aPoint) => SetFrame (new CGRect (aPoint, frame.Size), true);
		public virtual void SetContentSize (CGSize aSize) => SetFrame (FrameRectFor (new CGRect (frame.Location, aSize)), true);

		public virtual void Center ()
		{
			var s = NSScreen.MainScreen.VisibleFrame;
			SetFrameOrigin (new CGPoint (Math.Round (s.X + (s.Width - frame.Width) / 2), Math.Round (s.Y + (s.Height - frame.Height) * 2 / 3)));
		}

		public virtual CGRect ConvertRectToScreen (CGRect aRect) => new CGRect (aRect.X + frame.X, aRect.Y + frame.Y, aRect.Width, aRect.Height);
		public virtual CGPoint ConvertPointToScreen (CGPoint aPoint) => new CGPoint (aPoint.X + frame.X, aPoint.Y + frame.Y);
		public virtual CGPoint ConvertPointFromScreen (CGPoint aPoint) => new CGPoint (aPoint.X - frame.X, aPoint.Y - frame.Y);
		public virtual CGPoint ConvertBaseToScreen (CGPoint aPoint) => ConvertPointToScreen (aPoint);
		public virtual CGPoint ConvertScreenToBase (CGPoint aPoint) => ConvertPointFromScreen (aPoint);

		public virtual bool MakeFirstResponder (NSResponder aResponder)
		{
			if (FirstResponder == aResponder)
				return true;
			if (FirstResponder != null && FirstResponder != this && !FirstResponder.ResignFirstResponder ())
				return false;
			FirstResponder = aResponder ?? this;
			if (aResponder != null && !aResponder.BecomeFirstResponder ())
				FirstResponder = this;
			return true;
		}

		public virtual void MakeKeyAndOrderFront (NSObject sender)
		{
			OrderFront (sender);
			MakeKeyWindow ();
		}

		public virtual bool CanBecomeKeyWindow => true;

		public virtual void MakeKeyWindow ()
		{
			var app = NSApplication.SharedApplication;
			if (app.KeyWindow == this || !CanBecomeKeyWindow)
				return;
			app.KeyWindow?.ResignKeyWindow ();
			BecomeKeyWindow ();
		}

		public virtual void BecomeKeyWindow ()
		{
			NSApplication.SharedApplication.KeyWindow = this;
			if (FirstResponder == null)
				MakeFirstResponder (InitialFirstResponder);
			Notify (NSWindowDelegate.DidBecomeKeyNotification);
		}

		public virtual void ResignKeyWindow ()
		{
			if (NSApplication.SharedApplication.KeyWindow == this)
				NSApplication.SharedApplication.KeyWindow = null;
			Notify (NSWindowDelegate.DidResignKeyNotification);
		}

		public virtual void OrderFront (NSObject sender)
		{
			visible = true;
			NSApplication.SharedApplication.AddWindow (this);
			NSApplication.SharedApplication.BringToFront (this);
		}

		public virtual void OrderOut (NSObject sender)
		{
			visible = false;
			if (IsKeyWindow)
				ResignKeyWindow ();
		}

		public virtual void AddChildWindow (NSWindow childWin, NSWindowOrderingMode place)
		{
			childWin.ParentWindow = this;
			if (!childWindows.Contains (childWin))
				childWindows.Add (childWin);
			if (IsVisible)
				childWin.OrderFront (this);
		}

		public virtual void RemoveChildWindow (NSWindow childWin)
		{
			childWin.ParentWindow = null;
			childWindows.Remove (childWin);
		}

		// As a click on the close button: the handler the program gave it runs where it has one, else the window closes.
		[Export ("performClose:")]
		public virtual void PerformClose (NSObject sender)
		{
			if (standardButtons.TryGetValue (NSWindowButton.CloseButton, out var close) && close.SendAction (close.Action, close.Target))
				return;
			Close ();
		}

		public virtual void Close ()
		{
			if (!IsVisible && closed)
				return;
			closed = true;
			Notify (NSWindowDelegate.WillCloseNotification);
			WillClose?.Invoke (this, EventArgs.Empty);
			foreach (var child in childWindows.ToArray ())
				child.Close ();
			OrderOut (this);
			ParentWindow?.RemoveChildWindow (this);
			if (ReleasedWhenClosed)
				NSApplication.SharedApplication.RemoveWindow (this);
		}
		bool closed;

		[Export ("performZoom:")]
		public virtual void PerformZoom (NSObject sender) => Zoom (sender);

		[Export ("performMiniaturize:")]
		public virtual void Miniaturize (NSObject sender)
		{
			IsMiniaturized = true;
		}

		public virtual void Zoom (NSObject sender)
		{
			if (Delegate is NSWindowDelegate d && !d.ShouldZoom (this, NSScreen.MainScreen.VisibleFrame))
				return;
			IsZoomed = !IsZoomed;
		}

		[Export ("toggleFullScreen:")]
		public virtual void ToggleFullScreen (NSObject sender)
		{
			bool entering = (styleMask & NSWindowStyle.FullScreenWindow) == 0;
			Notify (entering ? NSWindowDelegate.WillEnterFullScreenNotification : NSWindowDelegate.WillExitFullScreenNotification);
			if (entering) {
				savedFrame = frame;
				styleMask |= NSWindowStyle.FullScreenWindow;
				SetFrame (NSScreen.MainScreen.Frame, true);
			} else {
				styleMask &= ~NSWindowStyle.FullScreenWindow;
				SetFrame (savedFrame, true);
			}
			Notify (entering ? NSWindowDelegate.DidEnterFullScreenNotification : NSWindowDelegate.DidExitFullScreenNotification);
		}
		CGRect savedFrame;

		// A key goes to the first responder (a text field's field editor while it is edited), a press of the left
		// button to the view under it.
		public virtual void SendEvent (NSEvent theEvent)
		{
			NSApplication.SharedApplication.CurrentEvent = theEvent;
			if (theEvent.Type == NSEventType.KeyDown)
				FirstResponder?.KeyDown (theEvent);
			else if (theEvent.Type == NSEventType.KeyUp)
				FirstResponder?.KeyUp (theEvent);
			else if (theEvent.Type == NSEventType.LeftMouseDown)
				ContentView?.HitTest (theEvent.LocationInWindow)?.MouseDown (theEvent);
		}

		// No input device here: a mouse-tracking loop gets the button's release at once.
		public virtual NSEvent NextEventMatchingMask (NSEventMask mask)
		{
			NSEventType type = (mask & NSEventMask.LeftMouseUp) != 0 ? NSEventType.LeftMouseUp
				: (mask & NSEventMask.RightMouseUp) != 0 ? NSEventType.RightMouseUp
				: (mask & NSEventMask.KeyUp) != 0 ? NSEventType.KeyUp : NSEventType.LeftMouseUp;
			var last = CurrentEvent ();
			return NSEvent.MouseEvent (type, last?.LocationInWindow ?? CGPoint.Empty, 0, 0, WindowNumber, null, 0, 1, 0);
		}

		public event EventHandler WillClose;

		void Notify (string name)
		{
			if (Delegate is NSWindowDelegate d)
				d.Deliver (name, new NSNotification (name, this));
		}
	}
}
