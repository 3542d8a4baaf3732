/*
 * Describes one mouse or scroll event with its location, an optional second point, and drag and
 * scroll data. Only the location and event kind come from the constructor; the rest are set
 * afterwards.
 */
namespace GarroVik
{
	using System;
	using CoreGraphics;

	public class AirMouseEventArgs : EventArgs
	{
		public MouseEventTypeEnum MouseEventType { get; set; }

		public MouseTypeEnum MouseType { get; set; }

		public CGPoint Location { get; set; }

		public CGPoint OtherLocation { get; set; }

		public bool HasOtherPoint { get; set; }

		public bool IsScrollWhell { get; set; }

		public bool IsMouseDragged { get; set; }

		public bool IsInside { get; set; }

		public bool CanDragMove { get; set; }

		public int CrossTime { get; set; }

		public nfloat ScrollX { get; set; }

		public nfloat ScrollY { get; set; }

		public TouchEventType TouchType
		{
			get
			{
				// Maps the event kind to a touch phase: down gives Press, move gives Update, and
				// up or any other kind gives Release.
				switch (this.MouseEventType)
				{
					case MouseEventTypeEnum.MouseDown:
						return TouchEventType.Press;

					case MouseEventTypeEnum.MouseMove:
						return TouchEventType.Update;

					case MouseEventTypeEnum.MouseUp:
						return TouchEventType.Release;

					default:
						return TouchEventType.Release;
				}
			}
		}

		public AirMouseEventArgs(CGPoint location, MouseEventTypeEnum mouseType)
		{
			this.Location = location;

			this.MouseEventType = mouseType;

			// CrossTime starts at -1 until a caller assigns it.
			this.CrossTime = -1;
		}
	}
}
