/*
 * Highlights the view with a light gray rounded fill while the mouse is over it. A tracking area
 * covering the view delivers enter and exit events, which set a flag. Each change of the flag
 * marks the view for redraw, and DrawRect paints the highlight only while the flag is set.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
	[Register ("tbEmojiView")]
	public class tbEmojiView : AppKit.NSView
	{
		public tbEmojiView()
		{ 
		}

		public tbEmojiView(IntPtr handle) : base(handle)
		{
		}

		#region Properties

		bool _isMouseEntered;

		/// <summary>
		/// Setting the flag requests a redraw so the highlight appears or clears right away.
		/// </summary>
		bool IsMouseEntered
		{
			get { return _isMouseEntered; }
			set
			{
				_isMouseEntered = value;
				NeedsDisplay = true;
			}
		}

		NSTrackingArea _trackingArea;

		/// <summary>
		/// The getter builds a tracking area from the current Bounds whenever the field is null.
		/// InVisibleRect keeps it matched to the visible part of the view.
		/// </summary>
		NSTrackingArea TrackingArea
		{
			get
			{		
				if(_trackingArea ==null)
				{
					_trackingArea = new NSTrackingArea (Bounds, 
						NSTrackingAreaOptions.ActiveAlways 
						| NSTrackingAreaOptions.InVisibleRect 
						| NSTrackingAreaOptions.MouseEnteredAndExited
						| NSTrackingAreaOptions.MouseMoved,
						this, null);
				}

				return _trackingArea; 
			}
			set
			{
				_trackingArea = value;
			}
		}
		#endregion

		/// <summary>
		/// Clearing the field before AddTrackingArea makes the getter build a fresh area. Without
		/// that step, the removed area would be added back.
		/// </summary>
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();

			RemoveTrackingArea (TrackingArea);

			TrackingArea = null;
			AddTrackingArea (TrackingArea);
		}


		public override void MouseEntered (NSEvent theEvent)
		{
			base.MouseEntered (theEvent);
			 
			IsMouseEntered = true;
		}

		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);

			IsMouseEntered = false;
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			if(IsMouseEntered)
			{
				// Fills the rect being redrawn, with 4-point corner radii.
				using (NSBezierPath p = NSBezierPath.FromRoundedRect(dirtyRect, 4, 4))
				{
					NSColor.LightGray.Set();
					p.Fill();
				} 
			}
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
