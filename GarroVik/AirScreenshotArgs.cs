/*
 * Carries one screen update for a device: its screenshots, rotation, lock state, input-method show
 * and hide flags with text, and whether a socket error occurred.
 */
using SeldeVia;
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public class AirScreenshotArgs :EventArgs 
	{

		public AirDevice Device {get;set;}
		bool mLockScreen;
		public bool LockScreen {	get { return mLockScreen; } 	set {   mLockScreen = value; 	} }

		public List<VncScreenshot> Screenshots { get {return mScreenshot;} set { mScreenshot = value; } }
		public Boolean SocketError { get; set; }
		public SeldeVia.ScreenRotationEnum Rotation { get; set; }
		bool mShowIme = false;
		public bool ShowIme { get { return mShowIme; } set { mShowIme = value; } }
		string mShowText = string.Empty;
		public string ShowText { get { return mShowText; } set { mShowText = value; } }
		bool mHideIme = false;
		public bool HideIme { get { return mHideIme; } set { mHideIme = value; } }
		/// <summary>
		/// Starts as an empty list, so Screenshots is non-null unless a caller assigns null.
		/// </summary>
		List<VncScreenshot>  mScreenshot = new List<VncScreenshot>();
		public AirScreenshotArgs():base()
		{
		}
		/// <summary>
		/// Sets only SocketError; Screenshots still gets its empty list from the field initializer.
		/// </summary>
		public AirScreenshotArgs(Boolean socketError)
		{
			SocketError = socketError;
		}
	}
}
