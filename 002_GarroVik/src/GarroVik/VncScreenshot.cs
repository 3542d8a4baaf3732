/*
 * Parses a text message carrying screen-frame metadata into a VncScreenshot, which also holds the
 * frame's image bytes. Convert finds each quoted key and reads its value as the text between the
 * key's colon and the next comma or closing bracket. It writes the object's properties only after
 * every value has parsed. Parse failures are logged and returned as false instead of thrown.
 */
using System;
using SeldeVia;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	public class VncScreenshot
	{
		public bool SocketError { get; set; }

		public NSData ImageData { get; set; }

		public CGRect Rectangle { get; set; }

		public bool IsEnd { get; set; }

		public int Len { get; set; }

		public bool LockScreen { get; set; }

		public ScreenRotationEnum Rotation { get; set; }

		public int ImeBoard { get; set; }

		/// <summary>
		/// Starts with an empty rectangle so Rectangle is set before any message has been parsed.
		/// </summary>
		public VncScreenshot()
		{
			Rectangle = CGRect.Empty;
		}

		public override string ToString()
		{
			return string.Format("Rect:{0},Len={1},End={2},Rotation={3}, LockScreen={4}", Rectangle.ToString(), Len.ToString(), IsEnd.ToString(), Rotation, LockScreen.ToString());
		}

		public static bool Convert(string strReceive, ref VncScreenshot vncScreenshot)
		{
			var result = false;
			try
			{
				// Because the reference is replaced here, a caller passing null gets back a new
				// instance even when parsing then fails.
				if (vncScreenshot == null)
				{
					vncScreenshot = new VncScreenshot();
				}
				// Only these five keys are checked up front. The others are searched for below
				// without a presence check.
				if (!strReceive.Contains("\"x\":") || !strReceive.Contains("\"y\":") || !strReceive.Contains("\"width\":") || !strReceive.Contains("\"height\":") || !strReceive.Contains("\"len\":"))
				{
					result = false;
				}
				else
				{
					// The offset is the key's length including quotes and colon. For example, in
					// `"x":12,` it lands on the 1, the value ends at the comma, and x parses as
					// 12.
					var valueStart = strReceive.IndexOf("\"x\":") + 4;
					var valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					var x = int.Parse(strReceive.Substring(valueStart, valueEnd - valueStart));
					valueStart = strReceive.IndexOf("\"y\":") + 4;
					valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					var y = int.Parse(strReceive.Substring(valueStart, valueEnd - valueStart));
					valueStart = strReceive.IndexOf("\"width\":") + 8;
					valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					var width = int.Parse(strReceive.Substring(valueStart, valueEnd - valueStart));
					valueStart = strReceive.IndexOf("\"height\":") + 9;
					valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					var height = int.Parse(strReceive.Substring(valueStart, valueEnd - valueStart));
					valueStart = strReceive.IndexOf("\"len\":") + 6;
					valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					var len = int.Parse(strReceive.Substring(valueStart, valueEnd - valueStart));
					valueStart = strReceive.IndexOf("\"end\":") + 6;
					valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					// Only the exact text true sets the flag. Any other text, including True,
					// gives false.
					bool end = strReceive.Substring(valueStart, valueEnd - valueStart) == "true";
					valueStart = strReceive.IndexOf("\"direction\":") + 12;
					valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					var direction = strReceive.Substring(valueStart, valueEnd - valueStart);
					valueStart = strReceive.IndexOf("\"imeboard\":") + 11;
					valueEnd = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, valueStart);
					var imeboard = int.Parse(strReceive.Substring(valueStart, valueEnd - valueStart));
					var lockScreen = false;
					// The flag depends only on whether the key is present, not on its value.
					if (strReceive.Contains("\"screen\":"))
					{
						lockScreen = true;
					}
					// All properties are assigned together after parsing succeeds, so an exception
					// above leaves an existing object unchanged.
					vncScreenshot.Rectangle = new CGRect(x, y, width, height);
					vncScreenshot.Len = len;
					vncScreenshot.IsEnd = end;
					vncScreenshot.LockScreen = lockScreen;
					vncScreenshot.Rotation = (ScreenRotationEnum)direction.ToInt32();
					vncScreenshot.ImeBoard = imeboard;
					result = true;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "VncScreenshot 解析出错", new object[0]);
				result = false;
			}
			return result;
		}
	}
}
