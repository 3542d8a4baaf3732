/*
 * Carries one mouse event for an action view, as either the raw NSEvent or a point, plus the event
 * kind; both constructors run the parameterless one first.
 */
namespace GarroVik
{
	using System;
	using AppKit;
	using CoreGraphics;

	public class ActionViewEventArgs : EventArgs
	{
		public RotationOrietation Orietation { get; set; }

		public NSEvent theEvent { get; set; }

		public MouseEventTypeEnum MouseEventType { get; set; }

		public CGPoint Point { get; set; }

		public ActionViewEventArgs()
		{
			// Left is the default orientation, and no constructor sets another.
			this.Orietation = RotationOrietation.Left;
			this.theEvent = null;
		}

		public ActionViewEventArgs(NSEvent e, MouseEventTypeEnum eventType)
			: this()
		{
			this.theEvent = e;
			this.MouseEventType = eventType;
		}

		public ActionViewEventArgs(CGPoint point, MouseEventTypeEnum eventType)
			: this()
		{
			this.Point = point;
			this.MouseEventType = eventType;
		}
	}
}
