using System;
using System.Diagnostics;
using System.Reflection;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	public class WinHelper
	{
		public enum SelectDevicePopupMenuTypeEnum
		{
			None,
			Notify,
			SMS,
			Call
		}

		public const NSTrackingAreaOptions TrackingAreaOptions = (NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited);

		public static string OutputCallStack()
		{
			string text = "";
			StackFrame[] frames = new StackTrace().GetFrames();
			// Starts at 1 to skip this method's own frame.
			for (int i = 1; i < frames.Length; i++)
			{
				MethodBase method = frames[i].GetMethod();
				text = text + string.Format("No:{0}-型:{1}-方:{2}", i, method.DeclaringType.FullName, method.Name) + "\n";
			}
			return text;
		}

		public static void AnimatorViewForY(NSView view, nfloat y, Action action = null)
		{
			// If the view is already at the target, it returns before the transaction is set up,
			// so action is never invoked.
			if (view.Frame.Top == y)
			{
				return;
			}

			CATransaction.Begin();
			CATransaction.AnimationDuration = 0.3;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
			// The completion block is set before the frame change so that it fires when this
			// animation ends.
			CATransaction.CompletionBlock = action;

			((NSView) view.Animator).SetFrameOrigin(new CGPoint(view.Frame.Left, y));

			CATransaction.Commit();
		}

		public static void AnimatorViewShow(NSView view)
		{
			WinHelper.AnimatorViewForX(view, 0, null);
		}

		public static void AnimatorViewHide(NSView view)
		{
			// Moves the view two widths to the left of its superview's origin, out of sight.
			WinHelper.AnimatorViewForX(view, -2f * view.Frame.Width, null);
		}

		public static void AnimatorView(NSView view, bool showView)
		{
			if (showView)
			{
				WinHelper.AnimatorViewForX(view, 0, null);
				return;
			}
			WinHelper.AnimatorViewForX(view, -2f * view.Frame.Width, null);
		}

		/// <summary>
		/// Every animator change made inside action shares this duration and easing.
		/// </summary>
		public static void AnimatorView(Action action, float duration)
		{
			CATransaction.Begin();
			CATransaction.AnimationDuration = (double) duration;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
			action();
			CATransaction.Commit();
		}

		public static void StartAnimation(NSWindowController ctrl, CGRect frame)
		{
			CATransaction.Begin();
			CATransaction.AnimationDuration = 0.4;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);

			((NSWindow) ((NSPanel) ctrl.Window.Animator)).SetFrame(frame, true);
			CATransaction.Commit();
		}

		public static void AnimatorViewForX(NSView view, nfloat x, Action action = null)
		{
			// As in AnimatorViewForY, no animation runs and action is skipped when x already
			// matches.
			if (view.Frame.Left == x)
			{
				return;
			}

			CATransaction.Begin();
			CATransaction.AnimationDuration = 0.3;
			CATransaction.CompletionBlock = action;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);

			((NSView) view.Animator).SetFrameOrigin(new CGPoint(x, view.Frame.Top));

			CATransaction.Flush();
			CATransaction.Commit();
		}

		/// <summary>
		/// Builds a popup menu from titles joined by "|", where "-" stands for a separator. keys,
		/// joined the same way, gives each item its MenuKey, so a separator keeps an empty slot:
		/// titles "Mute|-|Mute all" go with keys "disable||disable_all". Every item calls action
		/// and carries tag and identifier.
		/// </summary>
		public static NSMenu CreatePopupMenu(string identifier, string titles, EventHandler action, int tag, string keys)
		{
			var menu = new tbNSMenu();
			var titleParts = titles.Split('|');
			var keyParts = (keys ?? "").Split('|');
			for (int i = 0; i < titleParts.Length; i++)
			{
				if (titleParts[i] == "-")
				{
					menu.AddItem(NSMenuItem.SeparatorItem);
					continue;
				}
				var item = new tbNSMenuItem(titleParts[i], action, tag, i < keyParts.Length ? keyParts[i] : "");
				item.Identifier = identifier;
				menu.AddItem(item);
			}
			return menu;
		}

		/// <summary>
		/// Placeholder text for a text field in the system font of fontSize, in color (or the
		/// usual placeholder grey when null). A lineHeight above 0 fixes the line height; with
		/// centerVertically the text is raised to the middle of that line, as for a field whose
		/// own text is larger than the placeholder.
		/// </summary>
		public static NSMutableAttributedString GetPlaceholderAttributedString(NSTextField textField, string placeholder, NSTextAlignment alignment,
			int fontSize, NSColor color, int lineHeight, bool centerVertically, NSLineBreakMode lineBreakMode)
		{
			var font = ThemeFont.SystemFontOfSize(fontSize);
			var text = new NSMutableAttributedString(placeholder ?? "");
			var range = new NSRange(0, text.Length);
			var paragraphStyle = new NSMutableParagraphStyle
			{
				LineBreakMode = lineBreakMode,
				Alignment = alignment
			};
			if (lineHeight > 0)
			{
				paragraphStyle.MinimumLineHeight = lineHeight;
				paragraphStyle.MaximumLineHeight = lineHeight;
			}
			text.BeginEditing();
			text.AddAttribute(NSStringAttributeKey.Font, font, range);
			text.AddAttribute(NSStringAttributeKey.ForegroundColor, color ?? ThemeColor.FromRgba(161, 177, 198, 1), range);
			text.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
			if (centerVertically && lineHeight > fontSize)
			{
				text.AddAttribute(NSStringAttributeKey.BaselineOffset, NSNumber.FromDouble((lineHeight - fontSize) / 2.0), range);
			}
			text.EndEditing();
			return text;
		}

		/// <summary>
		/// Shows the message the service sent with its error code (-99999) in an alert.
		/// </summary>
		public static void ShowServicesErrorTip(SeldeVia.JsonObject dict)
		{
			var alert = new AirAlert(SeldeVia.Common.App_Name, "Common_OK".LocalString(), dict.GetString("msg"));
			alert.Alert.ShowWindow(null);
		}
	}
}
