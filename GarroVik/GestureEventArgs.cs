using System;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// A gesture recognised on the screenshot view: its type, where it started and ended (window
    /// coordinates) and how long it took in milliseconds.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public GestureTypeEnum GestureType { get; set; }
        public CGPoint StartPoint { get; set; }
        public CGPoint EndPoint { get; set; }
        public int Duration { get; set; }
    }
}
