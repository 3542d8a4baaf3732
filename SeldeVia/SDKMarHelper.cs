namespace SeldeVia
{
    /// <summary>
    /// Failure is -1 and None is 0, so the members after it count up from 1 to Ready = 6.
    /// Reordering them changes those numbers.
    /// </summary>
    public enum StatusEnum
    {
        Failure = -1,
        None,
        Connect,
        Running,
        WaitAuthorize,
        IceFailure,
        Offline,
        Ready,
        Abnormal,
        Authenticating,
        Capturing,
        ConfirmConnection,
        Connecting,
        Disconnected,
        Error,
        Fail,
        Free,
        Initialization,
        NetWorkError,
        Nothing,
        Play,
        Playing,
        Preparing,
        Reconnecting,
        RegisterWaiting,
        Ring,
        RingOk,
        Stopped,
        Unknown,
        WaitForIpauth,
        WaitingPCVerifyCode,
        WebRTCConnectWaiting,
        active,
        connectAccept,
        initial,
        screenCaptureRequest,
        // The same states under the other spellings the app sets or reads them by.
        Ok = OK,
        Unknow = Unknown,
        Contecting = Connecting,
        disconnected = Disconnected,
        offline = Offline,
        fail = Fail,
        // A cast the window has just joined (onConnectDevice) waits for its stream in None: the stream's connect and its
        // first frame go on from there.
        connected = None,
        // A share's device is Ready once added as a cast device, as its pipe opens (AirSocket.AddCastDevice).
        Busy = Ready,
        // A mirror's state from its start (AirMirror.OnStart) until its first ICE connect: a cast still connecting, which that
        // connect takes as SwitchDevice and the concurrency limit counts (AppDelegate.CheckConnectCount); a share's device
        // started so is Ready once added as a cast device, after its code check, and no second share starts meanwhile.
        Requesting = Connecting,
        // A share's states under the other names its windows and pipe read them by. It waits for the receiver's answer
        // once asked (AirDevicePipe, on the receiver's presence), connects once the receiver has set its configuration (the
        // cast window takes the connection of a share still connecting as SwitchDevice) and runs once the connection is up.
        ReadyToContinue = Ready,
        StartCastWating = ConfirmConnection,
        WaitForAccepting = ConfirmConnection,
        StartWebRTC = Connecting,
        WebRTCConnect = Connecting,
        WebRTCConnecting = Connecting,
        SwitchDevice = Connecting,
        Started = Running,
        // A connected cast or share runs: the cast window sets and reads it as OK, the Dock, the quit check and the
        // stream's stats as Running, the audio menus' loops over all casts, the device list and a mirror's close as Connected.
        OK = Running,
        Connected = Running
    }
    /// <summary>
    /// Backed by long, so a value must be cast to long, not int, when it is read or compared as a
    /// number.
    /// </summary>
    public enum RunType: long
    {
        GarroVik = 151,
        GarroVikMirror = 152,
        GarroVikBusiness = 153,
        GarroVikCast = 154,
    }
    /// <summary>
    /// Codes follow the USB HID keyboard usage page. 165 to 223 are unused here, the modifier keys
    /// take 224 to 231, and 65535 is a marker outside that page.
    /// </summary>
    public enum kHID
    {
        kHIDUsage_KeyboardErrorRollOver = 1,
        kHIDUsage_KeyboardPOSTFail = 2,
        kHIDUsage_KeyboardErrorUndefined = 3,
        kHIDUsage_KeyboardA = 4,
        kHIDUsage_KeyboardB = 5,
        kHIDUsage_KeyboardC = 6,
        kHIDUsage_KeyboardD = 7,
        kHIDUsage_KeyboardE = 8,
        kHIDUsage_KeyboardF = 9,
        kHIDUsage_KeyboardG = 10,
        kHIDUsage_KeyboardH = 11,
        kHIDUsage_KeyboardI = 12,
        kHIDUsage_KeyboardJ = 13,
        kHIDUsage_KeyboardK = 14,
        kHIDUsage_KeyboardL = 15,
        kHIDUsage_KeyboardM = 16,
        kHIDUsage_KeyboardN = 17,
        kHIDUsage_KeyboardO = 18,
        kHIDUsage_KeyboardP = 19,
        kHIDUsage_KeyboardQ = 20,
        kHIDUsage_KeyboardR = 21,
        kHIDUsage_KeyboardS = 22,
        kHIDUsage_KeyboardT = 23,
        kHIDUsage_KeyboardU = 24,
        kHIDUsage_KeyboardV = 25,
        kHIDUsage_KeyboardW = 26,
        kHIDUsage_KeyboardX = 27,
        kHIDUsage_KeyboardY = 28,
        kHIDUsage_KeyboardZ = 29,
        kHIDUsage_Keyboard1 = 30,
        kHIDUsage_Keyboard2 = 31,
        kHIDUsage_Keyboard3 = 32,
        kHIDUsage_Keyboard4 = 33,
        kHIDUsage_Keyboard5 = 34,
        kHIDUsage_Keyboard6 = 35,
        kHIDUsage_Keyboard7 = 36,
        kHIDUsage_Keyboard8 = 37,
        kHIDUsage_Keyboard9 = 38,
        kHIDUsage_Keyboard0 = 39,
        kHIDUsage_KeyboardReturnOrEnter = 40,
        kHIDUsage_KeyboardEscape = 41,
        kHIDUsage_KeyboardDeleteOrBackspace = 42,
        kHIDUsage_KeyboardTab = 43,
        kHIDUsage_KeyboardSpacebar = 44,
        kHIDUsage_KeyboardHyphen = 45,
        kHIDUsage_KeyboardEqualSign = 46,
        kHIDUsage_KeyboardOpenBracket = 47,
        kHIDUsage_KeyboardCloseBracket = 48,
        kHIDUsage_KeyboardBackslash = 49,
        kHIDUsage_KeyboardNonUSPound = 50,
        kHIDUsage_KeyboardSemicolon = 51,
        kHIDUsage_KeyboardQuote = 52,
        kHIDUsage_KeyboardGraveAccentAndTilde = 53,
        kHIDUsage_KeyboardComma = 54,
        kHIDUsage_KeyboardPeriod = 55,
        kHIDUsage_KeyboardSlash = 56,
        kHIDUsage_KeyboardCapsLock = 57,
        kHIDUsage_KeyboardF1 = 58,
        kHIDUsage_KeyboardF2 = 59,
        kHIDUsage_KeyboardF3 = 60,
        kHIDUsage_KeyboardF4 = 61,
        kHIDUsage_KeyboardF5 = 62,
        kHIDUsage_KeyboardF6 = 63,
        kHIDUsage_KeyboardF7 = 64,
        kHIDUsage_KeyboardF8 = 65,
        kHIDUsage_KeyboardF9 = 66,
        kHIDUsage_KeyboardF10 = 67,
        kHIDUsage_KeyboardF11 = 68,
        kHIDUsage_KeyboardF12 = 69,
        kHIDUsage_KeyboardPrintScreen = 70,
        kHIDUsage_KeyboardScrollLock = 71,
        kHIDUsage_KeyboardPause = 72,
        kHIDUsage_KeyboardInsert = 73,
        kHIDUsage_KeyboardHome = 74,
        kHIDUsage_KeyboardPageUp = 75,
        kHIDUsage_KeyboardDeleteForward = 76,
        kHIDUsage_KeyboardEnd = 77,
        kHIDUsage_KeyboardPageDown = 78,
        kHIDUsage_KeyboardRightArrow = 79,
        kHIDUsage_KeyboardLeftArrow = 80,
        kHIDUsage_KeyboardDownArrow = 81,
        kHIDUsage_KeyboardUpArrow = 82,
        kHIDUsage_KeypadNumLock = 83,
        kHIDUsage_KeypadSlash = 84,
        kHIDUsage_KeypadAsterisk = 85,
        kHIDUsage_KeypadHyphen = 86,
        kHIDUsage_KeypadPlus = 87,
        kHIDUsage_KeypadEnter = 88,
        kHIDUsage_Keypad1 = 89,
        kHIDUsage_Keypad2 = 90,
        kHIDUsage_Keypad3 = 91,
        kHIDUsage_Keypad4 = 92,
        kHIDUsage_Keypad5 = 93,
        kHIDUsage_Keypad6 = 94,
        kHIDUsage_Keypad7 = 95,
        kHIDUsage_Keypad8 = 96,
        kHIDUsage_Keypad9 = 97,
        kHIDUsage_Keypad0 = 98,
        kHIDUsage_KeypadPeriod = 99,
        kHIDUsage_KeyboardNonUSBackslash = 100,
        kHIDUsage_KeyboardApplication = 101,
        kHIDUsage_KeyboardPower = 102,
        kHIDUsage_KeypadEqualSign = 103,
        kHIDUsage_KeyboardF13 = 104,
        kHIDUsage_KeyboardF14 = 105,
        kHIDUsage_KeyboardF15 = 106,
        kHIDUsage_KeyboardF16 = 107,
        kHIDUsage_KeyboardF17 = 108,
        kHIDUsage_KeyboardF18 = 109,
        kHIDUsage_KeyboardF19 = 110,
        kHIDUsage_KeyboardF20 = 111,
        kHIDUsage_KeyboardF21 = 112,
        kHIDUsage_KeyboardF22 = 113,
        kHIDUsage_KeyboardF23 = 114,
        kHIDUsage_KeyboardF24 = 115,
        kHIDUsage_KeyboardExecute = 116,
        kHIDUsage_KeyboardHelp = 117,
        kHIDUsage_KeyboardMenu = 118,
        kHIDUsage_KeyboardSelect = 119,
        kHIDUsage_KeyboardStop = 120,
        kHIDUsage_KeyboardAgain = 121,
        kHIDUsage_KeyboardUndo = 122,
        kHIDUsage_KeyboardCut = 123,
        kHIDUsage_KeyboardCopy = 124,
        kHIDUsage_KeyboardPaste = 125,
        kHIDUsage_KeyboardFind = 126,
        kHIDUsage_KeyboardMute = 127,
        kHIDUsage_KeyboardVolumeUp = 128,
        kHIDUsage_KeyboardVolumeDown = 129,
        kHIDUsage_KeyboardLockingCapsLock = 130,
        kHIDUsage_KeyboardLockingNumLock = 131,
        kHIDUsage_KeyboardLockingScrollLock = 132,
        kHIDUsage_KeypadComma = 133,
        kHIDUsage_KeypadEqualSignAS400 = 134,
        kHIDUsage_KeyboardInternational1 = 135,
        kHIDUsage_KeyboardInternational2 = 136,
        kHIDUsage_KeyboardInternational3 = 137,
        kHIDUsage_KeyboardInternational4 = 138,
        kHIDUsage_KeyboardInternational5 = 139,
        kHIDUsage_KeyboardInternational6 = 140,
        kHIDUsage_KeyboardInternational7 = 141,
        kHIDUsage_KeyboardInternational8 = 142,
        kHIDUsage_KeyboardInternational9 = 143,
        kHIDUsage_KeyboardLANG1 = 144,
        kHIDUsage_KeyboardLANG2 = 145,
        kHIDUsage_KeyboardLANG3 = 146,
        kHIDUsage_KeyboardLANG4 = 147,
        kHIDUsage_KeyboardLANG5 = 148,
        kHIDUsage_KeyboardLANG6 = 149,
        kHIDUsage_KeyboardLANG7 = 150,
        kHIDUsage_KeyboardLANG8 = 151,
        kHIDUsage_KeyboardLANG9 = 152,
        kHIDUsage_KeyboardAlternateErase = 153,
        kHIDUsage_KeyboardSysReqOrAttention = 154,
        kHIDUsage_KeyboardCancel = 155,
        kHIDUsage_KeyboardClear = 156,
        kHIDUsage_KeyboardPrior = 157,
        kHIDUsage_KeyboardReturn = 158,
        kHIDUsage_KeyboardSeparator = 159,
        kHIDUsage_KeyboardOut = 160,
        kHIDUsage_KeyboardOper = 161,
        kHIDUsage_KeyboardClearOrAgain = 162,
        kHIDUsage_KeyboardCrSelOrProps = 163,
        kHIDUsage_KeyboardExSel = 164,
        /// <summary>
        /// The modifiers are separate codes starting at 224, so the 4 to 164 range never includes
        /// Shift, Control, Alt or GUI.
        /// </summary>
        kHIDUsage_KeyboardLeftControl = 224,
        kHIDUsage_KeyboardLeftShift = 225,
        kHIDUsage_KeyboardLeftAlt = 226,
        kHIDUsage_KeyboardLeftGUI = 227,
        kHIDUsage_KeyboardRightControl = 228,
        kHIDUsage_KeyboardRightShift = 229,
        kHIDUsage_KeyboardRightAlt = 230,
        kHIDUsage_KeyboardRightGUI = 231,
        kHIDUsage_Keyboard_Reserved = 65535,
    }
    /// <summary>
    /// Bit values match the AppKit modifier flags, so a raw flags word can be cast to this type
    /// unchanged.
    /// </summary>
    public enum NSEventModifierFlags : ulong
    {
        /// <summary>
        /// The low 16 bits hold device-dependent data, so the key flags start at bit 16: CapsLock =
        /// 65536.
        /// </summary>
        CapsLock = 1 << 16,
        Shift = 1 << 17,
        Control = 1 << 18,
        Option = 1 << 19,
        Command = 1 << 20,
        
        NumericPad = 1 << 21,
        Help = 1 << 22,
        Function = 1 << 23,
        
        /// <summary>
        /// ANDing with this mask keeps only bits 16 to 31, which drops the device-dependent low
        /// word before flags are compared.
        /// </summary>
        DeviceIndependentFlagsMask = 0xffff0000
    }
    /// <summary>
    /// Each member is its own bit, so several actions can be ORed into one value, for example
    /// Keyboard | Touch = 6.
    /// </summary>
    public enum EventAction : int
    {
        None = 0,
        Control = 1 << 0,
        Keyboard = 1 << 1,
        Touch = 1 << 2,
        Wheel = 1 << 3,
    }
    /// <summary>
    /// Buttons are single bits, so a combined value can carry more than one pressed button.
    /// </summary>
    public enum EventButton : int
    {
        None = 0,
        Left = 1 << 0,
        Right = 1 << 1,
        Middle = 1 << 2,
        Touch = 1 << 3,
        Cursor = 1 << 4,
    }
    public enum EventKeyboard : uint
    {
        /// <summary>
        /// Key up is 0, so it is a missing KeyDown bit rather than a flag of its own.
        /// </summary>
        KeyUp = 0,
        KeyDown = 1 << 0,
        Down = KeyDown,
        Key = KeyDown,
    }
    public enum EventTouch : uint
    {
        None = 0,
        TouchDown = 1 << 0,
        TouchMove = 1 << 1,
        /// <summary>
        /// TouchUp shares the value 0 with None, so the two cannot be told apart once they are
        /// stored as a number.
        /// </summary>
        TouchUp = 0x0,
        Wheel = 1 << 2,
        TouchPress = TouchMove,
        TouchRoll = Wheel,
    }
    public enum EventControl : ushort
    {
        None = 0,
        Mute = 1 << 5,
        VolumeUp = 1 << 6,
        VolumeDown = 1 << 7,
        Home = 1 <<10,
        Screen = 1 << 11,
        Back = 17 << 4,
        Task = 9 << 5,
    }
    /// <summary>
    /// The sign gives the scroll direction: Up is +1 and Down is -1.
    /// </summary>
    public enum EventWheel : int
    {
        None = 0,
        Up = 1,
        Down = -1,
    }
    public enum TextEncodings
    {
        Ascii,
        UTF_16,
        UTF_16BE,
        UTF8,
        GB2312,
    }
    public enum HideTypeEnum
    {
        None,
        Location,
        Visible,
    }
    public enum ScreenRotationEnum
    {
        Normal,
        Left,
        Bottom,
        Right,
        // Quarter turns are counted 0..3 (the app adds and casts them as numbers); the other
        // names of each turn share its value.
        None = Normal,
        ROTATION_0 = Normal,
        Rotation0 = Normal,
        _0 = Normal,
        ToNormal = Normal,
        portrait = Normal,
        ROTATION_90 = Left,
        To90 = Left,
        landscape = Left,
        landscapeRight = Left,
        Landscape = Left,
        verticalAntiHome = Left,
        ROTATION_180 = Bottom,
        To180 = Bottom,
        Flipped = Bottom,
        reversePortrait = Bottom,
        upsideDown = Bottom,
        ReversePortrait = Bottom,
        horizontalAntiHome = Bottom,
        ROTATION_270 = Right,
        To270 = Right,
        reverseLandscape = Right,
        landscapeLeft = Right,
        ReverseLandScape = Right,
        verticalHome = Right,
        // Scroll directions of the screenshot view, apart from the turns.
        Portrait,
        PortraitInverted,
        LandscapeInverted,
    }
    /// <summary>
    /// Units step by 1000, not 1024. Exabytes = 10^18 still fits in a long, but one more step of
    /// 1000 would go past long.MaxValue, about 9.22 * 10^18.
    /// </summary>
    public enum LinuxByteMeasure : long
    {
        Bytes = 1L,
        Kilobytes = Bytes * 1000L,
        Megabytes = Kilobytes * 1000L,
        Gigabytes = Megabytes * 1000L,
        Terabytes = Gigabytes * 1000L,
        Petabytes = Terabytes * 1000L,
        Exabytes = Petabytes * 1000L,
    }
}
