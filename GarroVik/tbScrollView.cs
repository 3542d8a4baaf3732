/*
 * After each standard tiling pass, narrows the content view by ContentViewRightOffse while keeping
 * its full height, which leaves that many points free on the right. Layout errors are logged as
 * warnings.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	[Register("tbScrollView")]
	public class tbScrollView : NSScrollView
	{
		/// <summary>
		/// 右边预留边距
		/// </summary>
		public float ContentViewRightOffse
		{ 
			get; 
			set; 
		}
		public tbScrollView()
		{
			Initialize();
		}

		public tbScrollView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public tbScrollView(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		void Initialize()
		{
		}

		public override void Tile()
		{
			try {
				base.Tile();
				CGSize s = Bounds.Size;
				// The size comes from the full bounds and replaces whatever size base.Tile gave
				// the content view.
				s.Width -= (nfloat)ContentViewRightOffse;
				if (ContentView != null) {
					ContentView.SetFrameSize(s);
				}
			} catch (Exception x) {
				Log.Warning(x, "tbScrollView.Tile");
			}
		}
		void ReleaseDesignerOutlets()
		{
		}
	}
}
