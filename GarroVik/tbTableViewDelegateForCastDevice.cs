/*
 * Supplies row and cell views for a table of cast devices held in
 * TBTableViewDataSourceFoCastDevice. Rows are reused by device ID and styled with rounded corners
 * and a dim gray selection. The name column shows the device name and, when the device has a last
 * screenshot, a thumbnail. The thumbnail comes from the screenshot's CGImage or its raw data and,
 * when the screenshot reports a rotation, is redrawn into a new canvas turned about its center.
 * Failures are logged and give null or a partly filled view.
 */
using System;
using AppKit;
using CoreGraphics;
using SeldeVia;
using Foundation;

namespace GarroVik
{
    public class tbTableViewDelegateForCastDevice : tbTableViewDelegate
    {
        public tbTableViewDelegateForCastDevice(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange) : base(tableView,selectionDidChange)
        {

        }

        /// <summary>
        /// Returns null when there is no data source, when it isn't the cast-device type, or when
        /// the row is past the end of the source or the table. The device ID is the reuse
        /// identifier, so each device gets its own row view, and a new TBTableRowView is made when
        /// none is queued.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            NSView rowView = null;
            try
            {
                if (tableView.DataSource == null) { return null; }
                var source = tableView.DataSource as TBTableViewDataSourceFoCastDevice;
                if (source == null || row >= source.Count || row >= tableView.RowCount) { return null; }

                var identify = source.Items[(int)row].DeviceID;

                TBTableRowView result = null;
                rowView = tableView.MakeView(identify, tableView);
                if (rowView == null)
                {
                    result = new TBTableRowView();
                    rowView = result;

                }
                else
                {
                    // A queued view of another type gives null here, so it is not styled and the
                    // final cast returns null.
                    result = rowView as TBTableRowView;
                }


                if (result != null)
                {
                    // Reset comes first because a reused row still carries the styling of its last
                    // use.
                    result.Reset();
                    result.IsCustomRow = true;
                    result.AllowsDrawSelectedRowView = true;
					result.SelectedBackgroundColor = ThemeColor.DimGray;
					result.IsGroupRow = false;
                    result.Identifier = identify;
                    // WantsLayer must be set before Layer is used for the corner radius.
                    result.WantsLayer = true;
                    result.Layer.CornerRadius = 4;
                }

            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }

