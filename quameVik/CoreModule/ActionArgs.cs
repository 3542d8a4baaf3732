/*
 * Bundles one input event's action, button, touch, keyboard and wheel data as EventArgs; location
 * and size start empty.
 */
using System;
using System.Windows.Forms;
using CoreGraphics;
using SeldeVia;

namespace quameVik.CoreModule
{
	public class ActionArgs : EventArgs
	{
		public EventAction Action;
		public EventControl Control;
		public EventButton Button;
		public EventTouch TouchType;
		public CGPoint TouchLocation;
		public CGSize SizeScreen;
		public EventKeyboard KeyType;
		public scEventKeyArgs KeyEvent;
		public int WheelDelta;

		public ActionArgs ()
		{
			TouchLocation = CGPoint.Empty;
			SizeScreen = CGSize.Empty;
		}

		/// <summary>
		/// Visible only within this assembly; defaults to false.
		/// </summary>
		internal bool shouldSendAction;
	}
}
