// Stand-in for the macOS AppKit framework: NSEvent and NSTouch, holding only the members this program calls.
// An event is a state object: type, location, keys, modifier flags; no input device feeds events on this host, so whoever
// plays the user makes key events and sends them to the application (NSApplication.SendEvent) or a window (NSWindow.SendEvent).
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Register ("NSEvent", true)]
	public class NSEvent : NSObject
	{
		static readonly List<(NSEventMask mask, Func<NSEvent, NSEvent> handler, NSObject token)> monitors = new List<(NSEventMask, Func<NSEvent, NSEvent>, NSObject)> ();

		NSEvent () { }

		public virtual NSEventType Type { get; private set; }
		public virtual CGPoint LocationInWindow { get; private set; }
		public virtual NSEventModifierMask ModifierFlags { get; private set; }
		public virtual nint ClickCount { get; private set; }
		public virtual ushort KeyCode { get; private set; }
		public virtual string Characters { get; private set; } = "";
		public virtual string CharactersIgnoringModifiers { get; private set; } = "";
		public virtual nfloat DeltaX { get; private set; }
		public virtual nfloat DeltaY { get; private set; }
		public virtual nfloat ScrollingDeltaX => DeltaX;
		public virtual nfloat ScrollingDeltaY => DeltaY;
		public virtual NSEventPhase Phase { get; private set; }
		public virtual NSEventPhase MomentumPhase { get; private set; }

		// The pointer rests where it was last put; with no mouse here that is the screen's origin.
		public static CGPoint CurrentMouseLocation { get; internal set; }
		public static NSEventModifierMask CurrentModifierFlags { get; internal set; }

		public static NSEvent OtherEvent (NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum, NSGraphicsContext context, short subtype, nint data1, nint data2)
			=> new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags };

		public static NSEvent MouseEvent (NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum, NSGraphicsContext context, nint eNum, nint cCount, float pressure)
			=> new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, ClickCount = cCount };

		public static NSEvent KeyEvent (NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum, NSGraphicsContext context, string keys, string ukeys, bool isARepeat, ushort code)
			=> new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Characters = keys ?? "", CharactersIgnoringModifiers = ukeys ?? "", KeyCode = code };

		// The local monitors of the event's kind see it in turn; one that answers null swallows it.
		internal static NSEvent Monitor (NSEvent e)
		{
			(NSEventMask mask, Func<NSEvent, NSEvent> handler, NSObject token) [] all;
			lock (monitors)
				all = monitors.ToArray ();
			foreach (var m in all)
				if (e != null && ((ulong) m.mask & (1UL << (int) e.Type)) != 0)
					e = m.handler (e);
			return e;
		}

		// No touch device: an event carries no touches.
		public virtual NSSet TouchesMatchingPhase (NSTouchPhase phase, NSView view) => new NSSet ();

		public static NSObject AddLocalMonitorForEventsMatchingMask (NSEventMask mask, Func<NSEvent, NSEvent> handler)
		{
			var token = new NSObject ();
			lock (monitors)
				monitors.Add ((mask, handler, token));
			return token;
		}

		public static void RemoveMonitor (NSObject eventMonitor)
		{
			lock (monitors)
				monitors.RemoveAll (m => m.token == eventMonitor);
		}
	}

	[Register ("NSTouch", true)]
	public class NSTouch : NSObject
	{
		public virtual NSObject Identity { get; }
		public virtual CGPoint NormalizedPosition { get; }
		public virtual CGSize DeviceSize { get; }
	}
}
