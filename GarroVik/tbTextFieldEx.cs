using System;
using Foundation;
using AppKit;
using SeldeVia;

namespace GarroVik
{
	/// <summary>
	/// 重载事件
	/// </summary>
	[Register("tbTextFieldEx")]
	public class tbTextFieldEx : NSTextField
	{
		/// <summary>
		/// When this is set, it fully replaces the base key-equivalent handling, and its return
		/// value is reported as the result.
		/// </summary>
		public KeyEquivalentEventhandler KeyEquivalentEvent;
		/// <summary>
		/// 额外守舍
		/// </summary>
		public object TagObject
		{
			get;
			set;
		}
		/// <summary>
		/// 是否可以改变范围
		/// </summary>
		public bool CanChangeRange
        {
			get;
			set;
		}
		/// <summary>
		/// 当前范围
		/// </summary>
		public NSRange? CurrentRange
		{
			get;
			set;
		}

		public tbTextFieldEx (IntPtr handle) : base(handle)
		{
		}

		public tbTextFieldEx()
		{
		}

		#region 事件处理

		/// <summary>
		/// 键盘
		/// </summary>
		/// <returns><c>true</c>, if key equivalent was performed, <c>false</c> otherwise.</returns>
		/// <param name="theEvent">The event.</param>
		public override bool PerformKeyEquivalent (NSEvent theEvent)
		{
			if (KeyEquivalentEvent != null) {
				return KeyEquivalentEvent (this,theEvent);
			}
			return base.PerformKeyEquivalent(theEvent);
		}

		/// <summary>
		/// 变化通知
		/// </summary>
		/// <param name="notification">通知.</param>
		public override void DidChange (NSNotification notification)
		{
			tbNSEventArgs e = new tbNSEventArgs(notification, EventTypeEnum.DidChange);
			if (!e.Cancel)
            {
				base.DidChange (notification);
			}
			// After each edit, the caret collapses to the saved range's start when CanChangeRange
			// is set and a range has been saved.
			if (CanChangeRange == true)
            {
				if (CurrentRange != null)
                {
					CurrentEditor.SelectedRange = new NSRange(CurrentRange.ToObject<NSRange>().Location, 0);
				}
			}

		}

		/// <summary>
		/// 键盘按键抬起
		/// </summary>
		/// <param name="theEvent">The event.</param>
		public override void KeyUp (NSEvent theEvent)
		{
			tbNSEventArgs e = new tbNSEventArgs(theEvent, EventTypeEnum.KeyUp);
			if (!e.Cancel) {
				base.KeyUp (theEvent);
			}
			// The saved range lasts only until the next key-up, so it applies to a single
			// keystroke's change.
			Clear();
		}

		/// <summary>
		/// 清除
		/// </summary>
		public void Clear()
        {
			CurrentRange = null;
		}

		#endregion

	}
}
