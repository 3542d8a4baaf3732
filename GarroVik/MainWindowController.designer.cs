using AppKit;

using Foundation;

namespace GarroVik
{
	partial class MainWindowController
	{
		[Outlet]
		NSButton btnForgotDetail { get; set; }

		[Outlet]
		NSButton btnLogin { get; set; }

		[Outlet]
		NSButton btnShowPwd { get; set; }

		[Outlet]
		NSButton btnSignup { get; set; }

		[Outlet]
		NSButton chk_AutoLogin { get; set; }

		[Outlet]
		NSImageView imgLock { get; set; }

		[Outlet]
		NSImageView imgLogo { get; set; }

		[Outlet]
		NSImageView imgTip { get; set; }

		[Outlet]
		NSImageView imgUser { get; set; }

		[Outlet]
		NSTextField txtAccount { get; set; }

		[Outlet]
		NSSecureTextField txtPwd { get; set; }

		[Outlet]
		NSTextField txtShowPwd { get; set; }

		[Outlet]
		NSTextField txtTip { get; set; }

		[Outlet]
		WhiteView viewAccount { get; set; }

		[Outlet]
		NSView viewMain { get; set; }

		[Outlet]
		WhiteView viewPwd { get; set; }

		[Outlet]
		NSView viewTip { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (imgLogo != null) {
				imgLogo.Dispose ();
				imgLogo = null;
			}

			if (btnForgotDetail != null) {
				btnForgotDetail.Dispose ();
				btnForgotDetail = null;
			}

			if (btnLogin != null) {
				btnLogin.Dispose ();
				btnLogin = null;
			}

			if (btnShowPwd != null) {
				btnShowPwd.Dispose ();
				btnShowPwd = null;
			}

			if (btnSignup != null) {
				btnSignup.Dispose ();
				btnSignup = null;
			}

			if (chk_AutoLogin != null) {
				chk_AutoLogin.Dispose ();
				chk_AutoLogin = null;
			}

			if (imgLock != null) {
				imgLock.Dispose ();
				imgLock = null;
			}

			if (imgTip != null) {
				imgTip.Dispose ();
				imgTip = null;
			}

			if (imgUser != null) {
				imgUser.Dispose ();
				imgUser = null;
			}

			if (txtAccount != null) {
				txtAccount.Dispose ();
				txtAccount = null;
			}

			if (txtPwd != null) {
				txtPwd.Dispose ();
				txtPwd = null;
			}

			if (txtShowPwd != null) {
				txtShowPwd.Dispose ();
				txtShowPwd = null;
			}

			if (txtTip != null) {
				txtTip.Dispose ();
				txtTip = null;
			}

			if (viewAccount != null) {
				viewAccount.Dispose ();
				viewAccount = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}

			if (viewPwd != null) {
				viewPwd.Dispose ();
				viewPwd = null;
			}

			if (viewTip != null) {
				viewTip.Dispose ();
				viewTip = null;
			}
		}
	}
}
