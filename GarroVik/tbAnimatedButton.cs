/*
 * Shows a button image that steps through frames, taken either from the ImageSources array or from
 * a multi-frame image file read with ImageIO. Starting an animation first stops any earlier one,
 * then runs animateStart on a new NSThread. The run loop of that thread hosts a repeating timer
 * that calls runGifAnimate. Each tick posts the frame change to the main thread, where _imageIndex
 * is advanced and Image is set. When ImageSources holds frames it is used in place of the file
 * source.
 */
using System;
using Foundation;
using ImageIO;
using AppKit;
using CoreGraphics;
using CoreFoundation;
using SeldeVia;

namespace GarroVik
{
    [Register("tbAnimatedButton")]
    public class tbAnimatedButton : NSButton
    {
        
        /// <summary>
        /// Whenever this array is non-empty, its frames are shown instead of a file loaded by
        /// SetImageWithFile.
        /// </summary>
        public NSImage[] ImageSources { get; set; }
        private CGImageSource _imageSource;
        private string _imagePath;
        private NSThread _thdAnimate;
        private NSTimer _tmrAnimate;
        private bool _animated;
        private nint _imageIndex = 0;
        private double _interval = 0.1;

        public tbAnimatedButton()
        {
        }

        public tbAnimatedButton(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Loads no frames itself: it animates whatever ImageSources holds, or the image source
        /// left by an earlier SetImageWithFile call. interVal is the timer period in seconds.
        /// </summary>
        public void StartAnimate(double interVal = 1)
        {
            _imageIndex = 0;
            _interval = interVal;
            _animated = true;
            stopAnimate();
            _thdAnimate = new NSThread(this, new ObjCRuntime.Selector("animateStart"), null);
            _thdAnimate.Start();
        }

        public void SetImageWithFile(string imagePath, bool animated, double interval = 0.1)
        {
            _imagePath = imagePath;
            _animated = animated;
            _interval = interval;
            _imageIndex = 0;
            stopAnimate();

            if (_animated)
            {
                // If loading fails, no thread is started and the button keeps its current image.
                _imageSource = CGImageSource.FromUrl(Foundation.NSUrl.FromFilename(_imagePath));
                if (_imageSource == null || _imageSource.ImageCount == 0)
                {
                    Log.Error("tbAnimatedButton create cgimagesource fail!, image path: {0}", _imagePath);
                    return;
                }
        
                _thdAnimate = new NSThread(this, new ObjCRuntime.Selector("animateStart"), null);
                _thdAnimate.Start();
            }
            else
            {
                this.Image = NSImage_Extension.LocalImage(_imagePath);
            }
        }

        private void stopAnimate()
        {
            // _tmrAnimate is set on the animation thread, so it can still be null here if that
            // thread has not created its timer yet; cancelling the thread still ends that timer.
            if (_tmrAnimate != null)
            {
                _tmrAnimate.Invalidate();
                _tmrAnimate.Dispose();
                _tmrAnimate = null;
            }

            if (_thdAnimate != null)
            {
                // Cancel marks the thread; its loop sees the mark within one interval, leaves and
                // invalidates its own timer, and its ticks stop at once.
                _thdAnimate.Cancel();
                _thdAnimate = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            stopAnimate();
            if (ImageSources != null && ImageSources.Length > 0)
            {
                Array.Clear(ImageSources, 0, ImageSources.Length);
                ImageSources = null;
            }

            if (_imageSource != null)
            {
                _imageSource.Dispose();
                _imageSource = null;
            }
            
        }

        /// <summary>
        /// Entry point of the animation thread: draws one frame at once, then schedules a repeating
        /// timer on this thread's run loop and blocks in it until the thread is cancelled.
        /// </summary>
        [Export("animateStart")]
        void animateStart()
        {
            try
            {
                runGifAnimate();
                // The first frame change happens at once rather than after one interval. With
                // _imageIndex reset to 0 and three frames, the shown indexes run 1, 2, 0, 1 and so
                // on.
                NSTimer timer = NSTimer.CreateScheduledTimer(_interval, this, new ObjCRuntime.Selector("runGifAnimate"), null, true);
                _tmrAnimate = timer;
                // RunUntil returns after each interval, which is when the cancel mark set by
                // stopAnimate is noticed.
                while (!NSThread.Current.IsCancelled)
                {
                    NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(_interval));
                }
                // stopAnimate may already have disposed this timer through _tmrAnimate, so it is
                // only invalidated while its native handle is still set.
                if (timer.Handle != IntPtr.Zero)
                {
                    timer.Invalidate();
                }
            }
            catch (Exception exp)
            {
                Log.Warning(exp.ToString(), "animateStart");
            }
        }

        [Export("runGifAnimate")]
        void runGifAnimate()
        {
            // Timer ticks run on the animation thread, so a cancelled thread or a cleared
            // _animated flag stops frame changes before anything is queued to the main thread.
            if (!_animated || NSThread.Current.IsCancelled)
            {
                return;
            }
            this.BeginInvokeOnMainThread(() => {
                if (ImageSources != null && ImageSources.Length > 0)
                {
                    // The index wraps with the current frame count and is shared with the file
                    // branch below.
                    _imageIndex = (_imageIndex + 1) % ImageSources.Length;
                    CoreGraphics.CGImage cgimage = ImageSources[_imageIndex].CGImage;
                    if (cgimage != null)
                    {
                        NSImage img = new NSImage(cgimage, new CoreGraphics.CGSize(cgimage.Width, cgimage.Height));
                        if (img != null && img.IsValid)
                        {
                            this.Image = img;
                        }
                        cgimage.Dispose();
                    }
                }
                else if (_animated && _imageSource != null)
                {
                    _imageIndex = (_imageIndex + 1) % _imageSource.ImageCount;
                    CoreGraphics.CGImage cgimage = _imageSource.CreateImage((int)_imageIndex, null);
                    if (cgimage != null)
                    {
                        NSImage img = new NSImage(cgimage, new CoreGraphics.CGSize(cgimage.Width, cgimage.Height));
                        if (img != null && img.IsValid)
                        {
                            this.Image = img;
                        }
                    }
                }
            });



        }

        void ReleaseDesignerOutlets()
        {
        }

    }
}
