// Stand-in for the macOS AppKit framework: NSButton, holding only the members this program calls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSButton", true)]
	public class NSButton : NSControl
	{
		public NSButton () { }
		public NSButton (IntPtr handle) : base (handle) { }
		[Export ("initWithCoder:")]
		public NSButton (NSCoder coder) : base (coder) { }
		public NSButton (CGRect frameRect) : base (frameRect) { }

		protected override NSCell CreateCell () => new NSButtonCell ();

		public new NSButtonCell Cell { get => (NSButtonCell) base.Cell; set => base.Cell = value; }

		public virtual string Title { get => Cell.Title; set { Cell.Title = value; NeedsDisplay = true; } }
		public virtual NSAttributedString AttributedTitle { get => Cell.AttributedTitle; set { Cell.AttributedTitle = value; NeedsDisplay = true; } }
		public virtual NSImage Image { get => Cell.Image; set { Cell.Image = value; NeedsDisplay = true; } }
		public virtual NSImage AlternateImage { get => Cell.AlternateImage; set => Cell.AlternateImage = value; }
		public virtual NSCellImagePosition ImagePosition { get => Cell.ImagePosition; set => Cell.ImagePosition = value; }
		public virtual NSCellStateValue State { get => Cell.State; set { Cell.State = value; NeedsDisplay = true; } }
		public virtual bool Bordered { get => Cell.Bordered; set => Cell.Bordered = value; }
		public virtual NSBezelStyle BezelStyle { get => Cell.BezelStyle; set => Cell.BezelStyle = value; }
		public virtual string KeyEquivalent { get => Cell.KeyEquivalent; set => Cell.KeyEquivalent = value; }

		public virtual void SetButtonType (NSButtonType aType) => Cell.ButtonType = aType;

		public override void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			switch (Cell.ButtonType) {
			case NSButtonType.PushOnPushOff:
			case NSButtonType.Toggle:
			case NSButtonType.Switch:
			case NSButtonType.OnOff:
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
				break;
			case NSButtonType.Radio:
				State = NSCellStateValue.On;
				// Radio buttons of one superview that send the same action are one group, as AppKit keeps them.
				foreach (var other in Superview?.Subviews ?? new NSView [0])
					if (other != this && other is NSButton radio && radio.Cell.ButtonType == NSButtonType.Radio && radio.Action?.Name == Action?.Name)
						radio.State = NSCellStateValue.Off;
				break;
			}
			SendAction (Action, Target);
		}

		// A key equivalent of this button (with no modifier keys) clicks it.
		public override bool PerformKeyEquivalent (NSEvent theEvent)
		{
			var key = KeyEquivalent;
			if (!string.IsNullOrEmpty (key) && !Hidden && Enabled && theEvent.CharactersIgnoringModifiers == key) {
				PerformClick (this);
				return true;
			}
			return base.PerformKeyEquivalent (theEvent);
		}
	}
}
