/*
 * Draws a scroller that shows only a translucent rounded knob and fades itself in and out. Setting
 * FloatValue, entering the view or moving the mouse over it makes it fully opaque. Leaving the
 * view fades it right away. Each scroll schedules the exported fadeOut selector 1.5 seconds later
 * and cancels the previous request, so the fade follows the last scroll.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

using ObjCRuntime;
using Serilog.Context;

namespace GarroVik
{
	[Register("tbLargeScroller")]
	public class tbLargeScroller : NSScroller
	{
		/// <summary>
		/// Black at 40% alpha, used to fill the knob.
		/// </summary>
		NSColor _colorScroller = NSColor.FromCalibratedWhite(0, 0.4f);
		public tbLargeScroller()
		{
		}
		public tbLargeScroller(IntPtr handle) : base(handle) { }


		public override float FloatValue
		{
			get => base.FloatValue;
			set
			{
				base.FloatValue = value;
				(Animator as tbLargeScroller).AlphaValue = 1;
				// Cancelling first restarts the timer: scrolls at 0 s and 1 s give a single fade
				// at 2.5 s.
				CancelPreviousPerformRequest(this, new Selector("fadeOut"), null);
				PerformSelector(new Selector("fadeOut"), null, 1.5d);
			}
		}
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// With InVisibleRect, AppKit tracks the visible rectangle instead of the Bounds passed
			// here, so the area stays correct after resizing.
			var trackingArea = new NSTrackingArea(
				this.Bounds,
				NSTrackingAreaOptions.MouseEnteredAndExited
				| NSTrackingAreaOptions.MouseMoved
				| NSTrackingAreaOptions.ActiveAlways
				| NSTrackingAreaOptions.InVisibleRect,
				this,
				null);
			this.AddTrackingArea(trackingArea);

		}

		public override void DrawRect(CGRect dirtyRect)
		{
			// Only the knob is painted, so the track stays transparent.
			DrawKnob();
		}

		public override void DrawKnob()
		{
			NSScrollView scroller = this.Superview as NSScrollView;
			if (scroller.HasVerticalScroller)
			{
				// The knob is drawn only when the document is taller than the visible area;
				// otherwise the scroller stays blank.
				if (scroller.DocumentVisibleRect.Size.Height < scroller.ContentView.DocumentRect.Height)
				{
					CGRect rectKnob = RectForPart(NSScrollerPart.Knob);
					// Insets the knob 4 points on each side, so a 15-point-wide knob rectangle
					// becomes 7 wide starting at x + 4.
					nfloat width = rectKnob.Width - 8;
					nfloat knobXpoint = rectKnob.Left + 4;
					CGRect knobRect = new CGRect(knobXpoint, rectKnob.Y, width, rectKnob.Height);

					using (NSBezierPath knobPath = NSBezierPath.FromRoundedRect(knobRect, 3, 3))
					{
						this._colorScroller.SetFill();
						knobPath.Fill();
					}
				}
			}
		}


		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);

			FadeOut();
		}



		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
			try
			{
				NSAnimationContext.RunAnimation((context) =>
				{
					context.Duration = 0.10000000149011612;
					(this.Animator as tbLargeScroller).AlphaValue = 1;
				}, () =>
				{
				});
				// Stops a pending fade so the scroller stays visible while the pointer is over it.
				CancelPreviousPerformRequest(this, new Selector("fadeOut"), null);

			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbLargeScroller.MouseEntered");
			}

		}
		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);
			this.AlphaValue = 1;
		}

		/// <summary>
		/// The export name must match the selector strings passed to PerformSelector and
		/// CancelPreviousPerformRequest.
		/// </summary>
		[Export("fadeOut")]
		void FadeOut()
		{
			try
			{
				NSAnimationContext.RunAnimation((context) =>
				{
					context.Duration = 0.30000001192092896;
					(this.Animator as tbLargeScroller).AlphaValue = 0;
				}, () =>
				{
				});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbLargeScroller.FadeOut");
			}

		}

		private void ReleaseDesignerOutlets()
		{
		}
	}

}
