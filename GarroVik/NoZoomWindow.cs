/*
 * A window that ignores zoom requests, passes key presses to a subscribed handler instead of the
 * default handling, and can center itself on its screen's visible area.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using GarroVik;

class NoZoomWindow : NSWindow
{
	public EventHandler<tbNSEventArgs> KeyDownHandler;

	public NoZoomWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : base (contentRect, aStyle, bufferingType, deferCreation, screen)
	{
		this.UseAquaAppearnce ();
	}

    public override void PerformZoom(NSObject sender)
    {
    }

	/// <summary>
	/// The base KeyDown is not called, so with no subscriber the key press is simply dropped.
	/// </summary>
	public override void KeyDown (NSEvent theEvent)
	{
		KeyDownHandler?.Invoke (this, new tbNSEventArgs (theEvent));
	}

	public void Center()
	{
		try
		{
			CGRect cGRect = Screen.VisibleFrame;
			// For example, a visible frame at X=0 and 1440 wide with an 800-wide window gives x =
			// (1440 - 800) / 2 = 320.
			SetFrameOrigin(new CGPoint(cGRect.X + (cGRect.Width - Frame.Width) / 2, cGRect.Y + (cGRect.Height - Frame.Height) / 2).ToInt());
		}
		catch (Exception ex)
		{
			GarroVik.Log.Warning(ex, "MainWindowConter.Center");
		}
	}
}
