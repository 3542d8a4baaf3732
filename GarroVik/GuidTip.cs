/*
 * A visual-effect view that raises its Resize event every time AppKit resizes it along with its
 * superview. Beside it sits a plain holder for text settings, whose defaults are centred text, the
 * theme's white colour and size 13.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
namespace GarroVik
{
	[Register("GuidTip")]
	public class GuidTip : NSVisualEffectView
	{
		#region Events
		public EventHandler Resize;
		#endregion
		#region  Constructors
		// Called when created from unmanaged code
		public GuidTip(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public GuidTip(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		// Shared initialization code
		void Initialize()
		{
		}
		#endregion

		public override void ResizeWithOldSuperviewSize(CGSize oldSize)
		{
			base.ResizeWithOldSuperviewSize(oldSize);
			// Raised after the base call has applied autoresizing. The null-conditional call skips
			// it when no handler is attached.
			Resize?.Invoke(this, EventArgs.Empty);
		}
	}

    public class GuidTextStyle
    {
		/// <summary>
		/// Whitespace-only Text also counts as empty, through the IsEmpty string extension.
		/// </summary>
		public bool IsEmpty => Text.IsEmpty();
        public string Text { get; set; } = "";
        public NSColor Color { get; set; } = ThemeColor.WhiteColor;
        public NSTextAlignment TextAlignment { get; set; } = NSTextAlignment.Center;
        public float Size { get; set; } = 13;
    }
}
