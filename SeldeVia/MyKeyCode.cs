/*
 * Converts macOS virtual key codes into USB HID keyboard usage IDs and defines plain data carriers
 * for keyboard input and device details. GetHIDKeyCodeForMacOS is a stateless static lookup: it
 * casts the incoming code to the kVK enum and returns the matching usage byte, or 0 for any key it
 * does not list. BluetoothKeyboardEventArgs holds one keyboard event as a native NSEvent, a
 * Windows Forms Keys value or a text string. iOsDeviceProductInfo groups a product type, a device
 * type and a screen-sized CGSize. None of these types share state or depend on call order.
 */
using System;
using System.Windows.Forms;
using AppKit;
using Serilog.Core;
using System.Net.Sockets;

namespace SeldeVia
{
    public class MyKeyCode
    {
        /// <summary>
        /// Every value returned comes from the Keyboard/Keypad page of the USB HID usage tables, so
        /// the result always fits in a byte; the highest value mapped here is 0xE6.
        /// </summary>
        public static byte GetHIDKeyCodeForMacOS(ushort keyCode)
        {
            // Casting a ushort to the enum never fails, so a code with no matching member falls
            // through to the default case instead of throwing.
            switch ((kVK)keyCode)
            {
                // Letters run in order from A at 0x04 to Z at 0x1D, one step per letter; for
                // example, H is 0x04 + 7 = 0x0B.
                case kVK.kVK_ANSI_A:
                    return 0x04;
                case kVK.kVK_ANSI_B:
                    return 0x05;
                case kVK.kVK_ANSI_C:
                    return 0x06;
                case kVK.kVK_ANSI_D:
                    return 0x07;
                case kVK.kVK_ANSI_E:
                    return 0x08;
                case kVK.kVK_ANSI_F:
                    return 0x09;
                case kVK.kVK_ANSI_G:
                    return 0x0A;
                case kVK.kVK_ANSI_H:
                    return 0x0B;
                case kVK.kVK_ANSI_I:
                    return 0x0C;
                case kVK.kVK_ANSI_J:
                    return 0x0D;
                case kVK.kVK_ANSI_K:
                    return 0x0E;
                case kVK.kVK_ANSI_L:
                    return 0x0F;
                case kVK.kVK_ANSI_M:
                    return 0x10;
                case kVK.kVK_ANSI_N:
                    return 0x11;
                case kVK.kVK_ANSI_O:
                    return 0x12;
                case kVK.kVK_ANSI_P:
                    return 0x13;
                case kVK.kVK_ANSI_Q:
                    return 0x14;
                case kVK.kVK_ANSI_R:
                    return 0x15;
                case kVK.kVK_ANSI_S:
                    return 0x16;
                case kVK.kVK_ANSI_T:
                    return 0x17;
                case kVK.kVK_ANSI_U:
                    return 0x18;
                case kVK.kVK_ANSI_V:
                    return 0x19;
                case kVK.kVK_ANSI_W:
                    return 0x1A;
                case kVK.kVK_ANSI_X:
                    return 0x1B;
                case kVK.kVK_ANSI_Y:
                    return 0x1C;
                case kVK.kVK_ANSI_Z:
                    return 0x1D;
                // HID orders the digits 1 through 9 first and puts 0 last. So 1 is 0x1E, 9 is 0x1E
                // + 8 = 0x26, and 0 is 0x27.
                case kVK.kVK_ANSI_1:
                    return 0x1E;
                case kVK.kVK_ANSI_2:
                    return 0x1F;
                case kVK.kVK_ANSI_3:
                    return 0x20;
                case kVK.kVK_ANSI_4:
                    return 0x21;
                case kVK.kVK_ANSI_5:
                    return 0x22;
                case kVK.kVK_ANSI_6:
                    return 0x23;
                case kVK.kVK_ANSI_7:
                    return 0x24;
                case kVK.kVK_ANSI_8:
                    return 0x25;
                case kVK.kVK_ANSI_9:
                    return 0x26;
                case kVK.kVK_ANSI_0:
                    return 0x27;
                case kVK.kVK_Return:
                    return 0x28;
                case kVK.kVK_Escape:
                    return 0x29;
                // On a Mac keyboard, the key macOS names Delete erases backwards, so it maps to
                // HID 0x2A (Backspace). Forward delete is mapped separately, further down.
                case kVK.kVK_Delete:
                    return 0x2A;
                case kVK.kVK_Tab:
                    return 0x2B;
                case kVK.kVK_Space:
                    return 0x2C;
                case kVK.kVK_ANSI_Minus:
                    return 0x2D;
                case kVK.kVK_ANSI_Equal:
                    return 0x2E;
                case kVK.kVK_ANSI_LeftBracket:
                    return 0x2F;
                case kVK.kVK_ANSI_RightBracket:
                    return 0x30;
                case kVK.kVK_ANSI_Backslash:
                    return 0x31;
                case kVK.kVK_ANSI_Quote:
                    return 0x34;
                case kVK.kVK_ANSI_Grave:
                    return 0x35;
                case kVK.kVK_ANSI_Comma:
                    return 0x36;
                case kVK.kVK_ANSI_Period:
                    return 0x37;
                case kVK.kVK_ANSI_Slash:
                    return 0x38;
                // Semicolon appears out of sequence here, but the switch matches by value, so the
                // order of the cases has no effect on the result.
                case kVK.kVK_ANSI_Semicolon:
                    return 0x33;
                case kVK.kVK_CapsLock:
                    return 0x39;
                // F1 to F12 are consecutive: F1 is 0x3A and F12 is 0x3A + 11 = 0x45. F13 to F20
                // use a separate block further down.
                case kVK.kVK_F1:
                    return 0x3A;
                case kVK.kVK_F2:
                    return 0x3B;
                case kVK.kVK_F3:
                    return 0x3C;
                case kVK.kVK_F4:
                    return 0x3D;
                case kVK.kVK_F5:
                    return 0x3E;
                case kVK.kVK_F6:
                    return 0x3F;
                case kVK.kVK_F7:
                    return 0x40;
                case kVK.kVK_F8:
                    return 0x41;
                case kVK.kVK_F9:
                    return 0x42;
                case kVK.kVK_F10:
                    return 0x43;
                case kVK.kVK_F11:
                    return 0x44;
                case kVK.kVK_F12:
                    return 0x45;
                case kVK.kVK_Home:
                    return 0x4A;
                case kVK.kVK_PageUp:
                    return 0x4B;
                // ForwardDelete maps to HID 0x4C (Delete Forward), sitting between Home/PageUp and
                // End/PageDown in the HID sequence.
                case kVK.kVK_ForwardDelete:
                    return 0x4C;
                case kVK.kVK_End:
                    return 0x4D;
                case kVK.kVK_PageDown:
                    return 0x4E;
                case kVK.kVK_RightArrow:
                    return 0x4F;
                case kVK.kVK_LeftArrow:
                    return 0x50;
                case kVK.kVK_DownArrow:
                    return 0x51;
                case kVK.kVK_UpArrow:
                    return 0x52;
                case kVK.kVK_ANSI_KeypadDivide:
                    return 0x54;
                case kVK.kVK_ANSI_KeypadMultiply:
                    return 0x55;
                case kVK.kVK_ANSI_KeypadMinus:
                    return 0x56;
                case kVK.kVK_ANSI_KeypadPlus:
                    return 0x57;
                case kVK.kVK_ANSI_KeypadEnter:
                    return 0x58;
                // Keypad digits follow the same 1-to-9-then-0 order as the main row, but start at
                // 0x59; Keypad0 comes after Keypad9 at 0x62.
                case kVK.kVK_ANSI_Keypad1:
                    return 0x59;
                case kVK.kVK_ANSI_Keypad2:
                    return 0x5A;
                case kVK.kVK_ANSI_Keypad3:
                    return 0x5B;
                case kVK.kVK_ANSI_Keypad4:
                    return 0x5C;
                case kVK.kVK_ANSI_Keypad5:
                    return 0x5D;
                case kVK.kVK_ANSI_Keypad6:
                    return 0x5E;
                case kVK.kVK_ANSI_Keypad7:
                    return 0x5F;
                case kVK.kVK_ANSI_Keypad8:
                    return 0x60;
                case kVK.kVK_ANSI_Keypad9:
                    return 0x61;
                case kVK.kVK_ANSI_Keypad0:
                    return 0x62;
                case kVK.kVK_ANSI_KeypadDecimal:
                    return 0x63;
                case kVK.kVK_ANSI_KeypadEquals:
                    return 0x67;
                // F13 to F20 map to 0x68 through 0x6F, one step per key: F20 is 0x68 + 7.
                case kVK.kVK_F13:
                    return 0x68;
                case kVK.kVK_F14:
                    return 0x69;
                case kVK.kVK_F15:
                    return 0x6A;
                case kVK.kVK_F16:
                    return 0x6B;
                case kVK.kVK_F17:
                    return 0x6C;
                case kVK.kVK_F18:
                    return 0x6D;
                case kVK.kVK_F19:
                    return 0x6E;
                case kVK.kVK_F20:
                    return 0x6F;
                case kVK.kVK_Help:
                    return 0x75;
                // Mute and the two volume keys use usages 0x7F to 0x81 on the keyboard page, not
                // the consumer page.
                case kVK.kVK_Mute:
                    return 0x7F;
                case kVK.kVK_VolumeUp:
                    return 0x80;
                case kVK.kVK_VolumeDown:
                    return 0x81;
                case kVK.kVK_ANSI_KeypadClear:
                    return 0x9C;
                // Modifiers occupy the 0xE0–0xE7 range, with left-hand keys 0xE0–0xE3 and
                // right-hand keys from 0xE4. Command maps to the left GUI usage.
                case kVK.kVK_Control:
                    return 0xE0;
                case kVK.kVK_Shift:
                    return 0xE1;
                case kVK.kVK_Option:
                    return 0xE2;
                case kVK.kVK_Command:
                    return 0xE3;
                case kVK.kVK_RightControl:
                    return 0xE4;
                case kVK.kVK_RightShift:
                    return 0xE5;
                case kVK.kVK_RightOption:
                    return 0xE6;
                // HID usage 0 means no key. A caller can treat a 0 result as an unmapped key, and
                // no listed key returns 0.
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Each constructor fills in one input source: a Keys value, a native NSEvent, or a text
    /// string. The other members keep their defaults: null, Keys.None, an empty string and false.
    /// </summary>
    public class BluetoothKeyboardEventArgs : EventArgs
    {
        #region Methods and Properties
        AppKit.NSEvent sEvent;
        Keys keyCode;
        string textInput = "";
        /// <summary>
        /// No constructor sets Shift, so it stays false unless a caller assigns the property after
        /// construction.
        /// </summary>
        bool shift = false;


        public AppKit.NSEvent NSEvent { get { return sEvent; } set { sEvent = value; } }
        public Keys KeyCode { get { return keyCode; } set { keyCode = value; } }
        public string TextInput { get { return textInput; } set { textInput = value; } }
        public bool Shift { get { return shift; } set { shift = value; } }
        #endregion

        #region Constructor
        public BluetoothKeyboardEventArgs(Keys keyCode)
        {
            // TextInput already starts as an empty string from its field initializer, so this line
            // leaves the value unchanged.
            TextInput = "";
            KeyCode = keyCode;
        }

        /// <summary>
        /// Only the NSEvent is stored; KeyCode stays at Keys.None and is not derived from the
        /// event.
        /// </summary>
        public BluetoothKeyboardEventArgs(AppKit.NSEvent sEvent)
        {
            TextInput = "";
            NSEvent = sEvent;
        }
        /// <summary>
        /// The string passed in replaces the empty default. A null argument leaves TextInput null,
        /// because nothing checks for it.
        /// </summary>
        public BluetoothKeyboardEventArgs(string text)
        {
            TextInput = "";
            TextInput = text;

        }

        #endregion
    }

    /// <summary>
    /// A plain property bag with no validation. Both strings start as null, and Size starts at
    /// width 0, height 0 until it is set.
    /// </summary>
    public class iOsDeviceProductInfo
    {
        public string ProductType
        {
            get;
            set;
        }

        public string DeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// CGSize is a struct, so reading Size returns a copy. Changing its Width or Height
        /// requires assigning a whole new CGSize back to the property.
        /// </summary>
        public CoreGraphics.CGSize Size
        {
            get;
            set;
        }
    }
}
