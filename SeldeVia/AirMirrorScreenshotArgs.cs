/*
 * Turns one raw frame packet into event arguments for a screenshot callback. The first byte picks
 * the image mode. Outside camera mode, the next 128 bytes are read as a text header of
 * "&key=value" fields, and its "m" field gives how many image bytes follow. The private
 * GetIntValue and GetStringValue helpers pull single fields out of that header. Dispose releases
 * the native image objects the instance holds.
 */
using System;
using System.Collections.Concurrent;
using System.Text;

using AppKit;
using CoreGraphics;
using Foundation;
using GarroVik;

namespace SeldeVia
{
    public class AirMirrorScreenshotArgs : EventArgs
    {
        public bool IsFirst { get; set; }
		public NSData ImageData { get; set; }
		public CGImage CGImage { get; set; }
        public NSImage Image { get; set; }
        public bool IsNewWebRTC { get; set; }
		public string PathImage = string.Empty;
        public CGRect DisplayRect { get; set; }
		public CGSize ImageSize { get; set; }
        public CGRect OutputRect { get; set; }

        public int DataLength { get; set; }
        public bool LockScreen { get; set; }
        public ScreenRotationEnum Rotation { get; set; }
        public ScreenRotationEnum ScreenRotation { get; set; }
        public int Scale { get; set; }
        public int Flag { get; set; }
        public long MsgId { get; set; }
        public int CurrentConnect { get; set; }
        public AirFeatureTypeEnum ImageMode { get; set; }
        public AirMirrorQualityEnum Quality { get; set; }
		public string Info { get; set; }
		public bool HasChangedQuality { get; set; }
		public bool FromStream { get; set; }
		public string DeviceId { get; set; }
        public CGPoint MouseAt { get; set; }
        public CGSize ScreenSize { get; set; }
        public int CursorType { get; set; }

		/// <summary>
		/// A field value ends at the first comma or closing bracket found after its key.
		/// </summary>
		private readonly char[] _delimiters = new char[] { ',', ']' };
		/// <summary>
		/// Returns 0 when the key is absent or no delimiter follows it. For example, in
		/// "&amp;left=10,&amp;top=20]" with key "&amp;left=", the search finds the ',' at index 8,
		/// moves the start to 6, and converts "10".
		/// </summary>
		private int GetIntValue(string pString, string pKey)
		{
			int iRet = 0;

			var pos2 = pString.IndexOf(pKey);

			if (pos2 != -1)
			{
				int pos1 = pString.IndexOfAny(_delimiters, pos2);

				pos2 += pKey.Length;

				if (pos1 > pos2)
				{
					iRet = (pString.Substring(pos2, pos1 - pos2)).ToInt32();
				}

			}
			return iRet;
		}

		/// <summary>
		/// Works like GetIntValue but returns the raw substring, or "" when nothing is found.
		/// </summary>
		private string GetStringValue(string pString, string pKey)
		{
			string sRet = "";

			var pos2 = pString.IndexOf(pKey);

			if (pos2 != -1)
			{
				int pos1 = pString.IndexOfAny(_delimiters, pos2);

				pos2 += pKey.Length;

				if (pos1 > pos2)
				{
					sRet = pString.Substring(pos2, pos1 - pos2);
				}
			}
			return sRet;
		}

        public AirMirrorScreenshotArgs()
        {
            PathImage = string.Empty;
        }

        /// <summary>
        /// Runs inside an autorelease pool and nulls each reference after disposing it, so calling
        /// this again does nothing.
        /// </summary>
        public void Dispose()
        {
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				if (ImageData != null)
				{
					ImageData.Dispose();
					ImageData = null;
				}

				if (CGImage != null)
				{
					CGImage.Dispose();
					CGImage = null;
				}

				if (Image != null)
				{
					Image.Dispose();
					Image = null;
				}
			}
        }

		/// <summary>
		/// Any exception while parsing is caught and ignored, which leaves whatever properties had
		/// already been set.
		/// </summary>
		public AirMirrorScreenshotArgs(AirFeatureTypeEnum mode, byte[] data)
		{
			PathImage = string.Empty;
			try
			{
				using (NSAutoreleasePool pool = new NSAutoreleasePool())
				{
					int n = 0;               // 0/1
					int nKeyLen = 128;        // length of key

					// A first byte of 0x10 or 0x20 is a type marker that is skipped, so n = 1. Any
					// other value means there is no marker, and the header starts at byte 0.
					var typeCode = data[0];
					if (typeCode == 0x10)
					{
						n = 1;
						ImageMode = AirFeatureTypeEnum.VirtualDisplay;
					}
					else if (typeCode == 0x20)
					{
						n = 1;
						ImageMode = AirFeatureTypeEnum.Camera;
					}
					else
					{
						ImageMode = AirFeatureTypeEnum.AirMirror;
					}

					// In camera mode there is no text header, and everything after the marker byte
					// is image data.
					if (mode == AirFeatureTypeEnum.Camera)
					{
						DataLength = data.Length - n;  //长度
						nKeyLen = 0;
					}
					else
					{
						// The header is decoded only when the packet has at least 128 bytes.
						// Otherwise it stays empty and no fields are parsed.
						string szKey = (data.Length >= nKeyLen) ? Encoding.UTF8.GetString(data, n, nKeyLen) : "";

						if (szKey.Length > 0)
						{
							int left = GetIntValue(szKey, "&" + "left" + "=");
							int top = GetIntValue(szKey, "&" + "top" + "=");
							int displayCx = GetIntValue(szKey, "&" + "cx" + "=");
							int displayCy = GetIntValue(szKey, "&" + "cy" + "=");
							DisplayRect = new CGRect(left, top, displayCx, displayCy);
							OutputRect = new CGRect(left, top, displayCx, displayCy);
							MsgId = GetIntValue(szKey, "&" + "id" + "=");
							IsFirst = MsgId == 1;
							DataLength = GetIntValue(szKey, "&" + "m" + "=");
							Rotation = (ScreenRotationEnum)GetIntValue(szKey, "&" + "or" + "=");
							Quality = (AirMirrorQualityEnum)GetIntValue(szKey, "&" + "t" + "=");
							Scale = GetIntValue(szKey, "&" + "z" + "=");
							Flag = GetIntValue(szKey, "&" + "flag" + "=");

							// When both display dimensions are 0, MsgId is forced to 99, unless
							// the message id is 11.
							if (displayCx == 0 && displayCy == 0 && MsgId != 11)
							{
								MsgId = 99;
							}
						}
					}
					// The copy happens only when the declared length fits after the marker and the
					// header. For example, with n = 0, a 128-byte header, m = 1000 and a 1200-byte
					// packet, 1000 <= 1072, so bytes 128 through 1127 are copied.
					if (DataLength > 0 && DataLength <= data.Length - n - nKeyLen)
					{
						byte[] arr = new byte[DataLength];
						Array.Copy(data, n + nKeyLen, arr, 0, DataLength);
						ImageData = NSData.FromArray(arr);
						// The temporary buffer is zeroed once NSData has been created from it.
						Array.Clear(arr, 0, arr.Length);
						arr = null;
					}
				}
			}
			catch (Exception)
			{
			}
		}

    }

}
