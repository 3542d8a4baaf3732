/*
 * Records a stream of CGImages into an H.264 MPEG-4 file. Create deletes any existing output, sets
 * up the asset writer, and starts a one-second ticker timer and a background thread. AddImage
 * queues images and wakes that thread, which turns each image into a pixel buffer and appends it
 * with a timestamp taken from wall-clock time since Create. Two locks split the work: one guards
 * the image queue shared with callers, and the other serialises appends to the writer. Finish
 * comes last and stops the thread and timer, then finalises the file.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using CoreVideo;
using AVFoundation;

using CoreMedia;
using Foundation;

namespace GarroVik
{
	public class AirVideoRecoder : NSObject
	{


		/// <summary>
		/// Together with _countSec, this sets frame timestamps; _countSec holds the last frame
		/// index written.
		/// </summary>
		DateTime _startDate = DateTime.UtcNow;
		int _countSec = 0;
		int _frameRate = 30;
		float _sleepTime = 0.1f;
		/// <summary>
		/// Counts ticker timer fires since Create rather than measured elapsed time.
		/// </summary>
		double _tickSec = 0;
		NSTimer _tmrTicker;
		Thread _th;
		Queue<CGImage> _cgImgQue = new Queue<CGImage>();
		CVPixelBuffer _pixelBuffer;

		/// <summary>
		/// _que_lock serialises appends to the writer; _img_que_lock guards _cgImgQue, which
		/// AddImage callers and the encoding thread share.
		/// </summary>
		object _que_lock = new object();
		object _img_que_lock = new object();
		public event EventHandler<string> Ticker;


        /// <summary>
        /// AVAssetWriter
        /// </summary>
        AVAssetWriter _avWriter;
		AVAssetWriterInput _avWriterInput;
		AVAssetWriterInputPixelBufferAdaptor _avInputAdaptor;
		CVPixelBufferAttributes _cvAttributes;

		/// <summary>
		/// TimerTicker_Ticker
		/// </summary>
		[Export("tmrTicker_Ticker")]
		private void tmrTicker_Ticker()
		{
			_tickSec += 1;
			if (Ticker != null)
			{
				Ticker(this, TickerValue);
			}
		}

		void tmrTicker_Tick(NSTimer t)
		{
			// Ignores any timer other than the current one, so a stale timer can't advance the
			// count.
			if (!t.Equals(_tmrTicker)) return;
			tmrTicker_Ticker();
		}
        
		public string OutputFile { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public int FrameRate
		{
			get { return _frameRate; }
			set
			{
				// Zero is ignored so _sleepTime never divides by zero; for example, 30 gives 1/30
				// ≈ 0.0333 seconds per frame.
				if (value != 0)
				{
					_frameRate = value;
					_sleepTime = (1.0f / (float)_frameRate);
				}
			}
		}

		public double TickSeconds { get { return _tickSec; } }


		public AirVideoRecoder(string outputFile, int width, int height, int frameRate)
		{
			OutputFile = outputFile;
			Width = width;
			Height = height;
			FrameRate = frameRate;
		}



		public void Create()
        {
            try
            {
                NSError error = null;
                // AVAssetWriter cannot write to a URL where a file already exists, so earlier
                // output is removed first.
                NSFileManager.DefaultManager.Remove(OutputFile, out error);

                _avWriter = AVAssetWriter.FromUrl(NSUrl.FromFilename(OutputFile), AVFileType.Mpeg4, out error);

                var codecH264 = AVVideo.CodecH264;
                var intWidth = NSNumber.FromInt32(Width);
                var intHeight = NSNumber.FromInt32(Height);
                var vsobjects = new NSObject[] { codecH264, intWidth, intHeight };

                var vskeys = new NSObject[] { AVVideo.CodecKey, AVVideo.WidthKey, AVVideo.HeightKey };

                var dictionary = NSDictionary.FromObjectsAndKeys(vsobjects, vskeys);

                _avWriterInput = new AVAssetWriterInput(AVMediaType.Video, new AudioSettings(dictionary));
                _avWriterInput.ExpectsMediaDataInRealTime = true;

                _avInputAdaptor = AVAssetWriterInputPixelBufferAdaptor.FromInput(_avWriterInput, null);

                _avWriter.AddInput(_avWriterInput);
                _avWriter.StartWriting();
                // The session starts at zero to match the first frame, which WriteFrameEncoding
                // always stamps at index 0.
                _avWriter.StartSessionAtSourceTime(CMTime.Zero);

                _countSec = 0;
                _startDate = DateTime.Now;
                _tickSec = 0;

                _tmrTicker = NSTimer.CreateRepeatingScheduledTimer(1, tmrTicker_Tick);

                _cgImgQue = new Queue<CGImage>();
                _th = new Thread(ProcessImageQueue) { Name = "AirVideoRecoder", IsBackground = true };
                _th.Start();

            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers get no signal that setup
                // stopped part way.
                Log.Warning(ex, "AirVideoRecoder");

            }
        }

        public void Finish()
        {
			using (new NSAutoreleasePool())
			{
				_th.AbortExt();

				if (_tmrTicker != null) { _tmrTicker.Invalidate(); _tmrTicker.Dispose(); }
				if (_pixelBuffer != null) { _pixelBuffer.Dispose(); }
				if (_avInputAdaptor != null) { _avInputAdaptor.Dispose(); }
				// The input is marked finished before the writer finishes, as AVAssetWriter
				// expects.
				if (_avWriterInput != null) { _avWriterInput.MarkAsFinished(); _avWriterInput.Dispose(); }
				if (_avWriter != null) { _avWriter.FinishWriting(); _avWriter.Dispose(); }
				if (_cvAttributes != null) { _cvAttributes = null; }

			}

		}

		public string TickerValue
		{
			get
			{
				var tickerValue = TimeSpan.FromSeconds(_tickSec).ToString(@"hh\:mm\:ss\.FFFF");
				// Keeping the first eight characters leaves hh:mm:ss; for example, 3725 ticks give
				// 01:02:05.
				return tickerValue.Substring(0, 8);
			}
		}

		/// <summary>
		/// Runs for the life of the background thread. It sleeps with no timeout while the queue is
		/// empty and depends on Interrupt from AddImage to wake.
		/// </summary>
		void ProcessImageQueue()
		{


			while (true)
			{
				try
				{
					bool empty;
					lock (_img_que_lock) { empty = _cgImgQue.Count == 0; }
					if (empty)
					{
						// An interrupt ends the sleep with ThreadInterruptedException, and the
						// loop then checks the queue again.
						try { Thread.Sleep(System.Threading.Timeout.Infinite); continue; }
						catch (ThreadInterruptedException) { continue; }
						catch (Exception) { continue; }
					}

					// Each frame gets its own autorelease pool, so native objects made for it are
					// released per frame on this thread.
					using (new NSAutoreleasePool())
					{
						CGImage cgImg;
						lock (_img_que_lock) { cgImg = _cgImgQue.Dequeue(); }
						var host = CvtGrpImg2Pixelbuffer(cgImg);
						if (host != null)
						{
							host.Lock(0);
							WriteFrameEncoding(host);
							// WriteFrameEncoding disposes the buffer, which can leave Handle zero;
							// the check skips Unlock in that case.
							if (host.Handle != IntPtr.Zero) host.Unlock(0);
							host.Dispose();
						}
						cgImg.Dispose();
					}

				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirVideoRecoder -> ProcessImageQueue");
				}
			}
		}

		void WriteFrameEncoding(CVPixelBuffer host)
		{
			try
			{
				lock (_que_lock)
				{
					bool ready = false;
					int i = 0;
					// Makes up to five tries. When the input is not ready for more data it retries
					// at once with no delay, and after the fifth failure it gives up.
					for (; !ready && i < 5; i++)
					{
						if (_avInputAdaptor.AssetWriterInput == null) break;
						if (_avInputAdaptor.AssetWriterInput.ReadyForMoreMediaData == false)
						{
							Log.Verbose("##### ready for more data - [{0},{1}]", _countSec, i);
							continue;
						}

						{

							// The frame index is elapsed seconds over seconds per frame. At 30
							// fps, 1.0 s elapsed gives 30, so the frame is stamped CMTime(30,30) =
							// 1 s.
							var dtDrt = DateTime.Now.Subtract(_startDate).TotalSeconds;
							int rcnt = (int)(dtDrt / _sleepTime);
							// The first frame is stamped 0 and sets _countSec to 1. Each later
							// index is forced above the previous one, so timestamps strictly rise;
							// a frame at 0.02 s computes 0 and becomes 2.
							if (_countSec == 0)
							{
								rcnt = 0;
								_countSec++;
							}
							else
							{
								if (rcnt <= _countSec)
									rcnt = _countSec + 1;
								_countSec = rcnt;

							}

							Log.Verbose("##### append image - [{0},{1},{2}]",
								rcnt,
								dtDrt,
								_sleepTime);
							var pTime = new CMTime(rcnt, FrameRate);
							ready = _avInputAdaptor.AppendPixelBufferWithPresentationTime(host, pTime);
							break;
						}
					}
					host.Dispose();


					if (!ready)
					{
						Log.Verbose("##### fail to add image - [{0},{1}]", _countSec, i);
					}
				}


			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirVideoRecoder -> WriteFrameEncoding");
			}
		}

		/// <summary>
		/// Needs Create to have run first, since it interrupts _th. The encoding thread disposes
		/// each queued image after writing it.
		/// </summary>
		public void AddImage(CGImage image)
		{
			lock (_img_que_lock) { _cgImgQue.Enqueue(image); }
			// Wakes the encoding thread; if it is not yet sleeping, its next sleep ends at once.
			_th.Interrupt();
		}
		/// <summary>
		/// Draws the image scaled into a new Width×Height 32-bit ARGB buffer and hands it to the
		/// caller. If an exception is logged, the buffer may be null or only partly drawn.
		/// </summary>
		CVPixelBuffer CvtGrpImg2Pixelbuffer(CGImage image)
		{
			CVPixelBuffer host = null;

			try
			{
				if (_cvAttributes == null)
				{
					_cvAttributes = new CVPixelBufferAttributes() { CGImageCompatibility = true, CGBitmapContextCompatibility = true };
				}
				host = new CVPixelBuffer((nint)Width, (nint)Height, CVPixelFormatType.CV32ARGB, _cvAttributes);

				host.Lock(0);
				IntPtr hptr = host.BaseAddress;
				int bytePerPixel = (int)image.BitsPerPixel / 8;
				int wXbytePerPixel = Width * bytePerPixel;
				int pad = 32;
				if (wXbytePerPixel % pad != 0)
				{
					wXbytePerPixel = (wXbytePerPixel / pad + 1) * pad;
				}
				// The context writes straight into the locked buffer memory using the buffer's own
				// row stride; NoneSkipFirst matches the ARGB layout with the first byte ignored.
				var bitmapContext = new CGBitmapContext(hptr, Width, Height, image.BitsPerComponent, host.BytesPerRow, image.ColorSpace, CGBitmapFlags.NoneSkipFirst);

				bitmapContext.ConcatCTM(CGAffineTransform.MakeRotation(0));

				bitmapContext.DrawImage(rect: new CGRect(0, 0, Width, Height), image: image);
				bitmapContext.Dispose();

				host.Unlock(0);


			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirVideoRecoder -> CvtGrpImg2Pixelbuffer");
			}
			return host;

		}
	}
}
