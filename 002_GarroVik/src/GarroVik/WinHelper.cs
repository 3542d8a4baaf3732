using System;
using System.Diagnostics;
using System.Reflection;
using AppKit;
using CoreAnimation;
using CoreGraphics;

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

			((NSView) view.Animator).SetFrameOrigin(new CGPoint(x, 0f));

			CATransaction.Flush();
			CATransaction.Commit();
		}
	}
}
