/*
 * Carries a device's screenshot result together with its real and its manually chosen screen
 * rotation.
 */
using SeldeVia;

namespace GarroVik
{
    public class AirScreenshotCallBackArgs
    {
        public AirDevice Device { get; set; }
        public AirMirrorScreenshotArgs ScreenshotArgs { get; set; }
        public ScreenRotationEnum RealRotation { get; set; }
        public ScreenRotationEnum ManualRotation { get; set; }
    }
}
