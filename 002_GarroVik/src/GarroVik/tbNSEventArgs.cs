/*
 * Provides a general event payload whose constructors each fill one field: an AppKit event with a
 * mask or type, a notification, an arbitrary object, a height, or a key code.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Tells which payload was supplied; Event, the first member, is the default value.
    /// </summary>
    public enum EventTypeEnum
    {
        Event,Notification,Arg
    }
    public class tbNSEventArgs:EventArgs
    {
        public object Arg { get; set; }
        public EventTypeEnum EventType { get; set; }
        public NSEvent EventArg { get; set; }
        public bool Cancel { get; set; }
        public CGRect NewFrame { get; set; }
        public float NewHeight { get; set; }
        public int LastKeyCode { get; set; }
        public NSNotification Notification { get; set; }
        /// <summary>
        /// Defaults to KeyUp; only the constructor that takes a mask replaces it.
        /// </summary>
        public NSEventMask EventMask { get; set; } = NSEventMask.KeyUp;

        public tbNSEventArgs(NSEvent eventArg, NSEventMask eventMask)
        {
            this.EventArg = eventArg;
            EventMask = eventMask;
        }
        /// <summary>
        /// EventType stays Event here and in the height and key code constructors, since only two
        /// constructors set it.
        /// </summary>
        public tbNSEventArgs(object eventArg)
        {
            this.Arg = eventArg;
        }
        public tbNSEventArgs(NSEvent eventArg,EventTypeEnum eventType)
        {
            this.EventArg = eventArg;
            EventType = eventType;
        }
        public tbNSEventArgs(NSNotification notification, EventTypeEnum eventType)
        {
            Notification = notification;
            EventType = eventType;
        }
        public tbNSEventArgs(float newHeight)
        {    
            this.NewHeight = newHeight;
        }
        public tbNSEventArgs(int lastKeyCode)
        {
            this.LastKeyCode = lastKeyCode;
        }
    }
}
