// Stand-in for the macOS AppKit framework: its enums and constant sets, holding only the members this program calls.
using System;

namespace AppKit
{
	public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Natural = 4 }

	public enum NSLineBreakMode : ulong { ByWordWrapping = 0, CharWrapping = 1, Clipping = 2, TruncatingTail = 4, TruncatingMiddle = 5 }

	public enum NSCellStateValue : long { Off = 0, On = 1 }

	public enum NSCompositingOperation : ulong
	{
		Copy = 1, SourceOver = 2, SourceOut = 4, PlusDarker = 11, Highlight = 12, Lighten = 18
	}

	[Flags]
	public enum NSTrackingAreaOptions : ulong
	{
		MouseEnteredAndExited = 0x01, MouseMoved = 0x02, CursorUpdate = 0x04, ActiveInActiveApp = 0x40, ActiveAlways = 0x80,
		InVisibleRect = 0x200, EnabledDuringMouseDrag = 0x400
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18, AlternateKeyMask = 1 << 19, CommandKeyMask = 1 << 20,
		DeviceIndependentModifierFlagsMask = 0xffff0000
	}

	public enum NSEventType : ulong
	{
		LeftMouseDown = 1, LeftMouseUp = 2, RightMouseUp = 4, LeftMouseDragged = 6, RightMouseDragged = 7, KeyDown = 10, KeyUp = 11,
		ApplicationDefined = 15
	}

	[Flags]
	public enum NSEventMask : ulong
	{
		LeftMouseUp = 1 << 2, RightMouseUp = 1 << 4, MouseMoved = 1 << 5, LeftMouseDragged = 1 << 6, RightMouseDragged = 1 << 7,
		KeyDown = 1 << 10, KeyUp = 1 << 11, FlagsChanged = 1 << 12
	}

	[Flags]
	public enum NSEventPhase : ulong { None = 0, Began = 1, Changed = 4, Ended = 8 }

	// The virtual key codes of the keyboard; a hot key is shown by its key's name.
	public enum NSKey : ulong
	{
		A = 0x00, S = 0x01, D = 0x02, F = 0x03, H = 0x04, G = 0x05, Z = 0x06, X = 0x07, C = 0x08, V = 0x09, B = 0x0B, Q = 0x0C, W = 0x0D,
		E = 0x0E, R = 0x0F, Y = 0x10, T = 0x11, D1 = 0x12, D2 = 0x13, D3 = 0x14, D4 = 0x15, D6 = 0x16, D5 = 0x17, Equal = 0x18, D9 = 0x19,
		D7 = 0x1A, Minus = 0x1B, D8 = 0x1C, D0 = 0x1D, RightBracket = 0x1E, O = 0x1F, U = 0x20, LeftBracket = 0x21, I = 0x22, P = 0x23,
		Return = 0x24, L = 0x25, J = 0x26, Quote = 0x27, K = 0x28, Semicolon = 0x29, Backslash = 0x2A, Comma = 0x2B, Slash = 0x2C, N = 0x2D,
		M = 0x2E, Period = 0x2F, Tab = 0x30, Space = 0x31, Grave = 0x32, Delete = 0x33, Escape = 0x35, RightCommand = 0x36, Command = 0x37,
		Shift = 0x38, CapsLock = 0x39, Option = 0x3A, Control = 0x3B, RightShift = 0x3C, RightOption = 0x3D, RightControl = 0x3E,
		Function = 0x3F, F17 = 0x40, KeypadDecimal = 0x41, KeypadMultiply = 0x43, KeypadPlus = 0x45, KeypadClear = 0x47, VolumeUp = 0x48,
		VolumeDown = 0x49, Mute = 0x4A, KeypadDivide = 0x4B, KeypadEnter = 0x4C, KeypadMinus = 0x4E, F18 = 0x4F, F19 = 0x50, KeypadEquals = 0x51,
		Keypad0 = 0x52, Keypad1 = 0x53, Keypad2 = 0x54, Keypad3 = 0x55, Keypad4 = 0x56, Keypad5 = 0x57, Keypad6 = 0x58, Keypad7 = 0x59,
		F20 = 0x5A, Keypad8 = 0x5B, Keypad9 = 0x5C, F5 = 0x60, F6 = 0x61, F7 = 0x62, F3 = 0x63, F8 = 0x64, F9 = 0x65, F11 = 0x67, F13 = 0x69,
		F16 = 0x6A, F14 = 0x6B, F10 = 0x6D, F12 = 0x6F, F15 = 0x71, Help = 0x72, Home = 0x73, PageUp = 0x74, ForwardDelete = 0x75, F4 = 0x76,
		End = 0x77, F2 = 0x78, PageDown = 0x79, F1 = 0x7A, LeftArrow = 0x7B, RightArrow = 0x7C, DownArrow = 0x7D, UpArrow = 0x7E
	}

	public enum NSWindowLevel : long { Normal = 0, Floating = 3, Status = 25, ScreenSaver = 1000 }

	[Flags]
	public enum NSWindowStyle : ulong
	{
		Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, NonactivatingPanel = 1 << 7, FullScreenWindow = 1 << 14,
		FullSizeContentView = 1 << 15
	}

	public enum NSBackingStore : ulong { Buffered = 2 }

	[Flags]
	public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }

	public enum NSWindowButton : ulong { CloseButton = 0, MiniaturizeButton = 1, ZoomButton = 2, FullScreenButton = 7 }

	public enum NSWindowOrderingMode : long { Below = -1, Above = 1 }

	[Flags]
	public enum NSWindowCollectionBehavior : ulong
	{
		CanJoinAllSpaces = 1, Stationary = 16, FullScreenPrimary = 128, FullScreenAuxiliary = 256
	}

	public enum NSWindowAnimationBehavior : long { AlertPanel = 5 }

	public enum NSCellImagePosition : ulong { NoImage = 0, ImageOnly = 1, ImageLeft = 2, ImageRight = 3, ImageAbove = 5, ImageOverlaps = 6 }

	public enum NSImageAlignment : ulong { Left = 4, Right = 8 }

	public enum NSImageInterpolation : ulong { Medium = 4 }

	public enum NSButtonType : ulong { PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4, OnOff = 6, MomentaryPushIn = 7 }

	public enum NSBezelStyle : ulong { Rounded = 1, RegularSquare = 2 }

	[Flags]
	public enum NSDragOperation : ulong { None = 0, Copy = 1 }

	public enum NSRectEdge : ulong { MinXEdge = 0, MinYEdge = 1, MaxXEdge = 2, MaxYEdge = 3 }

	public enum NSFocusRingType : ulong { None = 1 }

	public enum NSLineCapStyle : ulong { Round = 1 }

	public enum NSLineJoinStyle : ulong { Round = 1 }

	public enum NSWindingRule : ulong { EvenOdd = 1 }

	public enum NSLigatureType : long { Default = 1 }

	public enum NSTextLayoutOrientation : long { Horizontal = 0 }

	[Flags]
	public enum NSStringDrawingOptions : ulong { UsesLineFragmentOrigin = 1, UsesFontLeading = 2, TruncatesLastVisibleLine = 32 }

	[Flags]
	public enum NSFontTraitMask : ulong { Italic = 1, Bold = 2, FixedPitch = 1024 }

	[Flags]
	public enum NSUnderlineStyle : long { None = 0, Single = 1 }

	public enum NSAlertButtonReturn : long { First = 1000 }

	[Flags]
	public enum NSTouchPhase : ulong { Began = 1, Moved = 2, Stationary = 4, Ended = 8, Touching = Began | Moved | Stationary }

	public enum NSScrollerPart : ulong { Knob = 2, KnobSlot = 6 }

	public enum NSVisualEffectState : long { Active = 1 }

	public enum NSVisualEffectMaterial : long { Dark = 2 }

	public enum NSVisualEffectBlendingMode : long { WithinWindow = 1 }

	public enum NSSelectionGranularity : ulong { }

	public enum NSBitmapImageFileType : ulong { Tiff = 0, Png = 4 }

	public enum NSStatusItemLength { Square = -2 }

	public enum NSProgressIndicatorStyle : ulong { Spinning = 1 }

	public enum NSApplicationActivationPolicy : long { Regular = 0 }

	public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1 }

	public enum NSPopoverBehavior : long { ApplicationDefined = 0, Transient = 1 }

	public static class NSFontWeight
	{
		public static readonly nfloat Thin = (nfloat) (-0.6);
		public static readonly nfloat Regular = 0;
		public static readonly nfloat Bold = (nfloat) 0.4;
	}

	public enum NSImageName
	{
		RefreshTemplate,
	}

	public struct NSEdgeInsets
	{
		public nfloat Top, Left, Bottom, Right;
	}
}
