/*
 * A borderless toggle button with its image left of its title, built in code from a frame, an
 * image, a title and an identifier.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public sealed class tbNoActionButton : NSButton
    {
        public tbNoActionButton(CGRect rect, NSImage image, string title, string identity)
        {

            Frame = rect;
            SetButtonType(NSButtonType.Toggle);
            Image = image;
            ImagePosition = NSCellImagePosition.ImageLeft;
            Bordered = false;// 是否作为控件周围的线框,默认是true
            Alignment = NSTextAlignment.Left;
            Title = title;//设置button显示文字

            Identifier = identity;
            FocusRingType = NSFocusRingType.None;

        }

        /// <summary>
        /// The empty override swallows mouse-down, so clicking neither toggles the button nor fires
        /// its action.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
        }
    }
}
