using System;

namespace System.Windows.Forms
{	
    [System.Runtime.InteropServices.ComVisible(true)]
    public class KeyEventArgs : EventArgs {
        /// <summary>
        ///  The keyboard data.
        /// </summary>
        private readonly Keys keyData;
        private bool handled;
        private bool suppressKeyPress;

        /// <summary>
        ///  Initializes a new instance of the KeyEventArgs class.
        /// </summary>
        public KeyEventArgs(Keys keyData) {
            this.keyData = keyData;
        }

        /// <summary>
        /// Gets a value indicating whether the ALT key was pressed.
        /// </summary>
        public virtual bool Alt {
            get {
                // Each modifier is one flag bit within the key data, so any bit combination can be
                // tested on its own.
                return (keyData & Keys.Alt) == Keys.Alt;
            }
        }

        /// <summary>
        ///  Gets a value
        ///     indicating whether the CTRL key was pressed.
        /// </summary>
        public bool Control {
            get {
                return (keyData & Keys.Control) == Keys.Control;
            }
        }

        public bool Command{
            get {
                // The left Windows key code is used to carry the Mac Command key.
                return (keyData & Keys.KeyCode) == Keys.LWin;
            }
        }

        /// <summary>
        ///  Gets or sets a value
        ///     indicating whether the event was fully handled by the consumer
        ///     created the event.
        /// </summary>
        public bool Handled
        {
            get {
                return handled;
            }
            set {
                handled = value;
            }
        }

        public Keys KeyCode {
            get
            {
                // Masks off the modifier bits; a remaining code the Keys enum does not define
                // reads as None, while KeyValue still returns the raw number.
                Keys key = (keyData & Keys.KeyCode);

                if (!Enum.IsDefined(typeof(Keys), (int)key))
                {
                    return Keys.None;
                }
                return key;
            }
        }

        public int KeyValue {
            get {
                return (int)(keyData & Keys.KeyCode);
            }
        }

        public Keys KeyData {
            get {
                return keyData;
            }
        }

        /// <summary>
        ///  Gets the modifier flags for a KeyDown or KeyUp event.
        ///     The flags indicate which combination of CTRL, SHIFT, and ALT keys
        ///     was pressed.
        /// </summary>
        public Keys Modifiers {
            get {
                return (keyData & Keys.Modifiers);
            }
        }

        public virtual bool Shift {
            get {
                return (keyData & Keys.Shift) == Keys.Shift;
            }
        }

        public bool SuppressKeyPress {
            get {
                return suppressKeyPress;
            }
            set {
                // Suppressing the key press also marks the event handled, and clearing it clears
                // Handled as well.
                suppressKeyPress = value;
                handled = value;
            }
        }
    }
}
