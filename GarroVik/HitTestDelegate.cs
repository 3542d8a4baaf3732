/*
 * Returns the NSView found at a given CGPoint.
 */
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    public delegate NSView HitTestDelegate(CGPoint aPoint);
}
