/*
 * Raises WillOpenMenuEvent, with the menu as sender, before the pop-up menu opens, so subscribers
 * can act on it first.
 */
using AppKit;
using SeldeVia;
using Foundation;
using System;

namespace GarroVik
{
    [Register("tbNSPopUpButton")]
    public class tbNSPopUpButton : NSPopUpButton
    {
        public EventHandler WillOpenMenuEvent;

        public tbNSPopUpButton() {
        }
        public tbNSPopUpButton(IntPtr handle) : base(handle) {
        }
        public override void WillOpenMenu(NSMenu menu, NSEvent theEvent) {
            Log.Debug("tbNSPopUpButton.WillOpenMenu");
            WillOpenMenuEvent?.Invoke(menu, EventArgs.Empty);
        }

        public override void MouseDown(NSEvent theEvent) {
            // When Common.IsLessMacOS10x11() is true, the event is raised here, before
            // base.MouseDown opens the menu; the null check skips it when nothing is subscribed.
            if (Common.IsLessMacOS10x11() && WillOpenMenuEvent != null) {
                WillOpenMenuEvent(Menu, EventArgs.Empty);
            }
            Log.Debug("tbNSPopUpButton.MouseDown");
            base.MouseDown(theEvent);
        }
    }
}
