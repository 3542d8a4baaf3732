/*
 * Shows one NSImage inside a padded view and lets the user fit it, show it at 1:1, zoom with the
 * scroll wheel, pan by dragging and rotate it. In place of the image it can also show a loading
 * ring or a failure message with an optional retry link. mPicture is the image assigned through
 * Image, and mDrawImage is what gets drawn: either that same object or a rotated copy. Each zoom,
 * fit or drag rewrites two rectangles: mDrawSrcRect, the part of the image to copy, and
 * mDrawDesRect, the part of the view it fills. It then calls Invalidate, so that DrawRect paints
 * the result. UpdateImageInfo re-runs the cursor setup after layout changes, which decides whether
 * dragging pans.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;
using System;

namespace GarroVik
{
	[Register("tbDrawImageView")]
	public class tbDrawImageView : NSView
	{
		#region// 变量

		/// <summary>
		/// When this is a separate copy rather than mPicture itself, the Image setter and
		/// RotateImage dispose it on their own.
		/// </summary>
		private NSImage mDrawImage;
		/// <summary>
		/// Layout methods subtract Horizontal and Vertical from the Frame size to get the usable
		/// drawing area.
		/// </summary>
		protected tbPadding mPadding = tbPadding.Empty;
		/// <summary>
		/// Current scale, equal to destination width divided by source width, so 1.0 means one
		/// image pixel per view point; ZoomPersent reports it as a percentage.
		/// </summary>
		private nfloat mPersent = 1.0f;
		/// <summary>
		/// Rotation in degrees; RotateImage keeps it inside -270..270 with modulo 360, and the
		/// Image setter applies it to each newly assigned picture when it is nonzero.
		/// </summary>
		private int mRotateDegree;
		private const float MinRate = 0.2f;
		private const float MaxRate = 50f;
		private const float Rate = 0.2f;

		/// <summary>
		/// Given in image coordinates; zooming in after the image fills the view shrinks this
		/// instead of growing the destination, and dragging shifts it.
		/// </summary>
		private CGRect mDrawSrcRect = CGRect.Empty;
		/// <summary>
		/// In view coordinates; it is also the hit area for dragging and the rectangle given to the
		/// cursor setup.
		/// </summary>
		private CGRect mDrawDesRect = CGRect.Empty;
		protected bool mMouseDown = false;
		/// <summary>
		/// Set when a press lands in mDrawDesRect while panning is allowed; MouseUp clears it, and
		/// MouseDragged uses it to keep the closed-hand cursor.
		/// </summary>
		protected bool mMouseDwonInDrawDesRect = false;
		/// <summary>
		/// MouseDragged pans by the difference between the current point and this one and then
		/// stores the new point, so each drag event applies only its own step.
		/// </summary>
		private CGPoint mMouseLocation = CGPoint.Empty;

		/// <summary>
		/// Recomputed by ResetCursorRects on every cursor reset; it gates both the hand cursors and
		/// drag panning.
		/// </summary>
		protected bool mCanUseHandCursor = true;

		private NSTrackingArea _trackingArea;

		/// <summary>
		/// Stays empty until drawText draws the retry label; MouseUp raises ButtonClick when a
		/// release falls inside it.
		/// </summary>
		private CGRect mButtonRect = CGRect.Empty;

		public EventHandler ButtonClick;
		public EventHandler ZoomChanged;

		private bool _IsLoadImage;
		/// <summary>
		/// Holds the assigned image after mRotateDegree has been applied; the view disposes it when
		/// a new image is assigned.
		/// </summary>
		private NSImage mPicture;
		private string _loadingTip = "";
		private string _loadFailTip = "";

		/// <summary>
		/// Ring artwork for the loading indicator; drawProgress reloads it whenever it is null or
		/// invalid.
		/// </summary>
		private NSImage _pressbackground = NSImage.LocalImage("load_press.tiff");

		#endregion

		#region// 构造函数
		public tbDrawImageView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public tbDrawImageView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		#endregion

		#region// 属性

		/// <summary>
		/// The getter builds an area over the current Bounds on first access; setting it to null
		/// makes the next get build a fresh one.
		/// </summary>
		private NSTrackingArea TrackingArea
		{
			get
			{
				if (_trackingArea == null)
				{
					_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseMoved
												   | NSTrackingAreaOptions.MouseEnteredAndExited
												   | NSTrackingAreaOptions.ActiveAlways
												   | NSTrackingAreaOptions.InVisibleRect, this, null);
				}
				return _trackingArea;
			}
			set
			{
				_trackingArea = value;
			}
		}

		/// <summary>
		/// The order matters: the old area is removed before the field is cleared, and the getter
		/// then builds a new area from the current Bounds for AddTrackingArea. Any exception is
		/// swallowed.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			try
			{
				base.UpdateTrackingAreas();
				RemoveTrackingArea(TrackingArea);
				TrackingArea = null;
				AddTrackingArea(TrackingArea);
			}
			catch
			{

			}
		}

		public nfloat ImageScale
		{
			get
			{
				return mPersent;
			}
		}

		#endregion

		#region// 公共方法

		/// <summary>
		/// Returns false, so the view never becomes key-focused; mouse-down, drag and wheel events
		/// are still delivered to it.
		/// </summary>
		public override bool AcceptsFirstResponder()
		{
			return false;
		}

		/// <summary>
		/// Fits the whole image into the padded area. An image smaller than the area is centered at
		/// 1:1. A larger one is scaled on whichever axis is tighter. Example: an 800x600 frame with
		/// no padding and a 1600x600 image has a ratio of 2.67, which beats 1.33, so width limits:
		/// drawWidth 800, drawHeight (600/1600)*800 = 300, destination (0,150,800,300), mPersent
		/// 0.5. Exceptions are logged.
		/// </summary>
		public void SuitSize()
		{
			try
			{
				if (mDrawImage != null)
				{
					// Resetting the source to the whole image discards any earlier zoom or pan.
					mDrawSrcRect = new CGRect(0, 0, mDrawImage.Size.Width, mDrawImage.Size.Height);
					if ((mDrawImage.Size.Width <= Frame.Width - mPadding.Horizontal)
						&& (mDrawImage.Size.Height <= Frame.Height - mPadding.Vertical))
					{
						mDrawDesRect = new CGRect((Frame.Width - mPadding.Horizontal - mDrawImage.Size.Width) / 2, (Frame.Height - mPadding.Vertical - mDrawImage.Size.Height) / 2, mDrawImage.Size.Width, mDrawImage.Size.Height);
						mPersent = 1.0f;
						if (mDrawDesRect.Y < mPadding.Vertical)
						{
							mDrawDesRect.Y = mPadding.Vertical;
						}
					}
					else
					{
						// The int casts truncate fractional sizes, so the fitted rectangle can be
						// up to one point smaller than the exact fit.
						int drawWidth = 0;
						int drawHeight = 0;
						// Compares the image aspect ratio with the aspect ratio of the usable area
						// to pick the axis that constrains the fit.
						if ((mDrawImage.Size.Width / mDrawImage.Size.Height) > ((Frame.Width - mPadding.Horizontal) / (Frame.Height - mPadding.Vertical)))
						{
							drawWidth = (int)(Frame.Width - mPadding.Horizontal);
							drawHeight = (int)((mDrawImage.Size.Height / mDrawImage.Size.Width) * drawWidth);
						}
						else
						{
							drawHeight = (int)(Frame.Height - mPadding.Vertical);
							drawWidth = (int)((mDrawImage.Size.Width / mDrawImage.Size.Height) * drawHeight);
						}

						mDrawDesRect = new CGRect(mPadding.Left + (Frame.Width - mPadding.Horizontal - drawWidth) / 2, mPadding.Top + (Frame.Height - mPadding.Vertical - drawHeight) / 2, drawWidth, drawHeight);

						mPersent = mDrawDesRect.Width / mDrawImage.Size.Width;
					}

					UpdateImageInfo();
				}

				// Runs even with no image, so a cleared Image is repainted as empty.
				Invalidate();
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "tbImageViewForm.SuitSize" });
			}

		}

		#region// zoom

		/// <summary>
		/// Works in two modes. If the destination exactly fills the padded area, the source shrinks
		/// to 80% around its center, a 1.25x magnification. Otherwise the destination grows by 1.2
		/// around its center, and any overflow past the left or top padding is clipped off. Images
		/// of 50x50 or smaller stop once the scale exceeds 150.
		/// </summary>
		public void ZoomIn()
		{
			try
			{
				if (mDrawImage == null)
				{
					return;
				}

				//原图大小不超过50*50，最大放大到150
				if ((mDrawSrcRect.Width <= 50) && (mDrawSrcRect.Height <= 50))
				{
					if ((mDrawDesRect.Width / mDrawSrcRect.Width) > 150)
					{
						return;
					}
				}

				//填充满最大尺寸，开始缩放图片
				if ((mDrawDesRect.Width == (Frame.Width - mPadding.Horizontal))
					&& (mDrawDesRect.Height == (Frame.Height - mPadding.Vertical)))
				{
					CGPoint center = new CGPoint(mDrawSrcRect.X + mDrawSrcRect.Width / 2, mDrawSrcRect.Y + mDrawSrcRect.Height / 2);


					// The source keeps its center while its width and height become 80%; mPersent
					// is then recomputed from the new ratio.
					CGPoint afterScalePoint = new CGPoint(center.X - (mDrawSrcRect.Width * 0.8f / 2), center.Y - (mDrawSrcRect.Height * 0.8f / 2));
					mDrawSrcRect = new CGRect(afterScalePoint.X, afterScalePoint.Y, (center.X - afterScalePoint.X) * 2, (center.Y - afterScalePoint.Y) * 2);
					mPersent = mDrawDesRect.Size.Width / mDrawSrcRect.Size.Width;
				}
				else
				{
					mPersent *= 1.2f;
					CGPoint center = new CGPoint(mDrawDesRect.X + mDrawDesRect.Width / 2, mDrawDesRect.Y + mDrawDesRect.Height / 2);
					CGPoint after = new CGPoint(center.X - (mDrawDesRect.Width * 1.2f / 2), center.Y - (mDrawDesRect.Height * 1.2f / 2));

					mDrawDesRect = new CGRect(after.X, after.Y, (center.X - after.X) * 2, (center.Y - after.Y) * 2);

					// Example: a source 1000 wide shown in a destination 800 wide at X 0 grows to
					// 960 wide at X -80. padding = (int)(1000*80/960) = 83, so the source becomes
					// X+83 and 834 wide, and the destination is clamped to X 0 and 800 wide.
					if (mDrawDesRect.X < mPadding.Left)
					{
						int padding = (int)(mDrawSrcRect.Width * Math.Abs(mPadding.Left - mDrawDesRect.X) / mDrawDesRect.Width);

						mDrawSrcRect = new CGRect(mDrawSrcRect.X + padding, mDrawSrcRect.Y, mDrawSrcRect.Width - padding * 2, mDrawSrcRect.Height);
						mDrawDesRect = new CGRect(mPadding.Left, mDrawDesRect.Y, Frame.Width - mPadding.Horizontal, mDrawDesRect.Height);
					}
					// Same clipping on the vertical axis, using the top padding and the usable
					// height.
					if (mDrawDesRect.Y < mPadding.Top)
					{
						int padding = (int)(mDrawSrcRect.Height * Math.Abs(mPadding.Top - mDrawDesRect.Y) / mDrawDesRect.Height);
						mDrawSrcRect = new CGRect(mDrawSrcRect.X, mDrawSrcRect.Y + padding, mDrawSrcRect.Width, mDrawSrcRect.Height - padding * 2);
						mDrawDesRect = new CGRect(mDrawDesRect.X, mPadding.Top, mDrawDesRect.Width, Frame.Height - mPadding.Vertical);
					}
				}

				UpdateImageInfo();
				Invalidate();

				// Listeners can read ZoomPersent or ImageScale here to show the new scale.
				ZoomChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "tbImageViewForm.ZoomIn" });
			}
		}

		/// <summary>
		/// Truncates toward zero: mPersent 0.5 gives "50%", and 1.255 gives "125%".
		/// </summary>
		public string ZoomPersent
		{
			get
			{
				return string.Format("{0}%", (int)(mPersent * 100));
			}
		}

		/// <summary>
		/// If the destination is smaller than the padded area on both axes, it shrinks to 80%
		/// around its center. Otherwise the source grows by 1.2 around its center and is then
		/// pushed back inside the image on each edge. Zooming stops once the destination is 50x50
		/// or smaller.
		/// </summary>
		public void ZoomOut()
		{
			try
			{
				if (mDrawImage == null)
				{
					return;
				}

				//原图大小不超过50*50
				if ((mDrawDesRect.Width <= 50) && (mDrawDesRect.Height <= 50))
				{
					return;
				}

				//还没最大化到窗口全部范围，现在是缩小图片，直接缩小绘制的大小
				if ((mDrawDesRect.Width < (Frame.Width - mPadding.Horizontal))
					&& (mDrawDesRect.Height < (Frame.Height - mPadding.Vertical)))
				{
					CGPoint center = new CGPoint(mDrawDesRect.X + mDrawDesRect.Width / 2, mDrawDesRect.Y + mDrawDesRect.Height / 2);
					CGPoint after = new CGPoint(center.X - (mDrawDesRect.Width * 0.8f / 2), center.Y - (mDrawDesRect.Height * 0.8f / 2));
					mDrawDesRect = new CGRect(after.X, after.Y, (center.X - after.X) * 2, (center.Y - after.Y) * 2);
					mPersent *= 0.8f;
				}
				else
				{
					//图片已经占满窗口全部位置，现在缩放的是截取范围
					CGPoint center = new CGPoint(mDrawSrcRect.X + mDrawSrcRect.Width / 2, mDrawSrcRect.Y + mDrawSrcRect.Height / 2);
					CGPoint after = new CGPoint(center.X - (mDrawSrcRect.Width * 1.2f / 2), center.Y - (mDrawSrcRect.Height * 1.2f / 2));
					mDrawSrcRect = new CGRect(after.X, after.Y, (center.X - after.X) * 2, (center.Y - after.Y) * 2);

					//缩小之后的截取左突然小于0，下面小于是一样的道理
					if (mDrawSrcRect.Left < 0)
					{
						if (mDrawSrcRect.Width <= mDrawImage.Size.Width)
						{
							mDrawSrcRect = new CGRect(0, mDrawSrcRect.Top, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							//既然截取左<0；代表截取的宽度已经超过原图的宽度了啊，原图尺寸和截取的尺寸作比较，获得需要移动截取的距离
							nfloat excuteWidth = mDrawSrcRect.Width - mDrawImage.Size.Width;
							// Example: source 1200 wide, image 1000 wide, destination 800 wide.
							// excuteWidth is 200 and needSetWidth is 800*200/1200 ≈ 133.3. The
							// destination becomes 666.7 wide, shifted 66.7 right, and 666.7/1000
							// equals the old 800/1200.
							nfloat needSetWidth = (mDrawDesRect.Width * excuteWidth) / mDrawSrcRect.Width;
							mDrawSrcRect = new CGRect(0, mDrawSrcRect.Top, mDrawImage.Size.Width, mDrawSrcRect.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left + needSetWidth / 2, mDrawDesRect.Top, mDrawDesRect.Width - needSetWidth, mDrawDesRect.Height);
						}
					}

					//下面类推
					if (mDrawSrcRect.Right > mDrawImage.Size.Width)
					{
						if (mDrawSrcRect.Width <= mDrawImage.Size.Width)
						{
							mDrawSrcRect = new CGRect(mDrawImage.Size.Width - mDrawSrcRect.Width, mDrawSrcRect.Top, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							nfloat excuteWidth = mDrawSrcRect.Width - mDrawImage.Size.Width;
							nfloat needSetWidth = (mDrawDesRect.Width * excuteWidth) / mDrawSrcRect.Width;
							mDrawSrcRect = new CGRect(0, mDrawSrcRect.Top, mDrawImage.Size.Width, mDrawSrcRect.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left + needSetWidth / 2, mDrawDesRect.Top, mDrawDesRect.Width - needSetWidth, mDrawDesRect.Height);
						}
					}

					// The top and bottom checks repeat the horizontal logic on the height axis.
					if (mDrawSrcRect.Top < 0)
					{
						if (mDrawSrcRect.Height <= mDrawImage.Size.Height)
						{
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, 0, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							nfloat excuteHeight = mDrawSrcRect.Height - mDrawImage.Size.Height;
							nfloat needSetHeight = (mDrawDesRect.Height * excuteHeight) / mDrawSrcRect.Height;
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, 0, mDrawSrcRect.Width, mDrawImage.Size.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left, mDrawDesRect.Top + needSetHeight / 2, mDrawDesRect.Width, mDrawDesRect.Height - needSetHeight);
						}
					}


					if (mDrawSrcRect.Bottom > mDrawImage.Size.Height)
					{
						if (mDrawSrcRect.Height <= mDrawImage.Size.Height)
						{
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, mDrawImage.Size.Height - mDrawSrcRect.Height, mDrawSrcRect.Width, mDrawSrcRect.Height);
						}
						else
						{
							nfloat excuteHeight = mDrawSrcRect.Height - mDrawImage.Size.Height;
							nfloat needSetHeight = (mDrawDesRect.Height * excuteHeight) / mDrawSrcRect.Height;
							mDrawSrcRect = new CGRect(mDrawSrcRect.Left, 0, mDrawSrcRect.Width, mDrawImage.Size.Height);
							mDrawDesRect = new CGRect(mDrawDesRect.Left, mDrawDesRect.Top + needSetHeight / 2, mDrawDesRect.Width, mDrawDesRect.Height - needSetHeight);
						}
					}

					// Recomputed from the final rectangles, because the edge clamping may have
					// changed both of them.
					mPersent = mDrawDesRect.Width / mDrawSrcRect.Width;
				}

				UpdateImageInfo();
				Invalidate();
				ZoomChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "tbImageViewForm.ZoomOut" });
			}
		}

		#endregion

		#region// 旋转

		/// <summary>
		/// Rotates the current drawn image rather than mPicture, so repeated turns add up, and
		/// mRotateDegree stays unchanged. The result is then refitted with SuitSize.
		/// </summary>
		public void Turnleft()
		{
			try
			{
				if (mDrawImage == null)
				{
					return;
				}

				// Taking a clone when both fields are the same object makes the rotation start
				// from a separate object.
				if (mPicture == mDrawImage)
				{
					// mDrawImage在之前的状态可以在draw函数下直接绘制，属于迫不得已才这样
					mDrawImage = mPicture.Clone();
				}

				mDrawImage = mDrawImage.RotateFlip(RotateFlipTypeEnum.Rotate270FlipNone);
				
				SuitSize();
				Invalidate();
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "tbImageViewForm.RotateLeft" });
			}
		}

		/// <summary>
		/// Mirrors Turnleft, using Rotate90FlipNone instead of Rotate270FlipNone.
		/// </summary>
		public void TurnRight()
		{
			try
			{
				if (mDrawImage == null)
				{
					return;
				}

				if (mPicture == mDrawImage)
				{
					// mDrawImage在之前的状态可以在draw函数下直接绘制，属于迫不得已才这样
					mDrawImage = mPicture.Clone();
				}

				// mDrawImage 是通过旋转产生的，这里进行整副图片旋转即可，无需调整旋转角度值
				mDrawImage = mDrawImage.RotateFlip(RotateFlipTypeEnum.Rotate90FlipNone);

				SuitSize();
				Invalidate();
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "tbImageViewForm.RotateRight" });
			}
		}

		/// <summary>
		/// Maps mRotateDegree to the angle passed to RotateFlip: -90 or 270 gives 90, 90 or -270
		/// gives 270, and ±180 gives 180. Any other value, such as 0, gives 0.
		/// </summary>
		private nfloat GetRotateDegree()
		{
			nfloat degree = 0;

			if (mRotateDegree == -90 || mRotateDegree == 270)
			{
				degree = 90;
			}
			else if (mRotateDegree == 90 || mRotateDegree == -270)
			{
				degree = 270;
			}
			else if (mRotateDegree == 180 || mRotateDegree == -180)
			{
				degree = 180;
			}

			return degree;
		}

		/// <summary>
		/// Each step rebuilds mDrawImage from mPicture instead of rotating the previous result. C#
		/// % keeps the sign of the left operand, so four left turns give -360 % 360 = 0.
		/// </summary>
		private void RotateImage(bool rotateLeft)
		{
			try
			{
				if (mDrawImage == null)
				{
					return;
				}

				mRotateDegree += rotateLeft ? -90 : 90;
				mRotateDegree %= 360;

				NSImage oldImage = mDrawImage;
				// 旋转以mPicture为基础画面旋转，会内存泄漏，必须回收mDrawImage之前产生的对象
				mDrawImage =  mPicture.RotateFlip(GetRotateDegree());
				if (oldImage != mPicture)
				{
					oldImage.Dispose();
				}
				SuitSize();
				Invalidate();
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "tbImageViewForm.RotateImage" });
			}
		}

		#endregion

		#region RealSize

		/// <summary>
		/// 让图片恢复1:1比例，且一定全部显示出来
		/// </summary>
		public void RealSize()
		{
			try
			{
				if (mDrawImage == null)
				{
					return;
				}

				// The scale is fixed at 1. An image larger than the area is shown through a window
				// the size of the area, centered on the image. Example: a 2000x1000 image in an
				// 800x600 area gives the source (600,200,800,600).
				mPersent = 1.0f;
				if ((mDrawImage.Size.Width <= Frame.Width - mPadding.Horizontal)
					&& (mDrawImage.Size.Height <= Frame.Height - mPadding.Vertical))
				{
					mDrawSrcRect = new CGRect(0, 0, mDrawImage.Size.Width, mDrawImage.Size.Height);
					mDrawDesRect = new CGRect((Frame.Width - mPadding.Horizontal - mDrawImage.Size.Width) / 2, (Frame.Height - mPadding.Vertical - mDrawImage.Size.Height) / 2, mDrawImage.Size.Width, mDrawImage.Size.Height);
					if (mDrawDesRect.Y < mPadding.Vertical)
					{
						mDrawDesRect.Y = mPadding.Vertical;
					}
				}
				else
				{
					mDrawDesRect = new CGRect(mPadding.Left, mPadding.Top, Frame.Width - mPadding.Horizontal, Frame.Height - mPadding.Vertical);
					mDrawSrcRect = new CGRect((mDrawImage.Size.Width - (Frame.Width - mPadding.Horizontal)) / 2, (mDrawImage.Size.Height - (Frame.Height - mPadding.Vertical)) / 2, Frame.Width - mPadding.Horizontal, Frame.Height - mPadding.Vertical);
				}

				UpdateImageInfo();
				Invalidate();
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "tbImageViewForm.RealSize" });
			}
		}

		/// <summary>
		/// Returns the image as currently drawn, which may be a rotated copy rather than the one
		/// assigned through Image.
		/// </summary>
		public NSImage DrawPicture
		{
			get
			{
				return mDrawImage;
			}
		}

		#endregion

		/// <summary>
		/// 是否正在加载图片
		/// </summary>
		public bool IsLoadImage
		{
			get
			{
				return _IsLoadImage;
			}
			set
			{
				// ProgressValue is reset and the view repainted only when the flag actually
				// changes.
				if (_IsLoadImage != value)
				{
					_IsLoadImage = value;
					ProgressValue = 0;
					Invalidate();
				}

				// Dropping mDrawImage makes the zoom, rotate and wheel handlers return early until
				// Image is assigned again.
				if (value)
				{
					mDrawImage = null;
				}
			}
		}

		/// <summary>
		/// 正在加载图片的提示
		/// </summary>
		public string LoadingTip
		{
			get
			{
				return _loadingTip;
			}
			set
			{
				_loadingTip = value;
			}
		}

		//进度值
		public int ProgressValue { get; set; }

		/// <summary>
		/// Marks the whole Bounds dirty; AppKit then calls DrawRect on its next display pass.
		/// </summary>
		public void Invalidate()
		{
			NeedsDisplay = true;
			SetNeedsDisplayInRect(Bounds);
		}

		/// <summary>
		/// 加载图片失败的提示
		/// </summary>
		public string LoadFailTip
		{
			get
			{
				return _loadFailTip;
			}
			set
			{
				_loadFailTip = value;

				// Clearing the tip also turns retry off, but a non-empty tip does not turn
				// CanRetry on.
				if (value.IsEmpty())
				{
					CanRetry = false;
				}
			}
		}

		/// <summary>
		/// 是否允许重试，要记得监听ButtonClick
		/// </summary>
		public bool CanRetry { get; set; }

		#region// Image

		public NSImage Image
		{
			get
			{
				return mPicture;
			}

			set
			{
				// A rotated copy is disposed here only when it is a separate object, so mPicture
				// is not disposed twice.
				if (mDrawImage != null && mDrawImage != mPicture)
				{
					mDrawImage.Dispose();
					mDrawImage = null;
				}

				if (mPicture != null)
				{
					mPicture.Dispose();
					mPicture = null;
				}

				// The view takes ownership of the assigned image. When mRotateDegree is nonzero,
				// the stored picture is whatever ImageHelper.GetRotateImage returns. SuitSize then
				// refits the image and repaints.
				if (value != null)
				{
					mPicture = value;
					if (mRotateDegree != 0)
					{
						mPicture = ImageHelper.GetRotateImage(mPicture, mRotateDegree);
					}
					mDrawImage = mPicture;
				}
				else
				{
					mPicture = null;
					mDrawImage = null;
				}

				SuitSize();
			}
		}

		public int RotateDegree
		{
			get
			{
				return mRotateDegree;
			}

			// Only stores the value; it takes effect at the next Image assignment or RotateImage
			// call.
			set
			{
				mRotateDegree = value;
			}
		}

		#endregion

		#endregion

		#region// 绘制


		/// <summary>
		/// Calls ResetCursorRects directly so that mCanUseHandCursor matches the rectangles just
		/// computed.
		/// </summary>
		private void UpdateImageInfo()
		{
			ResetCursorRects();
		}

		/// <summary>
		/// dirtyRect is ignored; DrawImage repaints everything from the current state.
		/// </summary>
		public override void DrawRect(CGRect dirtyRect)
		{
			DrawImage();
		}

		/// <summary>
		/// Centers the measured message in the frame. With CanRetry set, it draws the localized
		/// retry label in blue 8 points to the right and stores its rectangle in mButtonRect for
		/// the click test in MouseUp.
		/// </summary>
		private void drawText(string text, float fontSize)
		{
			CGSize imageSize = GuiHelper.MeasureText(text, ThemeFont.SystemFontOfSize(fontSize));

			nfloat x = (Frame.Width - imageSize.Width) / 2;
			nfloat y = (Frame.Height - imageSize.Height) / 2;

			CGRect rect = new CGRect(x, y, imageSize.Width, imageSize.Height);
			GuiHelper.DrawText(text, NSColor.White, ThemeFont.SystemFontOfSize(13), rect.ToInt(), NSTextAlignment.Center, NSLineBreakMode.Clipping);

			if (CanRetry)
			{
				string retryText = LocalizationExtensions.LocalString("Common_Retry");

				x += imageSize.Width;
				x += 8;

				imageSize = GuiHelper.MeasureText(retryText, ThemeFont.SystemFontOfSize(fontSize));
				rect = new CGRect(x, y, imageSize.Width, imageSize.Height);

				GuiHelper.DrawText(retryText, ThemeColor.FromRgba(55, 163, 255, 1.0f), ThemeFont.SystemFontOfSize(13), rect.ToInt(), NSTextAlignment.Center, NSLineBreakMode.Clipping, false, true);
				mButtonRect = rect;
			}
		}

		/// <summary>
		/// Treats value as a percentage: angle is value*3.6 degrees, and the wedge spans from 90 to
		/// 90-angle degrees. Example: 25 gives angle 90 and fangle 0, a quarter wedge. A value of 0
		/// is raised to 1, a 3.6-degree sliver. The ring and a translucent white wedge are composed
		/// into a temporary image, drawn centered, then disposed.
		/// </summary>
		private void drawProgress(int value)
		{
			try
			{

				if (value == 0)
				{
					value = 1;
				}

				if (_pressbackground == null || !_pressbackground.IsValid())
				{
					_pressbackground = NSImage.LocalImage("load_press.tiff");
				}

				// If the artwork still cannot be loaded, nothing is drawn for this pass.
				if (_pressbackground == null || !_pressbackground.IsValid())
				{
					return;
				}
				CGPoint center = CGPoint.Empty;
				float angle = value * 3.6f;
				float fangle = 90 - angle;
				float radius = 0f;
				NSColor fillColor = ThemeColor.FromRgba(255, 255, 255, 0.4f);

				NSImage image = _pressbackground;
				NSImage tempImg = new NSImage(image.Size);
				CGSize size = image.Size;

				tempImg.LockFocus();
				image.Draw(new CGPoint(0.0f, 0.0f), new CGRect(0, 0, size.Width, size.Height), NSCompositingOperation.SourceOver, 1);

				//绘制扇形遮罩
				center = new CGPoint(size.Width / 2.0f, size.Height / 2.0f).ToInt();
				// The radius is half the ring height minus 4, so the wedge stays inside the ring
				// image.
				radius = (float)size.Height / 2.0f - 4;
				fillColor.Set();
				using (NSBezierPath path = new NSBezierPath())
				{
					path.LineWidth = 2f;
					path.Flatness = 0.1f;
					path.MoveTo(center);
					path.AppendPathWithArc(center, radius, 90, fangle, clockwise: true);
					path.ClosePath();
					path.Fill();
				}
				tempImg.UnlockFocus();

				CGRect frame = this.Frame;
				nfloat x = (frame.Width - size.Width) / 2.0f;
				nfloat y = (frame.Height - size.Height) / 2.0f;
				tempImg.Draw(new CGPoint(x, y), new CGRect(0, 0, size.Width, size.Height), NSCompositingOperation.SourceOver, 1);
				tempImg.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[] { "drawProgress" });
			}
		}

		/// <summary>
		/// Draws one thing in order of priority: the loading ring, then the failure text, then the
		/// image.
		/// </summary>
		private void DrawImage()
		{
			if (IsLoadImage)
			{
				drawProgress(ProgressValue);
				return;
			}
			if (LoadFailTip.IsNotEmpty())
			{
				drawText(LoadFailTip, 13);
				return;
			}

			if (mDrawImage == null)
			{

				return;
			}

			// An empty source falls back to an origin-anchored rectangle the size of the
			// destination.
			if (mDrawSrcRect.IsEmpty)
			{
				mDrawSrcRect = new CGRect(0, 0, mDrawDesRect.Size.Width, mDrawDesRect.Size.Height);
			}

			mDrawImage.Draw(mDrawDesRect.ToInt(), mDrawSrcRect.ToInt(), NSCompositingOperation.SourceOver, 1, true, null);
		}
		#endregion

		#region// event function

		/// <summary>
		/// The press point is stored even outside the image, so the first drag delta is measured
		/// from the press.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);

			CGPoint position = LocationInView(theEvent);
			mMouseLocation = position;
			if (mCanUseHandCursor && mDrawDesRect.Contains(position))
			{
				mMouseDwonInDrawDesRect = true;
				NSCursor.ClosedHandCursor.Set();
			}
		}

		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp(theEvent);
			CGPoint position = LocationInView(theEvent);

			// The open hand is restored only if the release is still over the image.
			if (mCanUseHandCursor && mMouseDwonInDrawDesRect)
			{
				mMouseDwonInDrawDesRect = false;

				if (mDrawDesRect.Contains(position))
				{
					NSCursor.OpenHandCursor.Set();
				}
			}

			// The retry hit test does not depend on panning, so it works while the failure text is
			// shown.
			if (!mButtonRect.IsEmpty && mButtonRect.Contains(position))
			{
				ButtonClick?.Invoke(this, EventArgs.Empty);
			}
		}

		public override void ScrollWheel(NSEvent theEvent)
		{
			base.ScrollWheel(theEvent);
			if (mDrawImage == null)
			{
				return;
			}

			// Each wheel event is one zoom step whatever its magnitude; a DeltaY of zero does
			// nothing.
			if (theEvent.DeltaY > 0)
			{
				ZoomIn();
			}
			else if (theEvent.DeltaY < 0)
			{
				ZoomOut();
			}
		}

		/// <summary>
		/// Moves the source opposite to the pointer, so the content follows the pointer: dragging
		/// right by 10 lowers the source X by 10. On each axis, a move that would push the source
		/// past exactly one edge of the image is undone. A source larger than the image on an axis
		/// can still move.
		/// </summary>
		public override void MouseDragged(NSEvent theEvent)
		{
			base.MouseDragged(theEvent);
			CGPoint position = LocationInView(theEvent);

			if (mDrawImage != null && mDrawDesRect.Contains(position) && mCanUseHandCursor)
			{
				CGPoint oldLocation = mDrawSrcRect.Location;
				mDrawSrcRect = new CGRect(mDrawSrcRect.X - (position.X - mMouseLocation.X), mDrawSrcRect.Y - (position.Y - mMouseLocation.Y), mDrawSrcRect.Width, mDrawSrcRect.Height);

				if (mDrawSrcRect.X < 0)
				{
					if (mDrawSrcRect.Right < mDrawImage.Size.Width)
					{
						mDrawSrcRect = new CGRect(oldLocation.X, mDrawSrcRect.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
					}
				}

				if (mDrawSrcRect.Y < 0)
				{
					if (mDrawSrcRect.Bottom < mDrawImage.Size.Height)
					{
						mDrawSrcRect = new CGRect(mDrawSrcRect.X, oldLocation.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
					}
				}

				if (mDrawSrcRect.Right > mDrawImage.Size.Width && mDrawSrcRect.X > 0)
				{
					mDrawSrcRect = new CGRect(oldLocation.X, mDrawSrcRect.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
				}

				if (mDrawSrcRect.Bottom > mDrawImage.Size.Height && mDrawSrcRect.Y > 0)
				{
					mDrawSrcRect = new CGRect(mDrawSrcRect.X, oldLocation.Y, mDrawSrcRect.Width, mDrawSrcRect.Height);
				}

				// Updated only while the pointer is over the image, so motion outside is not
				// counted when the pointer comes back.
				mMouseLocation = position;
				Invalidate();
			}

			// Re-applies the closed hand during a drag in case another cursor rect replaced it.
			if (mCanUseHandCursor && mMouseDwonInDrawDesRect && NSCursor.CurrentCursor != NSCursor.ClosedHandCursor)
			{
				NSCursor.ClosedHandCursor.Set();
			}
		}

		#endregion

		#region 光标

		/// <summary>
		/// Enables panning and the open-hand cursor only when an image exists, the destination
		/// spans the full frame width or height, and the source is offset from the origin.
		/// Otherwise the arrow cursor is used and panning is disabled. Because SuitSize puts the
		/// source at the origin, panning stays off until a zoom shifts it.
		/// </summary>
		public override void ResetCursorRects()
		{
			base.ResetCursorRects();

			if (mDrawImage != null)
			{
				//绘制的区域有填充全部，并且截取区域偏移
				if (mDrawDesRect.Width == Frame.Width || mDrawDesRect.Height == Frame.Height)
				{
					if (mDrawSrcRect.X > 0 || mDrawSrcRect.Y > 0)
					{
						mCanUseHandCursor = true;
						AddCursorRect(mDrawDesRect, NSCursor.OpenHandCursor);
						return;
					}
				}
			}

			mCanUseHandCursor = false;
			AddCursorRect(mDrawDesRect, NSCursor.ArrowCursor);
		}

		#endregion

		#region private function

		/// <summary>
		/// Passing null converts from window coordinates into this view's coordinates.
		/// </summary>
		private CGPoint LocationInView(NSEvent theEvent)
		{
			return ConvertPointFromView(theEvent.LocationInWindow, null);
		}

		private void ReleaseDesignerOutlets()
		{
		}

		#endregion
	}
}
