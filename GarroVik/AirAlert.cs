using System;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Alert shown as a sheet through an AlertController (Alert). The callers show it with
    /// Alert.BeginSheetForResponse and hand the response code and the "don't show again" flag to
    /// OnAction, which calls Action.
    /// </summary>
    public class AirAlert
    {
        public AlertController Alert { get; private set; }

        public Action<nint, nint> Action;

        public string Identifier { get; set; }

        public NSWindow DocWindow
        {
            get
            {
                return Alert.DocWindow;
            }
            set
            {
                Alert.DocWindow = value;
            }
        }

        public bool IsWarn
        {
            set
            {
                Alert.IsWarn = value;
            }
        }

        public NSImage Icon
        {
            set
            {
                Alert.Icon = value;
            }
        }

        /// <summary>
        /// The button of the cancel code given to the constructor (the default button when none
        /// is given); null until the sheet has been loaded.
        /// </summary>
        public NSButton DefaultCancelButton
        {
            get
            {
                return Alert.DefaultButton;
            }
        }

        public AirAlert(string title, string defaultButton, string msg)
        {
            Alert = new AlertController(title, defaultButton, msg);
        }

        public AirAlert(string title, string defaultButton, string alternateButton, string msg)
        {
            Alert = new AlertController(title, defaultButton, alternateButton, msg);
        }

        public AirAlert(string title, string defaultButton, string alternateButton, string otherButton, string msg)
        {
            Alert = new AlertController(title, defaultButton, alternateButton, otherButton, msg);
        }

        public AirAlert(string title, string defaultButton, string alternateButton, string msg, AirAlertButtonEnum cancelButton)
        {
            Alert = new AlertController(title, defaultButton, alternateButton, null, msg, "", (int)cancelButton);
        }

        public void OnAction(nint code, nint showAgain = 0)
        {
            Action?.Invoke(code, showAgain);
        }

        public void StartAutoClose(int timer, AirAlertButtonEnum performClick = AirAlertButtonEnum.Default)
        {
            Alert.StartAutoClose(timer, performClick);
        }
    }
}
