/*
 * Draws an overlay-style scroller with no track: a thin rounded knob in KnobColor, shaped for
 * either vertical or horizontal use. Opacity follows a fixed cycle. Scrolling, entering or moving
 * over it makes it opaque, and leaving fades it over 0.3 s. Each scroll reschedules the exported
 * fadeOut call 1.5 s later.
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
	[Register("tbScroller")]
	public class tbScroller : NSScroller
	{
		/// <summary>
		/// A public field, so callers can change the knob colour; the new colour shows on the next
		/// redraw.
		/// </summary>
		public NSColor KnobColor = NSColor.FromCalibratedWhite(0, 0.4f);


		public tbScroller()
		{
		}
		public tbScroller(IntPtr handle) : base(handle) { }

		public override float FloatValue
		{
			get => base.FloatValue;
			set
			{
				base.FloatValue = value;
				(Animator as tbScroller).AlphaValue = 1;
				// Cancelling and then rescheduling means only the last scroll's timer fires the
				// fade.
				CancelPreviousPerformRequest(this, new Selector("fadeOut"), null);
				PerformSelector(new Selector("fadeOut"), null, 1.5d);
			}
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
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
			DrawKnob();
		}

		public override void DrawKnob()
		{
			try
			{
				NSScrollView scroller = this.Superview as NSScrollView;

				// The scroll view's vertical scroller takes the vertical branch; any other
				// scroller takes the horizontal branch.
				if (scroller.HasVerticalScroller && scroller.VerticalScroller == this)
				{
					if (scroller.DocumentVisibleRect.Size.Height < scroller.ContentView.DocumentRect.Height)
					{
						CGRect rectKnob = RectForPart(NSScrollerPart.Knob);
						nfloat width = 6;
						// Keeps a 6-point strip flush with the knob's right edge. A knob at x = 0
						// with width 15 becomes x = 9 with width 6, and a radius of half the width
						// rounds the ends fully.
						nfloat knobXpoint = rectKnob.Left + rectKnob.Width - 6;
						CGRect knobRect = new CGRect(knobXpoint, rectKnob.Y, width, rectKnob.Height);

						using (NSBezierPath knobPath = NSBezierPath.FromRoundedRect(knobRect, knobRect.Width / 2, knobRect.Width / 2))
						{						
							this.KnobColor.SetFill();
							knobPath.Fill();
						}
					}
				}
				else
				{
					if (scroller.HasHorizontalScroller)
					{
						// The horizontal knob is drawn only when the document is wider than the
						// visible area.
						if (scroller.DocumentVisibleRect.Size.Width < scroller.ContentView.DocumentRect.Width)
						{
							CGRect rectKnob = RectForPart(NSScrollerPart.Knob);

							// The horizontal knob keeps its length but is 8 points high, measured
							// from the knob rectangle's Y. A radius of 4 gives it round ends.
							CGRect knobRect = new CGRect(rectKnob.Left, rectKnob.Y,    
							                              rectKnob.Width, 8);

							using (NSBezierPath knobPath = NSBezierPath.FromRoundedRect(knobRect, knobRect.Height / 2, knobRect.Height / 2))
							{							
								this.KnobColor.SetFill();
								knobPath.Fill();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Drawing errors are logged and the knob is skipped for this pass instead of
				// escaping the draw call.
				Log.Warning(ex, "tbScroller.DrawKnob");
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
					(this.Animator as tbScroller).AlphaValue = 1;
				}, () =>
				{								
				});
				CancelPreviousPerformRequest(this, new Selector("fadeOut"), null);

			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbScroller.MouseEntered");
			}

		}
		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);
			// Set without animation, so moving inside the scroller restores full opacity at once.
			this.AlphaValue = 1;
		}

		[Export("fadeOut")]
		void FadeOut()
		{
			try
			{
				NSAnimationContext.RunAnimation((context) =>
				{
					context.Duration = 0.30000001192092896;
					(this.Animator as tbScroller).AlphaValue = 0;
				}, () =>
				{
				});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "tbScroller.FadeOut");
			}

		}

		private void ReleaseDesignerOutlets()
		{
		}
	}

}
