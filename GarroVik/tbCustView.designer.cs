using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register ("tbCustView")]
	public class tbCustView : NSView
	{
        public NSColor BackgroundColor
        {
            get;
            set;
        }

		public tbCustView (IntPtr handle) : base (handle)
		{
		}

		public override void AwakeFromNib()
		{
            BackgroundColor = NSColor.White;
			base.AwakeFromNib ();
		}

		public tbCustView ()
		{
		}


		public override void DrawRect (CGRect dirtyRect)
		{
            try
            {
                using(var a = new NSAutoreleasePool())
                {
				    var p = NSBezierPath.FromRoundedRect (this.Bounds, 4, 4);
				    p.AddClip ();

                    if(this.BackgroundColor == null)
                        this.BackgroundColor = NSColor.Blue;

                    this.BackgroundColor.SetFill ();

				    // 用BackgroundColor來填滿p內容
				    p.Fill ();	

				    NSColor.LightGray.SetStroke ();
				    p.Stroke ();

                    p.Dispose();
                }
			}
			catch (Exception) 
			{
			}
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
