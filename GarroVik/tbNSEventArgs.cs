/*
 * General-purpose event arguments for window and view events. Each constructor fills only one or
 * two fields, so a reader must know which constructor the raiser used.
 */
namespace GarroVik
{
	using System;
	using AppKit;
	using CoreGraphics;
	using Foundation;

	public class tbNSEventArgs : EventArgs
	{
		public object Arg { get; set; }

		public EventTypeEnum EventType { get; set; }

		public NSEvent EventArg { get; set; }

		public bool Cancel { get; set; }

		public CGRect NewFrame { get; set; }

		/// <summary>
		/// KeyUp is the mask unless the NSEvent-and-mask constructor supplies another.
		/// </summary>
		public NSEventMask EventMask { get; set; } = NSEventMask.KeyUp;

		public float NewHeight { get; set; }

		public int LastKeyCode { get; set; }

		public NSNotification Notification { get; set; }

		public tbNSEventArgs(NSEvent eventArg, NSEventMask eventMask)
		{
			this.EventArg = eventArg;

			this.EventMask = eventMask;
		}

		public tbNSEventArgs(object eventArg)
		{
			this.Arg = eventArg;
		}

		public tbNSEventArgs(NSEvent eventArg, EventTypeEnum eventType)
		{
			this.EventArg = eventArg;

			this.EventType = eventType;
		}

		public tbNSEventArgs(NSNotification notification, EventTypeEnum eventType)
		{
			this.Notification = notification;

			this.EventType = eventType;
		}

		public tbNSEventArgs(float newHeight)
		{
			this.NewHeight = newHeight;
		}

		/// <summary>
		/// Carries only the last key code; every other field keeps its default.
		/// </summary>
		public tbNSEventArgs(int lastKeyCode)
		{
			this.LastKeyCode = lastKeyCode;
		}
	}
}
