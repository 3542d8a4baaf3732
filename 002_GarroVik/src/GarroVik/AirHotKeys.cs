/*
 * Builds, checks and displays hot keys stored as strings of '^'-separated parts: modifier codes
 * "1" to "4" for Control, Option, Command and Shift, followed by a numeric key code.
 * GetInputHotKey produces such a string from a key event, IsValidHotKey rejects strings matching a
 * fixed restriction list, and GetHotKeyString turns a stored string back into symbols or words for
 * display. The modifier codes double as one-based indexes into the two display tables, so their
 * values and the table order must stay in step.
 */
using AppKit;
using Foundation;

namespace GarroVik
{
    public static class AirHotKeys
    {
        /// <summary>
        /// Codes are one-based positions in keyMapping and normalKeyMapping: "3" picks "⌘" or
        /// "Command".
        /// </summary>
        public const string ControlKeyMask = "1";
        public const string AlternateKeyMask = "2";
        public const string CommandKeyMask = "3";
        public const string ShiftKeyMask = "4";

        /// <summary>
        /// Entries use the GetInputHotKey format, e.g. Command plus the C key is "3^" followed by
        /// NSKey.C as a number; the "~" and "kVK_" entries are compared as plain strings.
        /// </summary>
        private static readonly string[] keyRestrictions =
        {
            CommandKeyMask + "^" + (int)NSKey.C, AlternateKeyMask + "^" + (int)NSKey.C, ShiftKeyMask + "^" + (int)NSKey.C,
            CommandKeyMask + "^" + (int)NSKey.V, ShiftKeyMask + "^" + (int)NSKey.V,
            CommandKeyMask + "^" + (int)NSKey.X, ShiftKeyMask + "^" + (int)NSKey.X, "~c", "~v", "~x",
            "kVK_RightCommand", "kVK_RightShift"
        };

        private static readonly string[] keyMapping =
        {
            "^", "⌥", "⌘", "⇧"
        };

        private static readonly string[] normalKeyMapping =
        {
            "Control", "Option", "Command", "Shift"
        };

        /// <summary>
        /// Matches only a single exact modifier value; a combination of flags, or any other mask,
        /// returns an empty string.
        /// </summary>
        public static string GetHotKeySign(NSEventModifierMask modifierMask)
        {
            switch (modifierMask)
            {
                case NSEventModifierMask.ControlKeyMask:
                    return keyMapping[0];
                case NSEventModifierMask.CommandKeyMask:
                    return keyMapping[2];
                case NSEventModifierMask.ShiftKeyMask:
                    return keyMapping[3];
                case NSEventModifierMask.AlternateKeyMask:
                    return keyMapping[1];

            }

            return "";
        }

        /// <summary>
        /// True when any of Control, Command, Option or Shift is held, whatever other flags are
        /// also set.
        /// </summary>
        public static bool ExistsMaskKey(NSEvent theEvent)
        {
            if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
                    return true;

            if ((theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
                return true;

            if ((theEvent.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
                return true;

            if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
                return true;

            return false;
        }

        /// <summary>
        /// Modifiers are appended in the fixed order Control, Option, Shift, Command, so a chord
        /// gives the same string whatever order its keys were pressed in; e.g. Shift+Control with
        /// key code 8 gives "1^4^8".
        /// </summary>
        public static string GetInputHotKey(NSEvent theEvent)
        {
            string hotKey = "";
            if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
                hotKey = ControlKeyMask;

            if ((theEvent.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
            {
                if (hotKey.Length > 0)
                    hotKey += "^" + AlternateKeyMask;
                else
                    hotKey = AlternateKeyMask;
            }

            if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
            {
                if (hotKey.Length > 0)
                    hotKey += "^" + ShiftKeyMask;
                else
                    hotKey = ShiftKeyMask;
            }

            if ((theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
            {
                if (hotKey.Length > 0)
                    hotKey += "^" + CommandKeyMask;
                else
                    hotKey = CommandKeyMask;
            }

            // Key codes in this list add no key part, so the result may end in a modifier code, or
            // be empty when no modifier is held either.
            switch (theEvent.KeyCode)
            {
                case 54:
                case 55:
                case 56:
                case 58:
                case 59:
                case 60:
                case 61:
                case 62:
                    break;
                default:
                    {
                        if (hotKey.Length > 0)
                        {
                            hotKey = hotKey + "^" + theEvent.KeyCode.ToString();
                        }
                        else
                        {
                            hotKey = theEvent.KeyCode.ToString();
                        }
                        break;
                    }
            }

            return hotKey;
        }

        /// <summary>
        /// Valid unless the Compare extension reports a match against some restriction entry; the
        /// first match ends the search.
        /// </summary>
        public static bool IsValidHotKey(string hotKey)
        {
            bool isValid = true;
            foreach (string s in keyRestrictions)
            {
                if (hotKey.Compare(s))
                {
                    isValid = false;
                    break;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Every part but the last is a modifier code mapped through a table, and the last is
        /// parsed as an NSKey. For example, "1^4^8" gives "^⇧" plus the key's text, or "Control +
        /// Shift + " plus it when normalText is true. A non-numeric part makes int.Parse throw, and
        /// a code outside 1 to 4 indexes past the tables.
        /// </summary>
        public static string GetHotKeyString(string hotKey, bool normalText = false)
        {
            string rtnString = "";

            if (hotKey.IsNotEmpty())
            {
                string[] hotKeyGroup = hotKey.Split('^');
                if (hotKeyGroup.Length>0)
                {
                    for (int i = 0; i < hotKeyGroup.Length - 1; i++)
                    {
                        if (normalText)
                            rtnString = rtnString + normalKeyMapping[int.Parse(hotKeyGroup[i]) - 1] + " + ";
                        else
                            rtnString = rtnString + keyMapping[int.Parse(hotKeyGroup[i]) - 1];

                    }
                    rtnString = rtnString + ((NSKey)int.Parse(hotKeyGroup[hotKeyGroup.Length - 1])).ToKeyString() ;
                }
            }
            
            return rtnString;
        }
    }
}
