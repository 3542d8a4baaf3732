/*
 * Holds the result of a screenshot: the device that took it and the captured NSImage.
 */
using AppKit;

namespace GarroVik
{
    public class AirScreenshotCallBackArgs
	{
        private AirDevice mDevice;
        /// <summary>
        /// 执行截图动作的设备
        /// </summary>
        public AirDevice Device
        {
            get
            {
                return mDevice;
            }
            set
            {
                mDevice = value;
            }
        }

        private NSImage mImage;
		/// <summary>
		/// 截图的图片
		/// </summary>
		public NSImage Image
		{
			get
			{
				return mImage;
			}
			set
			{
				mImage = value;
			}
		}

		/// <summary>
		/// The class does not declare IDisposable, so a using statement cannot call this; the owner
		/// must call Dispose directly. It frees the image but leaves Image still referring to it.
		/// </summary>
		public void Dispose()
		{
			if (Image != null)
			{
				Image.Dispose();
			}
		}
	}
}