            if (rowView == null) { return null; }
            return rowView as TBTableRowView;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {

            // Cells are looked up by column identifier, so a column without one gets no view.
            if (tableColumn.Identifier == null) { return null; }
            NSTableCellView result = null;
            try
            {
                var source = tableView.DataSource as TBTableViewDataSourceFoCastDevice;
                if (source == null || row >= source.Count) { return null; }

                // The pool releases autoreleased temporaries made while filling the cell, such as
                // those from image drawing, when the block ends.
                using (var pool = new NSAutoreleasePool())
                {
                    var device = source.Items[(int)row];

                    result = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                    if (result != null)
                    {


                        // Only the "name" column is filled; a cell from any other column is
                        // returned as MakeView gave it.
                        switch (tableColumn.Identifier)
                        {
                            case "name":
                                var txtName = result.GetSubViewForIdentifier("devicename")?.ToObject<tbILabel>();
                                if (txtName != null)
                                {
                                    txtName.StringValue = device.Name;
                                    txtName.NormalTextColor = ThemeColor.WhiteColor;
                                    txtName.SelectedTextColor = ThemeColor.WhiteColor;
                                }

                                var subview = result.GetSubViewForIdentifier("screenshot")?.ToObject<NSView>();
                                // With no last screenshot or no valid image, the image view is
                                // left unchanged.
                                if (subview != null && device.LastScreenshot != null)
                                {
                                    var screentshotArgs = device.LastScreenshot;
                                    var imageview = subview.GetSubViewForIdentifier("image")?.ToObject<NSImageView>();
                                    if (imageview != null)
                                    {


                                        var screenImage = getImage(screentshotArgs);
                                        if (screenImage != null && screenImage.IsValid)
                                        {
                                            imageview.Image = screenImage;
								   
                                        }
                                    }
								}

								break;
                        }




                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }


            return result;

        }


        NSImage getImage(AirScreenshotCallBackArgs e)
        {
            // Prefers the CGImage, sized to the display rect, and otherwise decodes ImageData.
            // Only ScreenshotArgs.Rotation is used here. An unrotated image is returned as a copy,
            // and an invalid one gives null.
            var image = e.ScreenshotArgs.CGImage != null ? new NSImage(e.ScreenshotArgs.CGImage, e.ScreenshotArgs.DisplayRect.Size) : NSImage_Extension.GetNSImage(e.ScreenshotArgs.ImageData, "doTransAirMirrorScreenshot");
            if (image != null && image.IsValid())
            {
                if (e.ScreenshotArgs.Rotation != ScreenRotationEnum.ToNormal)
                {
                    return getRotateImage(image, e.ScreenshotArgs.Rotation, "displayImage");
                }
                else
                {
                    return image.Copy() as NSImage;
                }

            }

            return null;

        }

        NSImage getRotateImage(NSImage image, ScreenRotationEnum rotation, string fromModule)
        {
            // A null or empty image gives null instead of a zero-size canvas.
            if (image == null || image.Size.IsEmpty) { return null; }

            NSImage result = null;
            try
            {

                var bitmapRect = new CGRect(
                    CGPoint.Empty, new CGSize(image.Size.Width, image.Size.Height)).ToInt();
                if (rotation == ScreenRotationEnum.ToNormal)
                {
                    // The empty source rect draws the whole image, so this branch is a plain copy
                    // at the rounded size.
                    result = new NSImage(bitmapRect.Size);
                    result.LockFocus();
                    image.DrawInRect(bitmapRect, CGRect.Empty, NSCompositingOperation.Copy, 1);
                    result.UnlockFocus();
                }
                else
                {
                    // To90 turns by 90 degrees, To180 by -180 and To270 by -90; any other value
                    // keeps 0 and draws without turning.
                    float degree = 0;
                    switch (rotation)
                    {
                        case ScreenRotationEnum.To90:
                            degree = 90;
                            break;
                        case ScreenRotationEnum.To180:
                            degree = -180;
                            break;
                        case ScreenRotationEnum.To270:
                            degree = -90;
                            break;
                    }

                    // Rotating the image rect as a path gives the size of the rotated bounding
                    // box; e.g. 1920 by 1080 turned 90 degrees gives 1080 by 1920.
                    NSAffineTransform transform = new NSAffineTransform();
                    var path = NSBezierPath.FromRect(bitmapRect);


                    transform.RotateByDegrees(degree);
                    path.TransformUsingAffineTransform(transform);
                    transform.Dispose();
                    transform = null;

                    var rectAfterRotation = new CGRect(CGPoint.Empty, path.Bounds.Size);


                    result = new NSImage(rectAfterRotation.Size);

                    // Centers the source rect in the new canvas; rectAfterRotation starts at 0, so
                    // the example gives X = 540 - 960 = -420 and Y = 960 - 540 = 420.
                    bitmapRect.X = (rectAfterRotation.X + rectAfterRotation.Width) / 2 - bitmapRect.Width / 2;
                    bitmapRect.Y = (rectAfterRotation.Y + rectAfterRotation.Height) / 2 - bitmapRect.Height / 2;

                    // Translating to the canvas center, rotating, then translating back turns the
                    // drawing about that center, so the centered image lands inside the rotated
                    // canvas.
                    transform = new NSAffineTransform();
                    transform.Translate(rectAfterRotation.Width / 2, rectAfterRotation.Height / 2);
                    transform.RotateByDegrees(degree);
                    transform.Translate((-1) * rectAfterRotation.Width / 2, (-1) * rectAfterRotation.Height / 2);

                    result.LockFocus();
                    transform.Concat();
                    image.DrawInRect(bitmapRect, CGRect.Empty, NSCompositingOperation.Copy, 1);
                    result.UnlockFocus();

                    transform.Dispose();
                    path.Dispose();


                }


            }
            catch (Exception ex)
            {
                // On failure the result may be null or a partly drawn canvas, depending on where
                // the exception occurred.
                Serilog.Log.Warning(ex, "getRotateImage");
            }

            return result;
        }

    }


    /// <summary>
    /// Holds the devices as Items, which the delegate reads by row and bounds through Count.
    /// </summary>
    public class TBTableViewDataSourceFoCastDevice : TBTableViewDataSource<AirDevice>
    {
        public TBTableViewDataSourceFoCastDevice(System.Collections.Generic.List<AirDevice> items)
        {
            Items = items;
        }
        /// <summary>
        /// Leaves Items as the base class initializes it.
        /// </summary>
        public TBTableViewDataSourceFoCastDevice()
        {

        }


    }
}
