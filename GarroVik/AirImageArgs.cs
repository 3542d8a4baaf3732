/*
 * Pairs an APK identifier string with its icon image for event handlers.
 */
using System;
using AppKit;

namespace GarroVik
{
	public class AirImageArgs : EventArgs
	{
		public String ApkID { get; set; }
		public NSImage Icon { get; set; }
		public AirImageArgs (String apkid, NSImage icon)
		{
			this.ApkID = apkid;
			this.Icon = icon;
		}
	}
}
