/*
 * Handler that returns a bool for a key-equivalent NSEvent from a sender.
 */
using AppKit;

namespace GarroVik
{
    public delegate bool KeyEquivalentEventhandler(object sender, NSEvent theEvent);
}
