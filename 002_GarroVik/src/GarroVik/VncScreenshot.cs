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

		public VncScreenshot()
		{
			Rectangle = CGRect.Empty;
		}

		public override string ToString()
		{
			return string.Format("Rect:{0},Len={1},End={2},Rotation={3}, LockScreen={4}", Rectangle.ToString(), Len.ToString(), IsEnd.ToString(), Rotation, LockScreen.ToString());
		}

		/// <summary>
		/// Reads a frame header into vncScreenshot, creating one when null. Returns false when a
		/// required key is absent or any parse throws. On failure the object's earlier values stay
		/// untouched.
		/// </summary>
		public static bool Convert(string strReceive, ref VncScreenshot vncScreenshot)
		{
			var result = false;
			try
			{
				if (vncScreenshot == null)
				{
					vncScreenshot = new VncScreenshot();
				}
				// Only these five keys are checked up front. "end", "direction" and "imeboard" are
				// read below without a check, so a header lacking them ends in the catch.
				if (!strReceive.Contains("\"x\":") || !strReceive.Contains("\"y\":") || !strReceive.Contains("\"width\":") || !strReceive.Contains("\"height\":") || !strReceive.Contains("\"len\":"))
				{
					result = false;
				}
				else
				{
					var num = strReceive.IndexOf("\"x\":") + 4;
					// A value runs up to the next ',' or ']'. If neither follows, IndexOfAny gives
					// -1, Substring throws, and the catch returns false.
					var num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					var x = int.Parse(strReceive.Substring(num, num2 - num));
					num = strReceive.IndexOf("\"y\":") + 4;
					num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					var y = int.Parse(strReceive.Substring(num, num2 - num));
					num = strReceive.IndexOf("\"width\":") + 8;
					num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					var width = int.Parse(strReceive.Substring(num, num2 - num));
					num = strReceive.IndexOf("\"height\":") + 9;
					num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					var height = int.Parse(strReceive.Substring(num, num2 - num));
					num = strReceive.IndexOf("\"len\":") + 6;
					num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					var len = int.Parse(strReceive.Substring(num, num2 - num));
					num = strReceive.IndexOf("\"end\":") + 6;
					num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					// Only the exact text "true" sets IsEnd. Any other text, including "True",
					// gives false.
					bool end = strReceive.Substring(num, num2 - num) == "true";
					num = strReceive.IndexOf("\"direction\":") + 12;
					num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					var direction = strReceive.Substring(num, num2 - num);
					num = strReceive.IndexOf("\"imeboard\":") + 11;
					num2 = strReceive.IndexOfAny(new[]
					{
						',',
						']'
					}, num);
					var imeboard = int.Parse(strReceive.Substring(num, num2 - num));
					var lockScreen = false;
					// The key's mere presence marks the screen locked. Its value is never read.
					if (strReceive.Contains("\"screen\":"))
					{
						lockScreen = true;
					}
					// All fields are written together only after every value has parsed, so a
					// failed parse never leaves the object half updated.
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
				// The exception is logged and swallowed, so callers see only the false result.
				Log.Warning(ex, "VncScreenshot 解析出错", new object[0]);
				result = false;
			}
			return result;
		}
	}
}
