/*
 * Keeps the shared flag AirConfig.Shares.IsOnFullScreenAppSpace up to date, using a window the
 * user never sees or touches: it is transparent, zero-sized, click-through, cannot become key and
 * joins every space. After the window awakes from the nib, the flag is reset to false. It is then
 * recomputed when the app finishes launching and each time the active space changes. The window
 * not being on the active space is taken to mean a full-screen app space.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
    [Register("DetectFullScreen")]
    public class DetectFullScreen : tbNSWindow
    {
        #region Constructors

        //called when created from code
        public DetectFullScreen() {
            Initialize();
        }


        //called when loaded from nib
        public DetectFullScreen(IntPtr handle) : base(handle) {
            Initialize();
        }


        //called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DetectFullScreen(NSCoder coder) : base(coder) {
            Initialize();
        }

        //Shared initialization code
        void Initialize() => SetFrame(CGRect.Empty, false);

        #endregion

        #region overrides of NSWindow

        /// <summary>
        /// Reports full transparency whatever alpha is set on the window.
        /// </summary>
        public override nfloat AlphaValue {
            get {
                return 0.0f;
            }
        }

        public override bool CanBecomeKeyWindow {
            get {
                return false;
            }
        }

        public override bool IgnoresMouseEvents {
            get {
                return true;
            }
        }

        public override NSWindowLevel Level {
            get {
                return NSWindowLevel.ScreenSaver;
            }
        }

        /// <summary>
        /// Joining all spaces keeps the window on every ordinary space, which is why
        /// updateFullScreenStatus reads its absence from the active space as full screen.
        /// </summary>
        public override NSWindowCollectionBehavior CollectionBehavior {
            get {
                return NSWindowCollectionBehavior.CanJoinAllSpaces | NSWindowCollectionBehavior.FullScreenPrimary | NSWindowCollectionBehavior.FullScreenAuxiliary;
            }
        }

        void updateFullScreenStatus() {
            // Example: after a switch to a space where this window is not present, IsOnActiveSpace
            // is false, so the flag becomes true.
            var isFullScreen = !IsOnActiveSpace;
            // Skips the write when the status is unchanged, so the shared flag is only set on an
            // actual transition.
            if (isFullScreen == AirConfig.Shares.IsOnFullScreenAppSpace) {
                return;
            }
            AirConfig.Shares.IsOnFullScreenAppSpace = isFullScreen;
        }
        private void showNotification(string msg) {
            var notif = new NSUserNotification {
                Title = "Full Screen",
                InformativeText = msg,
                SoundName = string.Empty,
            };
            var center = NSUserNotificationCenter.DefaultUserNotificationCenter;
            center.DeliverNotification(notif);
        }
        public override void AwakeFromNib() {
            base.AwakeFromNib();

            // Starts from false until the first launch or space-change notification recomputes it.
            AirConfig.Shares.IsOnFullScreenAppSpace = false;
            NSNotificationCenter.DefaultCenter.AddObserver(NSApplication.DidFinishLaunchingNotification, notify => {
                updateFullScreenStatus();
            });
            // Space changes are posted on the workspace's own notification center, not the default
            // one, hence the separate registration.
            NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(NSWorkspace.ActiveSpaceDidChangeNotification, notify => {
                updateFullScreenStatus();
            });
        }
        #endregion
    }
}
