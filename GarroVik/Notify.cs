/*
 * A panel exposed to Objective-C as "Notify"; every constructor routes through an empty Initialize
 * hook.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("Notify")]
	public class Notify : NSPanel
	{
		public Notify ()
		{
			Initialize ();
		}

		public Notify (nint handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public Notify (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

        /// <summary>
        /// Returning true lets the panel take keyboard focus.
        /// </summary>
        public override bool CanBecomeKeyWindow {  get {
                return true;
            } }

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
