/*
 * Shows message boxes on macOS with an NSAlert. Every Show overload fills in defaults and calls
 * ShowCore, which copies its arguments into a ct instance. Off the main thread, ShowCore sends
 * ct.sy to the main thread with InvokeOnMainThread, which waits for it, then returns the result
 * that ShowCoreUI wrote back into ct; on the main thread it calls ShowCoreUI directly.
 * SetIconStyle and SetMsgButton translate the WinForms icon and button choices into NSAlert
 * settings.
 */
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace System.Windows.Forms
{
	/// <summary>
	/// Message box.
	/// </summary>
	public partial class MessageBox
	{
		/// <summary>
		/// Maps Information to Informational, Warning to Warning and Error to Critical; any other
		/// value falls back to Informational.
		/// </summary>
		private static void SetIconStyle(NSAlert alert, MessageBoxIcon iconStyle)
		{
			switch (iconStyle)
			{
				case MessageBoxIcon.Information:
					alert.AlertStyle = NSAlertStyle.Informational;
					break;
				case MessageBoxIcon.Warning:
					alert.AlertStyle = NSAlertStyle.Warning;
					break;
				case MessageBoxIcon.Error:
					alert.AlertStyle = NSAlertStyle.Critical;
					break;
				default:
					alert.AlertStyle = NSAlertStyle.Informational;
					break;
			}
		}

		/// <summary>
		/// Adds one alert button per result and returns the results in the same order the buttons
		/// were added, so a button's position indexes its DialogResult. A style not listed in the
		/// switch adds no buttons and returns an empty list.
		/// </summary>
		private static List<DialogResult> SetMsgButton(NSAlert alert, MessageBoxButtons buttonStyle, string[] arrButtonText)
		{
			List<DialogResult> arrButtonResult = new List<DialogResult>();

			switch (buttonStyle)
			{
				case MessageBoxButtons.OK:
					arrButtonResult.Add(DialogResult.OK);
					break;
				case MessageBoxButtons.OKCancel:
					arrButtonResult.Add(DialogResult.OK);
					arrButtonResult.Add(DialogResult.Cancel);
					break;
				case MessageBoxButtons.YesNo:
					arrButtonResult.Add(DialogResult.Yes);
					arrButtonResult.Add(DialogResult.No);
					break;
				case MessageBoxButtons.YesNoCancel:
					arrButtonResult.Add(DialogResult.Yes);
					arrButtonResult.Add(DialogResult.No);
					arrButtonResult.Add(DialogResult.Cancel);
					break;
				case MessageBoxButtons.RetryCancel:
					arrButtonResult.Add(DialogResult.Retry);
					arrButtonResult.Add(DialogResult.Cancel);
					break;
				case MessageBoxButtons.AbortRetryIgnore:
					arrButtonResult.Add(DialogResult.Abort);
					arrButtonResult.Add(DialogResult.Retry);
					arrButtonResult.Add(DialogResult.Ignore);
					break;
			}

			int iIndex = 0;

			foreach (DialogResult res in arrButtonResult)
			{
				string sName = string.Empty;

				// Custom texts apply by position; a null array, an array shorter than the button
				// count, or a null or empty entry falls back to the enum name. Example:
				// YesNoCancel with {"Save", ""} gives Save, No, Cancel.
				if ((arrButtonText != null) && (iIndex < arrButtonText.Length))
				{
					sName = arrButtonText[iIndex];
				}
				else
				{
					sName = res.ToString();
				}

				if (string.IsNullOrEmpty(sName))
				{
					sName = res.ToString();
				}

				alert.AddButton(sName);
				iIndex++;
			}

			return arrButtonResult;
		}

		public static DialogResult ShowCore(object owner, string msgText, string caption, MessageBoxButtons buttonStyle, MessageBoxIcon iconStyle, string[] arrButtonText = null, NSImage iconImage = null, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			// The holder lets the arguments and the result travel through a parameterless callback
			// to the main thread.
			ct ct=new ct();
			ct.owner = owner;
			ct.msgText = msgText;
			ct.caption = caption;
			ct.buttonStyle = buttonStyle;
			ct.iconStyle = iconStyle;
			ct.arrButtonText = arrButtonText;
			ct.iconImage = iconImage;
			ct.defaultButton = defaultButton;
			// Starts as None, so this is what comes back if the UI call leaves the result unset.
			ct.result = DialogResult.None;
			
			if (! NSThread.IsMain)
			{
                // InvokeOnMainThread blocks until sy has run, so ct.result already holds the UI
                // call's output when it is read on the next line.
                NSBundle.MainBundle.InvokeOnMainThread(ct.sy);
                return ct.result;
            }
			else
			{
				// Passing ct.result by ref lets this path use the same result field as the
				// marshalled path.
				return ShowCoreUI(ct.owner, ct.msgText, ct.caption, ct.buttonStyle, ct.iconStyle, ref ct.result, ct.arrButtonText, ct.iconImage, ct.defaultButton);
			}
		}
		
		
		/// <summary>
		/// Fields mirror ShowCore's parameters one to one; sy replays the call and stores the
		/// choice in result through the ref argument.
		/// </summary>
		private sealed class ct 
		{
			public object owner;
			public string msgText ;
			public string caption  ;
			public MessageBoxButtons buttonStyle ;
			public MessageBoxIcon iconStyle ;
			public DialogResult result ;
			public string[] arrButtonText ;
			public NSImage iconImage ;
			public MessageBoxDefaultButton defaultButton ;
			
			internal void sy()
			{
					MessageBox.ShowCoreUI(owner, msgText, caption, buttonStyle, iconStyle, ref result, arrButtonText, iconImage, defaultButton);
            }
        }

		/// <summary>
		/// Each Show overload forwards to ShowCore; omitted arguments become a null owner, an empty
		/// caption, the OK button, the Information icon, default button texts, no custom image and
		/// Button1 as the default button.
		/// </summary>
		public static DialogResult Show(string msgText)
		{
			return ShowCore(null, msgText, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information, null, null, MessageBoxDefaultButton.Button1);
		}
		public static DialogResult Show(object owner, string msgText)
		{
			return ShowCore(owner, msgText, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information, null, null, MessageBoxDefaultButton.Button1);
		}
		public static DialogResult Show(string msgText, string caption)
		{
			return ShowCore(null, msgText, caption, MessageBoxButtons.OK, MessageBoxIcon.Information, null, null, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(object owner, string msgText, string caption)
		{
			return ShowCore(owner, msgText, caption, MessageBoxButtons.OK, MessageBoxIcon.Information, null, null, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(string msgText, string caption, MessageBoxButtons buttonSytle)
		{
			return ShowCore(null, msgText, caption, buttonSytle, MessageBoxIcon.Information, null, null, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(object owner, string msgText, string caption, MessageBoxButtons buttonSytle)
		{
			return ShowCore(owner, msgText, caption, buttonSytle, MessageBoxIcon.Information, null, null, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(string msgText, string caption, MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle)
		{
			return ShowCore(null, msgText, caption, buttonSytle, iconStyle, null, null, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(object owner, string msgText, string caption, MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle)
		{
			return ShowCore(owner, msgText, caption, buttonSytle, iconStyle, null, null, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(string msgText, string caption, MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle, string[] arrButtonText)
		{
			return ShowCore(null, msgText, caption, buttonSytle, iconStyle, arrButtonText, null, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult Show(object owner, string msgText, string caption, MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle, string[] arrButtonText)
		{
			return ShowCore(owner, msgText, caption, buttonSytle, iconStyle, arrButtonText, null, MessageBoxDefaultButton.Button1);
		}
	}
}
