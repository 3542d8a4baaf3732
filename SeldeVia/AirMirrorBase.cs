/*
 * Holds the shared state of one mirroring session: event handler fields raised toward listeners,
 * the session status, the audio permission flags, the start timestamp and three resolution
 * rectangles. The GetCallbackValue overloads build JSON payloads that always carry the start time
 * and the current display mode, and add extra fields on top.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace SeldeVia
{
	public class AirMirrorBase : NSObject
	{

		public EventHandler<CloseVncSocketArgs> CloseVncSocketCallBack;
		public EventHandler<AirMirrorScreenshotArgs> ScreenshotCallBack;

		public EventHandler<CGRect> DisplayResolutionChanged;
		public EventHandler<int> OrientationChanged;
		public EventHandler StreamStateChanged;

		public bool MicrophoneStatusIsOk { get; set; }
		public bool AllowsMicrophone { get; set; }  //remote: mic
		public bool AllowsSpeaker { get; set; }  //remote: audio
		public long RunTimestamp { get; set; }
		public StatusEnum Status { get; set; }

		/// <summary>
		/// Derived from Status on each read, so setting Status is the only way to change it.
		/// </summary>
		public bool IsRunning { get { return Status == StatusEnum.Running; } }
		public virtual bool IsStopped { get; set; }
		public CGRect DisplayResolution { get; set; }
		public CGRect DeviceResolution { get; set; }
		public CGRect OutputResolution { get; set; }
		public bool IsDisposed { get; set; }

		public virtual bool IsPause { get; set; }

		public virtual JsonObject GetCallbackValue()
		{
			return new JsonObject
			{
				{ "StartTime", RunTimestamp },
				{ "DisplayMode", (int)DisplayMode }
			};
		}

		/// <summary>
		/// The caller's key is added after the two fixed entries.
		/// </summary>
		public virtual JsonObject GetCallbackValue(string key, string value)
		{
			return new JsonObject { { "StartTime", RunTimestamp },
											{ "DisplayMode", (int)DisplayMode },
											{ key, value }
			};
		}

		public virtual JsonObject GetCallbackValue(AirDeviceStatus status, bool hasReceivedImage)
		{
			return new JsonObject
			{
				{ "StartTime", RunTimestamp },
				{ "DisplayMode", (int)DisplayMode },
				{ "DeviceStatus", (int)status },
				{ "HasReceivedImage", hasReceivedImage }
			};
		}

		public virtual AirFeatureTypeEnum DisplayMode { get; set; } = AirFeatureTypeEnum.AirMirror;

		/// <summary>
		/// Sets all three rectangles to the same value, so any later per-rectangle adjustment has
		/// to happen after this call.
		/// </summary>
		public void SetResolution(CGRect rect)
		{
			DisplayResolution = rect;
			DeviceResolution = rect;
			OutputResolution = rect;
		}

	}
}
