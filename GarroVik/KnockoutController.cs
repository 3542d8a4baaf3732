/*
 * Shows a floating notice window whose message, links and button layout depend on the
 * KnockoutTypeEnum passed to the constructor. The type constructor loads the Knockout nib, and
 * AwakeFromNib then runs control setup, text and layout, and button wiring in that order, logging
 * any exception instead of throwing it. The chosen type is kept in _showType, which the setup code
 * and the Cancel handler both read. Each button records a numeric result in CloseWindowMode before
 * closing the window: 0 for Cancel, 3 for Cancel on a deleted account, 2 for re-login.
 */
using System;
using System.Collections.Generic;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register ("KnockoutController")]
	public class KnockoutController : NSWindowController
	{
		#region private fields
		/// <summary>
		/// Set only by the type constructor, so the coder and handle constructors leave it at the
		/// enum's default value.
		/// </summary>
		private KnockoutTypeEnum _showType;

		#endregion

		#region public properties

		[Outlet]
		private NSButton btnCancel { get; set; }

		[Outlet]
		private NSButton btnReLogin { get; set; }

		[Outlet]
		private NSImageView imgIcon { get; set; }

		[Outlet]
		private NSTextField lblTitle { get; set; }

		[Outlet]
		private NSScrollView scrviewContent { get; set; }

		[Outlet]
		private NSTextView txtContent { get; set; }

		/// <summary>
		/// Disposes each connected outlet and clears it, and the null checks let a second call pass
		/// without disposing anything twice.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnReLogin != null) {
				btnReLogin.Dispose ();
				btnReLogin = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (txtContent != null) {
				txtContent.Dispose ();
				txtContent = null;
			}
			if (scrviewContent != null) {
				scrviewContent.Dispose ();
				scrviewContent = null;
			}
		}

		/// <summary>
		/// Result code set by the button handlers: 0 Cancel, 2 re-login, 3 Cancel when the account
		/// was deleted.
		/// </summary>
		public int CloseWindowMode {
			get;set;
		}

		#endregion

		#region constructors

		public KnockoutController (IntPtr handle) : base (handle) 
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public KnockoutController (NSCoder coder) : base (coder) 
		{
			Initialize ();
		}

		/// <summary>
		/// The base constructor loads the nib named Knockout, and AwakeFromNib then does the
		/// control setup.
		/// </summary>
		public KnockoutController (KnockoutTypeEnum type) : base ("Knockout")
		{
			this._showType = type;
			// For a deleted account the mode is already 3 before any button press, so closing the
			// window another way still leaves 3.
			if(this._showType== KnockoutTypeEnum.DeleteAccount)
			{
                CloseWindowMode = 3;
			}
			Initialize ();
		}

		void Initialize ()
		{
		}
		#endregion

		//strongly typed window accessor
		public new Knockout Window {
			// If the nib's window is not a Knockout, the cast throws InvalidCastException.
			get {
				return (Knockout)base.Window;
			}
		}

		void initControls()
		{
			Window.Level = NSWindowLevel.Floating;
			// Makes Return trigger Cancel, even though re-login is given first-responder status
			// below.
			Window.DefaultButtonCell = btnCancel.Cell;
			
			txtContent.SetLinkTextForeColor (ThemeColor.LinkUrlColor);
			scrviewContent.BackgroundColor = Window.BackgroundColor;
			btnReLogin.BecomeFirstResponder ();

		}

		void initControlImages()
		{
		}

		void initControlTitles()
		{
            // Any exception here is logged, and the remaining text, link and layout steps for that
            // call are skipped.
            try
            {
				using (var pool = new NSAutoreleasePool ()) {
					lblTitle.StringValue = ResourcesHelper.GetString ("KickOut_Title");
					btnCancel.Title = _showType == KnockoutTypeEnum.DeleteAccount? ("Common_OK2").LocalString() : ResourcesHelper.GetString ("KickOut_OK_Button");
					btnReLogin.Title = ResourcesHelper.GetString ("KickOut_Signin_Button");
					txtContent.SetParagraphStyle (2f, null, null, null, 13f);

                    string tips = string.Empty;
                    List<AttributeNode> attributeNodes = null;
                    // The UnBind, ChangedPwd and default messages get the current local time as
                    // HH:mm, for example 14:05, inserted through string.Format.
                    switch (_showType)
                    {
                        case KnockoutTypeEnum.UnBind:
                            tips = string.Format(ResourcesHelper.GetString("KickOut_Unbind"), DateTime.Now.ToString("HH:mm"));
                            break;
                        case KnockoutTypeEnum.ChangedPwd:
                            tips = string.Format(ResourcesHelper.GetString ("KickOut_PasswordChanged"), DateTime.Now.ToString ("HH:mm"));
                            break;
                        case KnockoutTypeEnum.RefreshTokenFail:
                            tips = ResourcesHelper.GetString("Main_Signin_Expire");
                            break;
                        case KnockoutTypeEnum.ViolationsAccount:
                            tips = ResourcesHelper.GetString("KnockOut_ViolationsAccount");
                            break;
                        case KnockoutTypeEnum.DeleteAccount:
                            tips =("Common_account_delete_tips").LocalString();
                            break;
                        default:
                            tips = string.Format(ResourcesHelper.GetString ("Cast_KickOut_Text"), DateTime.Now.ToString("HH:mm"));
                            break;
                    }
                    attributeNodes = tips.ToAttributeItems();

                    // Clears link attributes left on the existing text before the new content is
                    // set and new links are added.
                    if (txtContent.Value.Length > 0)
                    {
                        txtContent.TextStorage.RemoveAttribute (NSStringAttributeKey.Link, new NSRange (0, txtContent.Value.Length));
                    }

					var txtContentView = txtContent.ToObject<tbTextView> ();
					txtContentView.AllowsAutoResize = true;
					txtContentView.Value = attributeNodes.ToValue ();
					txtContentView.AllowsDrawInsertionPoint = false;

                    Log.Information("KnockoutController->{0}", attributeNodes.ToValue());
                    NSUrl url = null;
					var urlRange = new NSRange (0, 0);

					{
						string newPage = "";
                        string current = AirConfig.Shares.FilterLanguageName;
                        string param = WebHelper.Shares.GetBasicInfoOfUrl();
						foreach (var item in attributeNodes)
						{
							// Nodes with a key become clickable: the key is lowered before
							// matching, so ChangePassword and changepassword map to the same URL.
							if (item.Key.IsNotEmpty())
							{
								switch (item.Key.ToLower())
								{
									case "changepassword":
										newPage = string.Format(AirSetting.UrlChangePassword, current, param);
										break;
									case "clickhere":
										newPage = WebHelper.Shares.AppendBasicInfoToUrl(AirSetting.UrlCastRequestHelp, true, true);
										break;
								}

								url = new NSUrl (newPage);
								// The link covers the node's own text, starting at its Location
								// and running for its Value length.
								urlRange = new NSRange (item.Location, item.Value.Length);
								txtContent.TextStorage.AddAttribute (NSStringAttributeKey.Link, url, urlRange);
							}
						}
					}



					// Buttons are right-aligned against a 6-point margin. For example, with a
					// 400-wide window and Cancel fitting at 80, Cancel is widened to the 100
					// minimum and placed at x = 294.
					nfloat btnRight = Window.Frame.Width - 6;
					if (_showType == KnockoutTypeEnum.ChangedPwd) 
					{
						btnCancel.Hidden = true;
						btnReLogin.SizeToFit ();
						// Buttons narrower than 100 points after SizeToFit are widened to 100,
						// keeping their height.
						if (btnReLogin.Frame.Width < 100) {
							btnReLogin.SetFrameSize (new CGSize (100, btnReLogin.Frame.Size.Height).ToInt ());

						}
						btnRight = btnRight - btnReLogin.Frame.Width;
						btnReLogin.SetFrameOrigin (new CGPoint (btnRight, btnReLogin.Frame.Y).ToInt ());

					} 
					else
					{
						btnCancel.SizeToFit ();
						if (btnCancel.Frame.Width < 100) {
							btnCancel.SetFrameSize (new CGSize (100, btnCancel.Frame.Size.Height).ToInt ());
						}
						btnRight = btnRight - btnCancel.Frame.Width;
						btnCancel.SetFrameOrigin (new CGPoint (btnRight, btnCancel.Frame.Y).ToInt ());

						btnReLogin.SizeToFit ();
						if (btnReLogin.Frame.Width < 100) {
							btnReLogin.SetFrameSize (new CGSize (100, btnReLogin.Frame.Size.Height).ToInt ());

						}
						// Re-login sits flush against Cancel's left edge. Continuing the example,
						// a 100-wide re-login button goes at x = 194.
						btnRight = btnCancel.Frame.Left - btnReLogin.Frame.Width;
						btnReLogin.SetFrameOrigin (new CGPoint (btnRight, btnReLogin.Frame.Y).ToInt ());
					}

                    // Re-login is still sized and placed first, so its frame stays consistent when
                    // it is later unhidden.
                    btnReLogin.Hidden = (_showType == KnockoutTypeEnum.ViolationsAccount || _showType == KnockoutTypeEnum.DeleteAccount);//账户关闭
				}
			}
            catch (Exception ex)
            {
                Log.Warning(ex, "KnockoutController.initControlTitles");
            }
		}

		void initControlActions()
		{
			// Removing the handler before adding it keeps a repeated call from attaching the same
			// handler twice.
			btnCancel.Activated -= btnCancel_Activated;
			btnCancel.Activated += btnCancel_Activated;
			btnReLogin.Activated -= btnReLogin_Activated;
			btnReLogin.Activated += btnReLogin_Activated;
		}


		void btnCancel_Activated (object sender, EventArgs e)
		{
			// Mirrors the constructor: Cancel on a deleted account reports 3 rather than 0.
			if(_showType== KnockoutTypeEnum.DeleteAccount)
			{
				CloseWindowMode = 3;
			}
			else
			{
				CloseWindowMode = 0;
			}
			Close ();
		}
		void btnReLogin_Activated (object sender, EventArgs e)
		{
			CloseWindowMode = 2;
			Close ();
		}

		/// <summary>
		/// Outlets are connected only once the nib has loaded, so setup runs here. If initControls
		/// throws, the title, action and image steps do not run.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			try
			{
				initControls ();
				initControlTitles ();
				initControlActions ();
				initControlImages ();
			}
			catch (Exception ex) {
				Log.Warning (ex, "AwakeFromNib");
			}
		}
	}
}
