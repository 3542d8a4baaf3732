/*
 * Extension methods that give AppKit views, windows, events and nfloat values WinForms-style
 * operations: naming subviews through their Identifier and finding them by that name, reordering
 * siblings by rewriting the parent's Subviews array (first element drawn at the back, last at the
 * front), translating AnchorStyles and DockStyle into autoresizing masks and frames, choosing the
 * screen a frame overlaps, converting points between view, window and screen spaces, and moving
 * first-responder focus. SetName must be called before ContainsKey, GetItem or RemoveItem can
 * match a view. GetItem and both PointToVirtualScreen overloads re-enter themselves on the main
 * thread when called from another thread. SetDock builds on SetAnchor.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace quameVik.CoreFoundation
{
    public static class ClassExtend
    {
        /// <summary>
        /// 是否包含子视图
        /// </summary>
        public static bool Contains(this NSView parent, NSView subView)
        {
            // Stays false for a null subView, which skips the scan entirely.
            bool bRet = false;


            if (null != subView)
            {
                // Only direct children are compared with ==; deeper descendants never match.
                foreach (NSView sub in parent.Subviews)
                {
                    if (sub == subView)
                    {
                        bRet = true;
                        break;
                    }
                }
            }

            return bRet;
        }
        /// <summary>
        /// 获取视图名称
        /// </summary>
        /// <returns>这里view.Identifier可以认为是视图的name</returns>
        public static string GetName(this NSView view)
        {
            return view.Identifier;
        }
        /// <summary>
        /// 设置视图名称
        /// </summary>
        public static void SetName(this NSView view, string strName)
        {
            view.Identifier = strName;
        }
        /// <summary>
        /// 是否包含指定的子视图
        /// </summary>
        public static bool ContainsKey(this NSView parent, string identify)
        {
            bool bRet = false;

            // Uses case-sensitive string ==, so a null identify matches a subview whose Identifier
            // is null; the first match ends the scan.
            foreach (NSView sub in parent.Subviews)
            {
                if (sub.GetName() == identify)
                {
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }
        /// <summary>
        /// 获取指定子视图
        /// </summary>
        public static NSView GetItem(this NSView parent, string identify)
        {
            NSView returnView = null;

            // InvokeOnMainThread waits for the lambda to finish, so the recursive call fills
            // returnView before it is returned below.
            if (!NSThread.IsMain)
            {
                parent.InvokeOnMainThread(() =>
                {
                    returnView = parent.GetItem(identify);
                });
            }
            else
            {
                foreach (NSView sub in parent.Subviews)
                {
                    if (sub.GetName() == identify)
                    {
                        // A scroll view with the requested name yields its DocumentView rather
                        // than the scroll view itself, which may be null if no document view is
                        // set; RemoveItem, by contrast, removes the scroll view.
                        if (sub is NSScrollView)
                        {
                            returnView = (sub as NSScrollView).DocumentView as NSView;
                        }
                        else
                        {
                            returnView = sub;
                        }

                        break;
                    }
                }
            }

            return returnView;
        }
        /// <summary>
        /// 移除子视图中的指定view
        /// </summary>
        public static bool RemoveItem(this NSView parent, string identify)
        {

            // Only the first matching child is removed, and the method returns at once so
            // iteration does not go on after the hierarchy has changed.
            foreach (NSView sub in parent.Subviews)
            {
                if (sub.GetName() == identify)
                {
                    sub.RemoveFromSuperview();
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the child's position in Subviews, 0 being the backmost, or -1 when it is not a
        /// direct subview or is null.
        /// </summary>
        public static int GetChildIndex(this NSView parent, NSView child, bool throwException = false)
        {
            int nIndex = -1;

            int nCount = 0;
            foreach (var sub in parent.Subviews)
            {
                if (child == sub)
                {
                    nIndex = nCount;
                    break;
                }
                else
                {
                    nCount++;
                }
            }

            return nIndex;
        }
        /// <summary>
        /// Moves child to a z-order position by rebuilding the sibling list; a null child returns
        /// false and nothing changes.
        /// </summary>
        public static bool SetChildIndex(this NSView parent, NSView child, int index)
        {
            bool returnVal = false;

            if (child != null)
            {
                List<NSView> subList = new List<NSView>();

                bool ifFound = false;
                int i = 0;
                foreach (NSView sub in parent.Subviews)
                {
                    if (sub == child)
                    {
                        ifFound = true;
                        // i counts positions in the original array including child, so a child
                        // already at the requested index returns true without rewriting Subviews.
                        if (i == index)
                        {
                            returnVal = true;
                            return returnVal;
                        }
                    }
                    else
                    {
                        // subList collects every sibling except child, in their current
                        // back-to-front order.
                        subList.Add(sub);
                    }


                    i++;
                }

                // A child from elsewhere is detached from its old parent and added here first,
                // then placed by the array assignment below.
                if (!ifFound)
                {
                    if (child.Superview != null)
                        child.RemoveFromSuperview();

                    parent.AddSubview(child);

                }

                // Index is clamped to 0..subList.Count, e.g. -3 becomes 0 and 10 with two siblings
                // becomes 2, the front.
                if (index < 0)
                    index = 0;

                if (index > subList.Count)
                    index = subList.Count;

                // Example: Subviews [A,B,C], child C, index 0 gives subList [A,B], then [C,A,B]
                // with C at the back.
                subList.Insert(index, child);

                parent.Subviews = subList.ToArray();

                returnVal = true;


            }

            return returnVal;
        }
        /// <summary>
        /// 设置视图锚 相当于windows的Anchor窗体属性
        /// </summary>
        public static void SetAnchor(this NSView item, AnchorStyles value)
        {
            // Converts WinForms anchors to an autoresizing mask; the flexible margin is always the
            // side opposite the anchored edge, and anchoring both sides of an axis makes that
            // dimension sizable instead.
            NSViewResizingMask nValue = (NSViewResizingMask)(0);

            if (((value & AnchorStyles.Left) == AnchorStyles.Left) && ((value & AnchorStyles.Right) == AnchorStyles.Right))
                nValue |= NSViewResizingMask.WidthSizable;
            else
            {
                if ((value & AnchorStyles.Left) == AnchorStyles.Left)
                    nValue |= NSViewResizingMask.MaxXMargin;

                if ((value & AnchorStyles.Right) == AnchorStyles.Right)
                    nValue |= NSViewResizingMask.MinXMargin;
            }

            // Bottom maps to MinYMargin and Top to MaxYMargin, which keeps the view at the named
            // edge in a flipped superview, where y grows downward.
            if (((value & AnchorStyles.Bottom) == AnchorStyles.Bottom) && ((value & AnchorStyles.Top) == AnchorStyles.Top))
                nValue |= NSViewResizingMask.HeightSizable;
            else
            {
                if ((value & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                    nValue |= NSViewResizingMask.MinYMargin;

                if ((value & AnchorStyles.Top) == AnchorStyles.Top)
                    nValue |= NSViewResizingMask.MaxYMargin;
            }

            // With no anchors every margin is flexible so the view floats, and a view touching an
            // edge of its superview is re-centred on that axis.
            if (value == 0)
            {
                nValue = NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin | NSViewResizingMask.MaxYMargin;

                if (item.Superview != null)
                {
                    nfloat nLeft = item.Frame.Left;
                    nfloat nTop = item.Frame.Top;
                    nfloat nWidth = item.Frame.Width;
                    nfloat nHeight = item.Frame.Height;

                    // A one-point gap is kept on each side when the view is too large to centre.
                    nfloat nMargin = 1;

                    bool ifChanged = false;

                    // The size is first clamped so it never exceeds the superview's.
                    if (nWidth > item.Superview.Frame.Width)
                        nWidth = item.Superview.Frame.Width;

                    if (nHeight > item.Superview.Frame.Height)
                        nHeight = item.Superview.Frame.Height;

                    // Example: superview width 100, view at x 0 with width 40: 1*2+40 < 100, so x
                    // becomes 30; a width of 100 instead gives x 1 and width 98.
                    if ((item.Frame.Left == 0) || (item.Superview.Frame.Width - item.Frame.Right) == 0)
                    {

                        if (nMargin * 2 + nWidth < item.Superview.Frame.Width)
                        {
                            nLeft = (item.Superview.Frame.Width - nWidth) / 2;
                        }
                        else
                        {
                            nLeft = nMargin;
                            nWidth = nWidth - (nMargin * 2);
                        }

                        ifChanged = true;
                    }

                    // Top and Bottom here are the frame's Y and Y+Height, so this tests whether
                    // the view touches the low-y or high-y edge.
                    if ((item.Frame.Top == 0) || (item.Superview.Frame.Height - item.Frame.Bottom) == 0)
                    {

                        if (nMargin * 2 + nHeight < item.Superview.Frame.Height)
                        {
                            nTop = (item.Superview.Frame.Height - nHeight) / 2;
                        }
                        else
                        {
                            nTop = nMargin;
                            // nTop equals nMargin at this point, so the height also loses one
                            // point per side.
                            nHeight = nHeight - (nTop * 2);
                        }



                        ifChanged = true;
                    }

                    // The frame is only rewritten when at least one axis was re-centred or shrunk.
                    if (ifChanged)
                        item.Frame = new CGRect(nLeft, nTop, nWidth, nHeight);
                }
            }

            // The mask replaces any previous autoresizing mask rather than being combined with it.
            item.AutoresizingMask = nValue;
        }
        /// <summary>
        /// 设置视图停靠位置
        /// </summary>
        public static void SetDock(this NSView item, DockStyle dock)
        {
            // Without a superview there is nothing to dock against, so the view is left untouched.
            if (item.Superview == null)
                return;

            // Each case sizes the view against the superview's full frame, ignoring other docked
            // siblings; DockStyle.None matches no case and changes nothing.
            switch (dock)
            {
                case DockStyle.Left:
                    item.Frame = new CGRect(CGPoint.Empty, new CGSize(item.Frame.Width, item.Superview.Frame.Height));
                    item.SetAnchor(AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom);
                    break;
                case DockStyle.Right:
                    item.Frame = new CGRect(new CGPoint(item.Superview.Frame.Width - item.Frame.Width, 0), new CGSize(item.Frame.Width, item.Superview.Frame.Height));
                    item.SetAnchor(AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                    break;
                case DockStyle.Top:
                    item.Frame = new CGRect(CGPoint.Empty, new CGSize(item.Superview.Frame.Width, item.Frame.Height));
                    item.SetAnchor(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
                    break;
                // y is superview height minus view height, which is the bottom edge in a flipped
                // superview.
                case DockStyle.Bottom:
                    item.Frame = new CGRect(new CGPoint(0, item.Superview.Frame.Height - item.Frame.Height), new CGSize(item.Superview.Frame.Width, item.Frame.Height));
                    item.SetAnchor(AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    break;
                case DockStyle.Fill:
                    item.Frame = new CGRect(CGPoint.Empty, item.Superview.Frame.Size);
                    item.SetAnchor(AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom);
                    break;
            }
        }
        /// <summary>
        /// 当前窗口所在的显示器
        /// </summary>
        public static NSScreen IntersectScreen(CGRect frame)
        {
            // Returns the first screen in NSScreen.Screens whose frame intersects, not the one
            // with the largest overlap; when none intersects, the main screen is returned.
            NSScreen retScreen = NSScreen.MainScreen;

            foreach (NSScreen s in NSScreen.Screens)
            {
                if (s.Frame.IntersectsWith(frame))
                {
                    retScreen = s;
                    break;
                }
            }

            return retScreen;
        }
        public static NSScreen IntersectScreen(this NSView view)
        {
            // With no view or no window the empty rectangle is passed on.
            CGRect rect = CGRect.Empty;

            if (view != null && view.Window != null)
            {
                rect = view.Window.Frame;
            }

            return IntersectScreen(rect);
        }
        public static NSScreen IntersectScreen(this NSWindow win)
        {
            return IntersectScreen(win.Frame);
        }
        /// <summary>
        /// 将视图置前
        /// </summary>
        public static void BringToFront(this NSView view, Type typeSubViewHide = null)
        {
            // The view is unhidden even when it has no superview, in which case reordering is
            // skipped.
            if (view == null)
                return;

            view.Hidden = false;

            if (view.Superview == null)
                return;

            // A document view inside a scroll view is not reordered itself; its enclosing scroll
            // view is brought forward instead.
            if (view.Superview != null && view.Superview is NSClipView && view.Superview.Superview != null && view.Superview.Superview is NSScrollView)
                view = view.Superview.Superview;

            List<NSView> subList = new List<NSView>();

            foreach (NSView sub in view.Superview.Subviews)
            {
                if (sub != view)
                {
                    subList.Add(sub);
                }
            }

            // Appending the view last puts it at the front of its siblings.
            subList.Add(view);

            view.Superview.Subviews = subList.ToArray();

            // Direct subviews of the view, or of the scroll view substituted above, whose type is
            // typeSubViewHide or derives from it are hidden.
            if (typeSubViewHide != null)
            {
                foreach (NSView sub in view.Subviews)
                {
                    Type typeTemp = sub.GetType();

                    if (typeTemp == typeSubViewHide || typeTemp.IsSubclassOf(typeSubViewHide))
                    {
                        sub.Hidden = true;
                    }
                }
            }
        }
        /// <summary>
        /// 将视图置前
        /// </summary>
        public static void BringToFrontVisible(this NSView view)
        {
            // Brings the view forward by visibility only: Subviews order is kept, the view is
            // shown and every sibling is hidden.
            if (view == null)
                return;

            view.Hidden = false;

            if (view.Superview == null)
                return;

            if (view.Superview != null && view.Superview is NSClipView && view.Superview.Superview != null && view.Superview.Superview is NSScrollView)
                view = view.Superview.Superview;

            foreach (NSView sub in view.Superview.Subviews)
            {
                if (sub != view)
                {
                    sub.Hidden = true;
                }
                else
                {
                    sub.Hidden = false;
                }
            }
        }
        /// <summary>
        /// 将视图置后
        /// </summary>
        public static void SendToBack(this NSView item)
        {
            // Rebuilds the sibling array with item first, which places it behind all siblings.
            if (item == null || item.Superview == null)
                return;

            List<NSView> subList = new List<NSView>();
            subList.Add(item);

            foreach (NSView sub in item.Superview.Subviews)
            {
                if (sub != item)
                {
                    subList.Add(sub);
                }
            }

            item.Superview.Subviews = subList.ToArray();

            subList.Clear();
        }
        /// <summary>
        /// 清空所有子视图
        /// </summary>
        public static void ClearSubView(this NSView item)
        {
            if (item == null)
                return;

            // Only direct subviews are detached; their own children stay attached to them.
            foreach (NSView sub in item.Subviews)
            {
                sub.RemoveFromSuperview();
            }
        }
        /// <summary>
        /// 将当前视图内坐标转换为指定试图内坐标
        /// </summary>
        public static CGPoint LocationInView(this NSView view, NSView specifyView, CGPoint locationInSpecifyView)
        {
            // Converts a point from specifyView's coordinates into this view's; AppKit treats a
            // null specifyView as window coordinates.
            return view.ConvertPointFromView(locationInSpecifyView, specifyView);
        }
        /// <summary>
        /// Converts a Cocoa screen point (origin at the bottom-left of the origin screen, y upward)
        /// into a point whose y runs downward from that screen's top edge.
        /// </summary>
        public static CGPoint PointToVirtualScreen(CoreGraphics.CGPoint posInScreen)
        {
            var pos = CGPoint.Empty;
            // From a background thread the call is repeated synchronously on the main thread and
            // its result taken from the captured local.
            if (!NSThread.IsMain)
            {
                NSBundle.MainBundle.InvokeOnMainThread(() =>
                {
                    pos = PointToVirtualScreen(posInScreen);
                });
            }
            else
            {
                NSScreen ss = NSScreen.MainScreen;
                nfloat all_min_x = 0;
                nfloat all_max_x = 0;
                nfloat all_min_y = 0;
                nfloat all_max_y = 0;

                foreach (NSScreen s in NSScreen.Screens)
                {
                    if (s.Frame.Left < all_min_x)
                        all_min_x = s.Frame.Left;

                    if (s.Frame.Right > all_max_x)
                        all_max_x = s.Frame.Right;

                    if (s.Frame.Top < all_min_y)
                        all_min_y = s.Frame.Top;

                    if (s.Frame.Bottom > all_max_y)
                        all_max_y = s.Frame.Bottom;

                    // ss becomes the screen whose frame origin is (0,0); otherwise the main screen
                    // is kept.
                    if (s.Frame.X == 0)
                    {
                        if (s.Frame.Y == 0)
                            ss = s;
                    }
                }

                nfloat nWidth = all_max_x - all_min_x;
                nfloat nHeight = all_max_y - all_min_y;

                // The bounding-box terms cancel, leaving ss.Frame.Bottom - posInScreen.Y; e.g. a
                // 1440x900 origin screen maps y 100 to 800, while x passes through unchanged.
                pos = new CGPoint(posInScreen.X, nHeight - (posInScreen.Y - all_min_y) + (ss.Frame.Bottom - all_max_y));
            }
            return pos;
        }
        /// <summary>
        /// Combines PointToScreen with the static overload, and runs on the main thread in the same
        /// way.
        /// </summary>
        public static CGPoint PointToVirtualScreen(this NSView view, CGPoint posInView)
        {
            var pos = CGPoint.Empty;
            if (!NSThread.IsMain)
            {
                NSBundle.MainBundle.InvokeOnMainThread(() =>
                {
                    pos = PointToVirtualScreen(view, posInView);
                });
            }
            else
            {
                CGPoint pp = view.PointToScreen(posInView);

                pos = PointToVirtualScreen(pp);
            }
            return pos;
        }
        /// <summary>
        /// Converts the point to content-view coordinates, then offsets it by the screen position
        /// of the window's origin; without a window the point is returned unchanged.
        /// </summary>
        public static CGPoint PointToScreen(this NSView view, CGPoint posInView)
        {
            CGPoint pp = posInView;
            if (view != null && view.Window != null)
            {
                pp = view.ConvertPointToView(posInView, view.Window.ContentView);
                CGPoint windowOrigin = view.Window.ConvertPointToScreen(CGPoint.Empty);

                pp = new CGPoint(windowOrigin.X + pp.X, windowOrigin.Y + pp.Y);
            }

            return pp;
        }
        /// <summary>
        /// Reverses PointToScreen by way of window coordinates; without a view or window the result
        /// is (0,0).
        /// </summary>
        public static CGPoint PointFromScreen(this NSView view, CGPoint posInSceen)
        {
            CGPoint pp = CGPoint.Empty;
            if (view != null && view.Window != null)
            {
                CGPoint pointInWindow = view.Window.ConvertPointFromScreen(posInSceen);
                pp = view.Window.ContentView.ConvertPointToView(pointInWindow, view);
            }

            return pp;
        }
        /// <summary>
        /// 将root坐标转换为当前view坐标
        /// </summary>
        public static CGPoint LocationInView(this NSView view, NSEvent theEvent)
        {
            // The null target makes the event's window location convert from window coordinates
            // into this view's.
            return view.ConvertPointFromView(theEvent.LocationInWindow, null);
        }
        /// <summary>
        /// 将root坐标转换为当前view坐标
        /// </summary>
        public static CGPoint LocationInView(this NSEvent theEvent, NSView view)
        {
            return view.ConvertPointFromView(theEvent.LocationInWindow, null);
        }
        /// <summary>
        /// The result stays in the view's own space but with y measured from the view's top: height
        /// 200 and local y 50 give 150.
        /// </summary>
        public static CGPoint LocationInWindow(this NSEvent theEvent, NSView view)
        {
            CGPoint pp = view.ConvertPointFromView(theEvent.LocationInWindow, null);
            pp = new CGPoint(pp.X, view.Frame.Height - pp.Y);

            return pp;
        }
        /// <summary>
        /// 将root坐标转换为当前view坐标
        /// </summary>
        public static CGPoint LocationInView(this NSView view, CGPoint locationInWindow)
        {
            return view.ConvertPointFromView(locationInWindow, null);
        }
        /// <summary>
        /// 将当前view的坐标转换为root坐标
        /// </summary>
        public static CGPoint LocationInWindow(this NSView view, CGPoint locationInCurrentView)
        {
            // Walks from the view up to the outermost ancestor, adding each frame origin and
            // subtracting each scroll view's visible-rect origin to undo scrolling; e.g. a view at
            // (10,20) in a top-level view at (5,5) maps (1,1) to (16,26).
            CGPoint pp = locationInCurrentView;

            NSView tempView = view;
            while (tempView != null)
            {
                pp.X += tempView.Frame.X;
                pp.Y += tempView.Frame.Y;

                if (tempView is NSScrollView)
                {
                    CGRect rect = (tempView as NSScrollView).DocumentVisibleRect;

                    pp.Y -= rect.Y;
                    pp.X -= rect.X;
                }

                tempView = tempView.Superview;
            }

            return pp;
        }
        /// <summary>
        /// 将两个试图之间rect转换
        /// </summary>
        public static CGRect RectInView(this NSView view, NSView specifyView, CGRect rectInSpecifyView)
        {
            return view.ConvertRectFromView(rectInSpecifyView, specifyView);
        }
        /// <summary>
        /// 将当前view的坐标转换为root坐标
        /// </summary>
        public static CGRect RectInWindow(this NSView view, CGRect rectInCurrentView)
        {
            // Performs the same ancestor walk as the point version, but at each scroll view y is
            // also flipped within the visible rect; the rect's size is returned unchanged.
            CGPoint pp = rectInCurrentView.Location;

            NSView tempView = view;

            while (tempView != null)
            {
                pp.X += tempView.Frame.X;
                pp.Y += tempView.Frame.Y;

                if (tempView is NSScrollView)
                {
                    CGRect rect = (tempView as NSScrollView).DocumentVisibleRect;

                    pp.X -= rect.X;
                    // Example: visible rect with y 100 and height 300, with pp.Y 150, gives 300 -
                    // (150 - 100) = 250.
                    pp.Y = rect.Height - (pp.Y - rect.Y);
                }

                tempView = tempView.Superview;
            }

            return new CGRect(pp, rectInCurrentView.Size);
        }
        /// <summary>
        /// True only when the window's first responder is exactly this view, so a text field whose
        /// field editor holds focus reports false.
        /// </summary>
        public static bool IsFocused(this NSView view)
        {
            if (view.Window == null || view.Window.FirstResponder != view)
            {
                return false;
            }

            return true;
        }
        public static void Focus(this NSView item)
        {
            if (item == null)
                return;

            // With a window, focus goes through MakeFirstResponder; without a window, or when the
            // view already is first responder, BecomeFirstResponder is called directly.
            if (item.Window != null && item.Window.FirstResponder != item)
                item.Window.MakeFirstResponder(item);
            else
                item.BecomeFirstResponder();
        }
        public static void LostFocus(this NSView item)
        {
            if (item == null)
                return;

            // When the view holds focus, passing null to MakeFirstResponder makes the window
            // itself first responder; a windowed view without focus is left alone.
            if (item.Window != null)
            {
                if (item.Window.FirstResponder == item)
                    item.Window.MakeFirstResponder(null);
            }
            else
                item.ResignFirstResponder();

        }
        /// <summary>
        /// Returns the outermost ancestor, or item itself when it has no superview; a null item
        /// throws.
        /// </summary>
        public static NSView GetTopView(this NSView item)
        {
            NSView view = item;
            while (view.Superview != null)
            {
                view = view.Superview;
            }
            return view;
        }

        /// <summary>
        /// Convert.ToInt32 rounds halves to even (2.5 gives 2, 3.5 gives 4) and throws
        /// OverflowException outside the Int32 range.
        /// </summary>
        public static int ToInt(this nfloat num)
        {
            return Convert.ToInt32((double)num);
        }

        public static long ToLong(this nfloat num)
        {
            return Convert.ToInt64((double)num);

        }

        /// <summary>
        /// Goes through decimal, so NaN, infinity or values beyond decimal range throw; 2.1 gives 3
        /// and -2.1 gives -2.
        /// </summary>
        public static long ToCeiling(this nfloat num)
        {
            return Convert.ToInt64(Math.Ceiling(Convert.ToDecimal((double)num)));

        }

        /// <summary>
        /// Rounds toward negative infinity: 2.9 gives 2 and -2.1 gives -3, with the same decimal
        /// limits as ToCeiling.
        /// </summary>
        public static long ToFloor(this nfloat num)
        {
            return Convert.ToInt64(Math.Floor(Convert.ToDecimal((double)num)));
        }
    }
}
