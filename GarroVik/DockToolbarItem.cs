using System;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// 实现DockWindow上的按钮。
	/// </summary>
	public class DockToolbarItem
    {
        /// <summary>
        /// 鼠标经过时的图像
        /// </summary>
        /// <value>The mouse hover image.</value>
        public NSImage MouseHoverImage { get; set; }
        /// <summary>
        /// 鼠标离开时的图像
        /// </summary>
        /// <value>The mouse exit image.</value>
        public NSImage MouseExitImage { get; set; }
        /// <summary>
        /// 不可用状态下的图像
        /// </summary>
        /// <value>The disable image.</value>
        public NSImage DisableImage { get; set; }
        /// <summary>
        /// 选中状态下的图像（当button.State==2)这时的图像
        /// </summary>
        /// <value>The selected image.</value>
        public NSImage SelectedImage { get; set; }
        /// <summary>
        /// 鼠标离开时背景颜色
        /// </summary>
        /// <value>The color of the background.</value>
        public NSColor BackgroundColor { get; set; }
        /// <summary>
        /// 鼠标经过是的背景颜色
        /// </summary>
        /// <value>The color of the hover background.</value>
        public NSColor HoverBackgroundColor { get; set; }
        /// <summary>
        /// 按纽的文本。
        /// </summary>
        /// <value>The title.</value>
        public NSString Title { get; set; }
        /// <summary>
        /// 主题文本的颜色
        /// </summary>
        /// <value>The color of the text.</value>
        public NSColor TextColor { get; set; }
        /// <summary>
        /// 禁用时文本的颜色
        /// </summary>
        /// <value>The color of the disable text.</value>
        public NSColor DisableTextColor { get; set; }
        /// <summary>
        /// 画的范围
        /// </summary>
        /// <value>The bounds.</value>
        public CGRect Bounds { get; set; }
        /// <summary>
        /// 实际响应事件的范围
        /// </summary>
        /// <value>The action bounds.</value>
        public CGRect ActionBounds { get; set; }
        /// <summary>
        /// 是否可用
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// 关键字
        /// </summary>
        /// <value>The button key.</value>
        public string ButtonKey { get; set; }
        /// <summary>
        /// 可选中的状态,0未选中，2选中,-1不能被选中。
        /// </summary>
        /// <value>The state.</value>
        public int State { get; set; }
        /// <summary>
        /// 当State=2时使用。
        /// </summary>
        /// <value><c>true</c> if is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected { get; set; }
        /// <summary>
        /// 是否隐藏
        /// </summary>
        /// <value><c>true</c> if hidden; otherwise, <c>false</c>.</value>
        public bool Hidden { get; set; }       
        /// <summary>
        /// 是否自动计算里的的边距.如果不计算，那么当前的数据在原有的基础上加(为了向前兼容，默认值为FALSE)
        /// </summary>
        /// <value><c>true</c> if contains margin; otherwise, <c>false</c>.</value>
        public bool ContainsMargin { get; set; }
        /// <summary>
        /// 是否有动画
        /// </summary>
        /// <value><c>true</c> if is animated; otherwise, <c>false</c>.</value>
        public bool IsAnimated { get; set; }
        /// <summary>
        /// Margin的值
        /// </summary>
        /// <value>The margin.</value>
        public SplitHelper Margin { get; set; }
        /// <summary>
        /// 是否允许当State=-1时鼠标可以按下.
        /// </summary>
        /// <value>The allow mouse down when disable.</value>
        public bool CanMouseDown { get; set; } = true;
        /// <summary>
        /// 是否允许隐藏。
        /// </summary>
        /// <value><c>true</c> if allow hidden; otherwise, <c>false</c>.</value>
        public bool AllowHidden { get; set; } = true;
        /// <summary>
        /// 说明按纽上的图片放在icon(x,  title)，还可以是title(x, icon)等等。
        /// </summary>
        /// <value>The image position.</value>
        public NSCellImagePosition ImagePosition { get; set; } = NSCellImagePosition.ImageAbove;
        /// <summary>
        /// 是否绘标题
        /// </summary>
        /// <value><c>true</c> if draw title; otherwise, <c>false</c>.</value>
        public bool DrawTitle { get; set; } = true;
        /// <summary>
        /// If >0 then column button get the sum height, so this column
        /// add(0-ImageDelta / count) to one button's height. 
        /// </summary>
        /// <value>The image delta.</value>
        public nfloat ImageDelta { get; set; } = 1;
		/// <summary>
		/// 编号
		/// </summary>
		public string ID = Common.NewGuid();
		/// <summary>
		/// 是不是分隔条
		/// </summary>
		public bool IsDivider { get; set; }
		/// <summary>
		/// Two items are equal when their ID values compare equal; ID is a new GUID per instance
		/// unless it is assigned.
		/// </summary>
		public bool Equals(DockToolbarItem objA)
        {
            if (objA == null)
            {
                return false;
            }
            return ID.Compare(objA.ID);
        }

        /// <summary>
        /// 把另一个对象的值复制过来
        /// </summary>
        /// <param name="obj">Object.</param>
        public void Copy(DockToolbarItem obj)
        {
            // Images, colors and Margin are shared by reference, not cloned, so changing one on
            // either item shows on both.
            this.DisableImage = obj.DisableImage;
            this.MouseHoverImage = obj.MouseHoverImage;
            this.MouseExitImage = obj.MouseExitImage;
            this.ImagePosition = obj.ImagePosition;
            this.TextColor = obj.TextColor;
            this.ButtonKey = obj.ButtonKey;
            this.State = obj.State;
            this.DrawTitle = obj.DrawTitle;
            this.Margin = obj.Margin;
            this.Title = obj.Title;
            this.SelectedImage = obj.SelectedImage;
            this.BackgroundColor = obj.BackgroundColor;
            this.HoverBackgroundColor = obj.HoverBackgroundColor;
            this.CanMouseDown = obj.CanMouseDown;
            this.AllowHidden = obj.AllowHidden;
            this.ContainsMargin = obj.ContainsMargin;
        }

        /// <summary>
        /// Wraps the string in a new NSString on every call.
        /// </summary>
        public void SetTitle(string title)
        {
            this.Title = new NSString(title);
        }
	}
}
