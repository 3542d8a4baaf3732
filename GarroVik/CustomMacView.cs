/*
 * Custom AppKit controls that turn mouse, keyboard, text-editing and file-drop events into .NET
 * events. An image view raises click and hover events, and a secure and a plain text field forward
 * their events as tbNSEventArgs tagged with an EventTypeEnum. A view draws a centered image,
 * reports which third of its width was clicked and collects dropped file URLs. The hover-aware
 * classes rebuild their tracking area whenever AppKit asks. The plain text field lets subscribers
 * cancel base key-up and text-change handling through Cancel, and resets its per-edit state after
 * every key-up.
 */
using System;
using Foundation;
using AppKit;
using System.Collections.Generic;
using CoreGraphics;
using System.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Signature of ActionView.Activated, whose arguments carry which horizontal third was clicked.
    /// </summary>
    public delegate void ActionViewHandler(object sender, ActionViewEventArgs e);
    /// <summary>
    /// The handler's return value becomes the result of PerformKeyEquivalent.
    /// </summary>
    public delegate bool KeyEquivalentEventhandler(object sender, NSEvent e);
    /// <summary>
    /// Image view that raises Activated on mouse-down and reports hover through MouseEnterIn. It
    /// can optionally show a pointing-hand cursor while the pointer is inside.
    /// </summary>
    [Register("ActionImageView")]
    public class ActionImageView : NSImageView
    {
        public event EventHandler Activated;

        public bool AllowAddHandCursor { get; set; }

        public object TargetObject { get; set; }

        public ActionImageView()
        {
        }

        public ActionImageView(CGRect frame)
        {
            this.Frame = frame;
        }

        public ActionImageView(IntPtr handle) : base(handle)
        {
        }
        /// <summary>
        /// base.MouseDown is not called, so only the Activated handlers respond to the click.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (this.Activated != null)
            {
                this.Activated(this, EventArgs.Empty);
            }
        }


        public override void AwakeFromNib()
        {
        }

        NSTrackingArea _trackingArea;
        /// <summary>
        /// Lazily created from the current Bounds on first read. Setting it to null makes the next
        /// read build a new area.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }
        /// <summary>
        /// Removes the current area, clears the field and adds the new one built by the getter, so
        /// the tracked rectangle reflects the latest Bounds.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            using (var pool = new NSAutoreleasePool())
            {
                RemoveTrackingArea(TrackingArea);
                TrackingArea = null;
                AddTrackingArea(TrackingArea);
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if(AllowAddHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }

            // MouseEnterIn carries true on entry and false on exit.
            if(MouseEnterIn!=null)
            {
                MouseEnterIn(this, true);
            }

        }


        public override void MouseExited(NSEvent theEvent)
        {
            if(AllowAddHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            if (MouseEnterIn != null)
            {
                MouseEnterIn(this, false);
            }
        }

        public event EventHandler<bool> MouseEnterIn;
        #region 销毁释放
        void ReleaseDesignerOutlets()
		{
			 
		}
        #endregion
    }

    /// <summary>
    /// Secure text field that raises Activated after the base handling of mouse-down, key and
    /// editing notifications, tagging each with an EventTypeEnum.
    /// </summary>
    [Register("ActionSecureTextField")]
    public class ActionSecureTextField : NSSecureTextField
    {
        public ActionSecureTextField(IntPtr handle) : base(handle)
        {
        }
        public ActionSecureTextField()
        {
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            OnActivated(theEvent, EventTypeEnum.MouseDown);
        }

        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);
            // Events driven by notifications carry a null NSEvent.
            OnActivated(null,EventTypeEnum.DidChange);
        }
        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign or invoke it
        /// directly.
        /// </summary>
        public EventHandler<tbNSEventArgs> Activated;
        void OnActivated(NSEvent theEvent,EventTypeEnum eventType)
        {
            if (Activated != null)
            {
                Activated(this, new tbNSEventArgs(theEvent, eventType));
            }

        }

        public override void KeyDown(NSEvent theEvent)
        {
            base.KeyDown(theEvent);
            OnActivated(theEvent, EventTypeEnum.KeyDown);
        }
        public override void KeyUp(NSEvent theEvent)
        {
            base.KeyUp(theEvent);
            OnActivated(theEvent, EventTypeEnum.KeyUp);
        }

        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);
            OnActivated(null, EventTypeEnum.EndEditing);
        }
        
        #region 销毁释放
        void ReleaseDesignerOutlets()
        {
			
        }
        #endregion
    }
    /// <summary>
    /// Text field with an optional hand cursor, an insertion-point color, cancellable key-up and
    /// text-change events, and control of the caret after edits.
    /// </summary>
    [Register("ActionTextField")]
    public class ActionTextField : NSTextField
    {
        public ActionTextField(IntPtr handle) : base(handle)
        {
           
        }
        public ActionTextField()
        {

        }

        public int ActionCode
        {
            get;
            set;
        }
        public bool AddHandCursor { get; set; }
        /// <summary>
        /// When a subview is added while editing, the current editor, if it is an NSTextView,
        /// receives the stored InsertionPointColor. A null color leaves the editor's own color.
        /// </summary>
        public override void DidAddSubview(NSView subview)
        {
            base.DidAddSubview(subview);
            var editor = (this.CurrentEditor as NSTextView);
            if (editor != null)
            {
                if (InsertionPointColor != null)
                {
                    editor.InsertionPointColor = InsertionPointColor;
                }
            }
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

        }
        NSTrackingArea _trackingArea;
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }

        /// <summary>
        /// Builds a string-attribute dictionary holding the given color, this field's alignment
        /// with tail truncation, a single underline when requested, and the font. If a step throws,
        /// the keys added before it are still returned.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, bool underline, NSFont font)
        {
            var retVal = new NSMutableDictionary();
            try
            {
                var paragraphStyle = new NSMutableParagraphStyle()
                {
                    Alignment = this.Alignment,
                    LineBreakMode = NSLineBreakMode.TruncatingTail

                };
                retVal.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                retVal.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
                if (underline)
                {
                    // An UnderlineStyle value of 1 is the single-line style.
                    retVal.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }
                retVal.SetValueForKey(font, NSStringAttributeKey.Font);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ActionTextField.getTextAttrible");

            }
            return retVal;
        }

        /// <summary>
        /// Calls base first, then swaps in a freshly built tracking area the same way
        /// ActionImageView does.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            onActivated(theEvent, EventTypeEnum.MouseDown);
        }
        public override void MouseEntered(NSEvent theEvent)
        {
            if (AddHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            base.MouseEntered(theEvent);
        }

        /// <summary>
        /// The override is empty, so the base cursor-update handling does not run. The cursor stays
        /// as MouseEntered and MouseExited set it.
        /// </summary>
        public override void CursorUpdate(NSEvent theEvent)
        {
 
        }
        public override void MouseExited(NSEvent theEvent)
        {
            if (AddHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            base.MouseExited(theEvent);
        }

        public event EventHandler<tbNSEventArgs> Activated;

        void onActivated(NSEvent theEvent, EventTypeEnum eventType)
        {
            if (Activated != null)
            {
                Activated(this, new tbNSEventArgs(theEvent, eventType));
            }
        }
        void onActivated(tbNSEventArgs e)
        {
            if (Activated != null)
            {
                Activated(this, e);
            }
        }
        /// <summary>
        /// Subscribers see the key-up before the base class does and can set Cancel to skip
        /// base.KeyUp. Clear always runs afterwards, so CurrentRange and the delete and paste flags
        /// last only until the end of the next key-up.
        /// </summary>
        public override void KeyUp(NSEvent theEvent)
        {
            var e = new tbNSEventArgs(theEvent,EventTypeEnum.KeyUp);
            onActivated(e);
            if (!e.Cancel)
            {
                base.KeyUp(theEvent);
            }
            Clear();
        }
        /// <summary>
        /// Location to which DidChange moves the caret when CanChangeRange is set. Clear resets it
        /// to null.
        /// </summary>
        public NSRange? CurrentRange { get; set; }
        public bool CanChangeRange
        {
            get;
            set;
        }
        public void Clear()
        {
            CurrentRange = null;
            IsDeleteForward = false;
            IsDeleteBackward = false;
            IsPaste = false;
        }
        public bool IsDeleteForward { get; set; }

        public bool IsDeleteBackward { get; set; }

        public bool IsPaste { get; set; }

        public string Remark
        {
            get;
            set;
        }
        /// <summary>
        /// InsertionPointColor property not support in NSTextField
        /// </summary>
        public NSColor InsertionPointColor { get; set; }

        /// <summary>
        /// Activated fires before base.DidChange and can cancel it. The caret repositioning and
        /// DidTextChange still run when it is cancelled.
        /// </summary>
        public override void DidChange(NSNotification notification)
        {
            var e = new tbNSEventArgs(notification, EventTypeEnum.DidChange);
            onActivated(e);
            if (!e.Cancel)
            {
                base.DidChange(notification);
            }
            if (CanChangeRange)
            {
                if (CurrentRange.HasValue)
                {
                    if (this.CurrentEditor != null)
                    {
                        // Collapses the selection to a caret at CurrentRange's location, so a
                        // range at location 5 with length 3 becomes location 5 with length 0. This
                        // applies only while the field has a current editor.
                        this.CurrentEditor.SelectedRange = new NSRange(CurrentRange.ToObject<NSRange>().Location, 0);

                    }
                }
            }

            if (DidTextChange != null)
            {
                DidTextChange(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// When KeyEquivalentEvent is set, its return value is the result and the base is never
        /// consulted. With several handlers attached, only the last one's return value counts.
        /// </summary>
        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            if (KeyEquivalentEvent != null)
            {
                return KeyEquivalentEvent(this, theEvent);
            }
            else
            {
                return base.PerformKeyEquivalent(theEvent);
            }
        }

        public KeyEquivalentEventhandler KeyEquivalentEvent;
        public EventHandler DidTextChange;

    }

    /// <summary>
    /// View that draws Image centered, reports which horizontal third was clicked, and accepts file
    /// drops, forwarding the dropped file URLs through DragFiles.
    /// </summary>
    [Register("ActionView")]
    public class ActionView : NSView
    {
        public ActionView()
        {
        }

        public ActionView(IntPtr handle) : base(handle)
        {
        }

        public event ActionViewHandler Activated;

        public NSImage Image
        {
            get;
            set;
        }

        public bool CanClick { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Write-only. True registers for the filenames pasteboard type, and false unregisters
        /// every dragged type on this view.
        /// </summary>
        public bool CanDragItem
        {
            set
            {
                if (value)
                {
                    RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType.ToString() });
                }
                else
                {
                    UnregisterDraggedTypes();
                }
            }
        }

        public object Object { get; set; }

       

        /// <summary>
        /// Offers a copy only when the pasteboard lists the filenames type, compared as an exact
        /// string.
        /// </summary>
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            var pbArray = sender.DraggingPasteboard.Types;

            if (Array.IndexOf(pbArray, "NSFilenamesPboardType") > -1)
            {
                return NSDragOperation.Copy;
            }
            else
            {
                return NSDragOperation.None;
            }
        }

        /// <summary>
        /// Reads a file URL string from each pasteboard item and fires DragFiles only if at least
        /// one was found. It still returns true, accepting the drop, when the filenames type is
        /// present but no item yielded a URL.
        /// </summary>
        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            NSPasteboard paste = sender.DraggingPasteboard;

            var pbArray = paste.Types;
            if (Array.IndexOf(pbArray, "NSFilenamesPboardType") > -1)
            {
                var items = paste.PasteboardItems;
                List<NSUrl> urls = new List<NSUrl>();
                foreach (var item in items)
                {
                    var axString = item.GetStringForType("public.file-url");
                    if (axString.IsNotEmpty())
                    {
                        var url = new NSUrl(axString);
                        urls.Add(url);
                    }
                }
                if (urls.Count > 0)
                {
                    if (DragFiles != null)
                    {
                        DragFiles(this, urls.ToArray());
                    }
                }
                urls.Clear();
                urls = null;
                return true;
            }
            return false;
        }

        public bool AllowDragDirectory = true;

        /// <summary>
        /// Directories will not be allowed if this parameter is false.
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            // Only the one file URL read here is tested. If it names an existing directory and
            // AllowDragDirectory is false, the drop is refused. So dragging a folder then gives
            // None, while a regular file gives Copy.
            var paste = sender.DraggingPasteboard;
            var pbArray = paste.Types;
            var isFileType = Array.IndexOf(pbArray, "NSFilenamesPboardType") >= 0;
            var axString = paste.GetStringForType("public.file-url");
            var path = "";
            if (axString.IsNotEmpty())
            {
                path = new NSUrl(axString).Path;
            }
            if (!AllowDragDirectory && path.IsNotEmpty())
            {
                if (System.IO.Directory.Exists(path))
                {
                    return NSDragOperation.None;

                }
            }
            if (isFileType)
            {
                return NSDragOperation.Copy;
            }
            else
            {
                return NSDragOperation.None;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            // Nothing is raised unless CanClick is true, and the base handling runs first either
            // way.
            if (CanClick && Activated != null)
            {
                var e = new ActionViewEventArgs();
                // Converts the click from window coordinates to view coordinates before comparing
                // it with the view width.
                var clickX = ConvertPointFromView(theEvent.LocationInWindow, null).X;
                // With a width of 300, x up to 100 is Left, x from 200 is Right, and anything in
                // between is Middle.
                if (clickX <= Frame.Width / 3)
                {
                    e.Orietation = RotationOrietation.Left;
                }
                else if (clickX >= Frame.Width - Frame.Width / 3)
                {
                    e.Orietation = RotationOrietation.Right;
                }
                else
                {
                    e.Orietation = RotationOrietation.Middle;
                }
                Activated(this, e);
            }
        }

        public EventHandler<NSUrl[]> DragFiles; 
        #region 销毁释放
        void ReleaseDesignerOutlets()
        {
			 
        }

        #endregion


        /// <summary>
        /// Draws only the image, at its natural size and centered: with bounds of 100 by 60 and a
        /// 40 by 20 image, it lands at (30, 20). An image larger than the view gets a negative
        /// origin and is cropped on both sides. Errors are logged instead of thrown.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    var boundRect = Bounds;
                    if (Image != null)
                    {
                        var size = Image.Size;
                        var src = new CGRect(0, 0, size.Width, size.Height);
                        var dst = new CGRect((boundRect.Width - size.Width) / 2, (boundRect.Height - size.Height) / 2, size.Width, size.Height).ToInt();

                        Image.Draw(dst, src, NSCompositingOperation.SourceOver, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "ActionView.DrawRect");
            }
        }

        
    }
}
