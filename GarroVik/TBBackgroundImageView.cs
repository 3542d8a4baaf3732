/*
 * Image view that invokes OnDragFile, passing the dragging info as sender, whenever a drag enters
 * it, then returns the base class's drag operation.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
    [Register("TBBackgroundImageView")]
    public class TBBackgroundImageView : NSImageView
    {
        public TBBackgroundImageView()
        {

        }

        public TBBackgroundImageView(IntPtr p)
            : base(p)
        {
        }

        /// <summary>
        /// Public delegate field; when it is null, drags get no notification, and handlers can be
        /// combined with +=.
        /// </summary>
        public EventHandler OnDragFile;
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            if (OnDragFile != null)
            {
                OnDragFile(sender, EventArgs.Empty);
            }
            return base.DraggingEntered(sender);
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
