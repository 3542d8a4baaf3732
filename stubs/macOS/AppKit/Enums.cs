// Stand-in for the macOS AppKit framework: its enums and constant sets, holding only the members this program calls.
using System;

namespace AppKit
{
	public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Justified = 3, Natural = 4 }

	public enum NSLineBreakMode : ulong { ByWordWrapping = 0, CharWrapping = 1, Clipping = 2, TruncatingHead = 3, TruncatingTail = 4, TruncatingMiddle = 5 }

	public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

	public enum NSCompositingOperation : ulong
	{
		Clear = 0, Copy = 1, SourceOver = 2, SourceIn = 3, SourceOut = 4, SourceAtop = 5, DestinationOver = 6, DestinationIn = 7,
		DestinationOut = 8, DestinationAtop = 9, Xor = 10, PlusDarker = 11, Highlight = 12, PlusLighter = 13, Multiply = 14,
		Screen = 15, Overlay = 16, Darken = 17, Lighten = 18
	}

	[Flags]
	public enum NSTrackingAreaOptions : ulong
	{
		MouseEnteredAndExited = 0x01, MouseMoved = 0x02, CursorUpdate = 0x04, ActiveWhenFirstResponder = 0x10, ActiveInKeyWindow = 0x20,
		ActiveInActiveApp = 0x40, ActiveAlways = 0x80, AssumeInside = 0x100, InVisibleRect = 0x200, EnabledDuringMouseDrag = 0x400
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		AlphaShiftKeyMask = 1 << 16, ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18, AlternateKeyMask = 1 << 19, CommandKeyMask = 1 << 20,
		NumericPadKeyMask = 1 << 21, HelpKeyMask = 1 << 22, FunctionKeyMask = 1 << 23, DeviceIndependentModifierFlagsMask = 0xffff0000
	}

	public enum NSEventType : ulong
	{
		LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4, MouseMoved = 5, LeftMouseDragged = 6, RightMouseDragged = 7,
		MouseEntered = 8, MouseExited = 9, KeyDown = 10, KeyUp = 11, FlagsChanged = 12, AppKitDefined = 13, SystemDefined = 14,
		ApplicationDefined = 15, Periodic = 16, CursorUpdate = 17, ScrollWheel = 22
	}

	[Flags]
	public enum NSEventMask : ulong
	{
		LeftMouseDown = 1 << 1, LeftMouseUp = 1 << 2, RightMouseDown = 1 << 3, RightMouseUp = 1 << 4, MouseMoved = 1 << 5,
		LeftMouseDragged = 1 << 6, RightMouseDragged = 1 << 7, MouseEntered = 1 << 8, MouseExited = 1 << 9, KeyDown = 1 << 10,
		KeyUp = 1 << 11, FlagsChanged = 1 << 12, ApplicationDefined = 1 << 15, ScrollWheel = 1 << 22, AnyEvent = ulong.MaxValue
	}

	[Flags]
	public enum NSEventPhase : ulong { None = 0, Began = 1, Stationary = 2, Changed = 4, Ended = 8, Cancelled = 16, MayBegin = 32 }

	// Virtual key codes of the keys this program names.
	public enum NSKey : ulong
	{
		Return = 0x24, Tab = 0x30, Space = 0x31, Delete = 0x33, Escape = 0x35, RightCommand = 0x36, Command = 0x37, Shift = 0x38,
		CapsLock = 0x39, Option = 0x3A, Control = 0x3B, RightShift = 0x3C, RightOption = 0x3D, RightControl = 0x3E
	}

	public enum NSWindowLevel : long { Normal = 0, Floating = 3, ModalPanel = 8, Dock = 20, MainMenu = 24, Status = 25, PopUpMenu = 101, ScreenSaver = 1000 }

	[Flags]
	public enum NSWindowStyle : ulong
	{
		Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, Utility = 1 << 4, DocModal = 1 << 6,
		NonactivatingPanel = 1 << 7, TexturedBackground = 1 << 8, UnifiedTitleAndToolbar = 1 << 12, Hud = 1 << 13,
		FullScreenWindow = 1 << 14, FullSizeContentView = 1 << 15
	}

	public enum NSBackingStore : ulong { Retained = 0, Nonretained = 1, Buffered = 2 }

	[Flags]
	public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }

	public enum NSWindowButton : ulong { CloseButton = 0, MiniaturizeButton = 1, ZoomButton = 2, ToolbarButton = 3, DocumentIconButton = 4, FullScreenButton = 7 }

	public enum NSWindowOrderingMode : long { Below = -1, Out = 0, Above = 1 }

	[Flags]
	public enum NSWindowCollectionBehavior : ulong
	{
		Default = 0, CanJoinAllSpaces = 1, MoveToActiveSpace = 2, Managed = 4, Transient = 8, Stationary = 16,
		FullScreenPrimary = 128, FullScreenAuxiliary = 256
	}

	public enum NSWindowAnimationBehavior : long { Default = 0, None = 2, DocumentWindow = 3, UtilityWindow = 4, AlertPanel = 5 }

	public enum NSCellImagePosition : ulong { NoImage = 0, ImageOnly = 1, ImageLeft = 2, ImageRight = 3, ImageBelow = 4, ImageAbove = 5, ImageOverlaps = 6 }

	public enum NSImageAlignment : ulong { Center = 0, Top = 1, TopLeft = 2, TopRight = 3, Left = 4, Bottom = 5, BottomLeft = 6, BottomRight = 7, Right = 8 }

	public enum NSImageScale : ulong { ProportionallyDown = 0, AxesIndependently = 1, None = 2, ProportionallyUpOrDown = 3 }

	public enum NSImageInterpolation : ulong { Default = 0, None = 1, Low = 2, High = 3, Medium = 4 }

	public enum NSButtonType : ulong { MomentaryLightButton = 0, PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4, MomentaryChange = 5, OnOff = 6, MomentaryPushIn = 7 }

	public enum NSBezelStyle : ulong { Rounded = 1, RegularSquare = 2, ShadowlessSquare = 6, SmallSquare = 10, Inline = 15 }

	[Flags]
	public enum NSDragOperation : ulong { None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, Move = 16, Delete = 32, All = ulong.MaxValue }

	public enum NSRectEdge : ulong { MinXEdge = 0, MinYEdge = 1, MaxXEdge = 2, MaxYEdge = 3 }

	public enum NSFocusRingType : ulong { Default = 0, None = 1, Exterior = 2 }

	public enum NSLineCapStyle : ulong { Butt = 0, Round = 1, Square = 2 }

	public enum NSLineJoinStyle : ulong { Miter = 0, Round = 1, Bevel = 2 }

	public enum NSWindingRule : ulong { NonZero = 0, EvenOdd = 1 }

	public enum NSLigatureType : long { None = 0, Default = 1, All = 2 }

	public enum NSTextLayoutOrientation : long { Horizontal = 0, Vertical = 1 }

	[Flags]
	public enum NSStringDrawingOptions : ulong { UsesLineFragmentOrigin = 1, UsesFontLeading = 2, DisableScreenFontSubstitution = 4, UsesDeviceMetrics = 8, OneShot = 16, TruncatesLastVisibleLine = 32 }

	[Flags]
	public enum NSFontTraitMask : ulong { Italic = 1, Bold = 2, Unbold = 4, NonStandardCharacterSet = 8, Narrow = 16, Expanded = 32, Condensed = 64, SmallCaps = 128, Poster = 256, Compressed = 512, FixedPitch = 1024, Unitalic = 1 << 24 }

	[Flags]
	public enum NSUnderlineStyle : long { None = 0, Single = 1, Thick = 2, Double = 9 }

	public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }

	public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }

	[Flags]
	public enum NSTouchPhase : ulong { Began = 1, Moved = 2, Stationary = 4, Ended = 8, Cancelled = 16, Touching = Began | Moved | Stationary, Any = ulong.MaxValue }

	public enum NSScrollerPart : ulong { None = 0, DecrementPage = 1, Knob = 2, IncrementPage = 3, DecrementLine = 4, IncrementLine = 5, KnobSlot = 6 }

	public enum NSVisualEffectState : long { FollowsWindowActiveState = 0, Active = 1, Inactive = 2 }

	public enum NSVisualEffectMaterial : long { AppearanceBased = 0, Light = 1, Dark = 2, Titlebar = 3 }

	public enum NSVisualEffectBlendingMode : long { BehindWindow = 0, WithinWindow = 1 }

	public enum NSSelectionGranularity : ulong { Character = 0, Word = 1, Paragraph = 2 }

	public enum NSBitmapImageFileType : ulong { Tiff = 0, Bmp = 1, Gif = 2, Jpeg = 3, Png = 4, Jpeg2000 = 5 }

	public enum NSStatusItemLength { Variable = -1, Square = -2 }

	public enum NSProgressIndicatorStyle : ulong { Bar = 0, Spinning = 1 }

	public enum NSApplicationActivationPolicy : long { Regular = 0, Accessory = 1, Prohibited = 2 }

	public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }

	public enum NSPopoverBehavior : long { ApplicationDefined = 0, Transient = 1, Semitransient = 2 }

	public static class NSFontWeight
	{
		public static readonly nfloat UltraLight = (nfloat) (-0.8);
		public static readonly nfloat Thin = (nfloat) (-0.6);
		public static readonly nfloat Light = (nfloat) (-0.4);
		public static readonly nfloat Regular = 0;
		public static readonly nfloat Medium = (nfloat) 0.23;
		public static readonly nfloat Semibold = (nfloat) 0.3;
		public static readonly nfloat Bold = (nfloat) 0.4;
	}

	public static class NSImageName
	{
		public const string RefreshTemplate = "NSRefreshTemplate";
	}
}
