/*
 * Holds one gesture as plain data: its start and end points, its type, a duration and an addon
 * flag. These are set either field by field or all at once through the second constructor.
 */
using CoreGraphics;

namespace quameVik.Android
{
    public class skGestureArgs
    {
        public CGPoint StartLocation;
        public CGPoint EndLocation;
        public skGestureType GestureType;
        public int Duration = 0;
        public bool IsAddon = false;

        public skGestureArgs() : base() { }
        public skGestureArgs(CGPoint startLocation, CGPoint endLocation, skGestureType gestureType, int lngDuration, bool isaddon = false) : base()
        {
            StartLocation = startLocation;
            EndLocation = endLocation;
            GestureType = gestureType;
            Duration = lngDuration;
            IsAddon = isaddon;
        }
    }
}
