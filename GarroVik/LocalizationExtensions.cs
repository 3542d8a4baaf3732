using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using static GarroVik.WebHelper;
using WebSocket4Net;
namespace GarroVik
{
	public static class LocalizationExtensions
	{
		#region: Bool Ext
		/// <summary>
		/// Null counts as neither true nor false: IsTrue and IsFalse both return false for it, and
		/// only IsNull reports it.
		/// </summary>
		public static bool IsTrue(this bool? value)
		{
			return value == true;
		}

		public static bool IsFalse(this bool? value)
		{
			return value == false;
		}

		public static bool IsNull(this bool? value)
		{
			return value == null;
		}
		#endregion

        #region: CGSize Ext
        /// <summary>
        /// Maps a quality level to a portrait size, with width below height, e.g. p720 gives
        /// 720×1280; any other enum value falls through and yields (-1, -1).
        /// </summary>
        public static CGSize ToSize(this ImageQualityEnum value)
        {
            nfloat width = -1;
            nfloat height = -1;
            switch (value)
            {
                case ImageQualityEnum.p480:
                    width = 480;
                    height = 640;
                    break;
                case ImageQualityEnum.p720:
                    width = 720;
                    height = 1280;
                    break;
                case ImageQualityEnum.p1080:
                    width = 1080;
                    height = 1920;
                    break;
            }
            CGSize size = new CGSize(width, height);
            return size;
        }
        /// <summary>
        /// Landscape counterpart of ToSize, with the sides swapped, e.g. p480 gives 640×480, and
        /// (-1, -1) for unlisted values.
        /// </summary>
        public static CGSize ToDesktopSize(this ImageQualityEnum value)
        {
            nfloat width = -1;
            nfloat height = -1;
            switch (value)
            {
                case ImageQualityEnum.p480:
                    width = 640;
                    height = 480;
                    break;
                case ImageQualityEnum.p720:
                    width = 1280;
                    height = 720;
                    break;
                case ImageQualityEnum.p1080:
                    width = 1920;
                    height = 1080;
                    break;
            }
            CGSize size = new CGSize(width, height);
            return size;
        }
        /// <summary>
        /// Truncates toward zero rather than rounding, so (2.9, -1.5) becomes (2, -1).
        /// </summary>
        public static CGPoint ToInt(this CGPoint point)
		{
			var x = point.X;
			var y = point.Y;
			return new CGPoint((int)x, (int)y);
		}
		/// <summary>
		/// Unlike the point version, this rounds up, so (10.1, 20.0) becomes (11, 20).
		/// </summary>
		public static CGSize ToInt(this CGSize size)
		{
			var width = size.Width;
			var height = size.Height;
			return new CGSize(Math.Ceiling(width), Math.Ceiling(height));
		}

		/// <summary>
		/// Swaps width and height and rounds each up, e.g. (100.2, 50) becomes (50, 101).
		/// </summary>
		public static CGSize ToUpside(this CGSize size)
		{
			var width = size.Width;

			return new CGSize(Math.Ceiling(size.Height), Math.Ceiling(width));
		}

		/// <summary>
		/// A square size is neither horizontal nor vertical, since both checks use a strict
		/// comparison.
		/// </summary>
		public static bool IsHorizontal(this CGSize size)
		{
			return size.Width > size.Height;
		}

		public static bool IsVertical(this CGSize size)
		{
			return size.Height > size.Width;
		}
		#endregion

		#region; RectF Ext
		/// <summary>
		/// Returns the centre truncated through ToInt, e.g. origin (10, 0) with size 101×50 gives
		/// (60.5, 25), then (60, 25).
		/// </summary>
		public static CGPoint ToHalf(this CGRect rect)
		{
			var result = new CGPoint(rect.Left + (rect.Width / 2), rect.Y + (rect.Height / 2));
			return result.ToInt();
		}

		public static bool IsHorizontal(this CGRect rect)
		{
			return rect.Width > rect.Height;
		}

		public static bool IsVertical(this CGRect rect)
		{
			return rect.Height > rect.Width;
		}

		/// <summary>
		/// The origin is truncated and the size rounded up, so (1.7, 2.2, 3.1, 4.0) becomes (1, 2,
		/// 4, 4).
		/// </summary>
		public static CGRect ToInt(this CGRect rect)
		{
			var x = rect.X;
			var y = rect.Y;
			var width = rect.Width;
			var height = rect.Height;
			return new CGRect((int)x, (int)y, Math.Ceiling(width), Math.Ceiling(height));
		}

		public static nfloat MaxY(this CGRect rect)
		{
			return rect.Y + rect.Height;
		}

		public static nfloat MaxX(this CGRect rect)
		{
			return rect.X + rect.Width;
		}

		public static nfloat MinY(this CGRect rect)
		{
			return rect.Y;
		}

		public static nfloat MinX(this CGRect rect)
		{
			return rect.X;
		}
		#endregion

		#region: Thread Ext
		public static bool IsALiveExt(this Thread thd)
		{
			bool isAlive = false;

			if (thd != null)
			{
				isAlive = thd.IsAlive;
			}
			return isAlive;
		}

		/// <summary>
		/// Does nothing for a null or finished thread, and returns without waiting for the abort to
		/// take effect.
		/// </summary>
		public static void AbortExt(this Thread thd)
		{
			if (thd != null && thd.IsAlive)
			{
				thd.Abort();
			}
		}

		public static void AbortWithJoinExt(this Thread thd)
		{
			if (thd != null && thd.IsAlive)
			{
				// Join blocks the caller until the aborted thread has actually ended, so the
				// thread is stopped when this returns.
				thd.Abort();
				thd.Join();
			}
		}
		#endregion

		#region: Dictionary Ext
		/// <summary>
		/// Dictonary to string (form key=value&amp;)
		/// </summary>
		/// <param name="value">
		/// A <see cref="NameValueCollection"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		public static string ToWebString(this NameValueCollection value)
		{
			// Builds key=value pairs in the collection's key order, without URL-encoding, e.g. a=1
			// and b=2 give "a=1&b=2" once the trailing '&' is trimmed.
			var sValueList = new StringBuilder();
			var sKeys = value.Keys;

			foreach (string sKey in sKeys)
			{
				string sValue = value[sKey];
				sValueList.AppendFormat("{0}={1}&", sKey, sValue);
			}
			return sValueList.ToString().TrimEnd('&');
		}
		#endregion

		#region: String Ext
		/// <summary>
		/// 用來檢查國內GarroVik網域問題
		/// </summary>
		/// <param name="url">
		/// 全網域URL <see cref="string"/>
		/// </param>
		/// <returns>
		/// 正確網域URL <see cref="string"/>
		/// </returns>
		public static string CheckDomain(this string url)
		{
			// Replaces the host only when the whole trimmed url equals "garrovik.com", ignoring
			// case, since Compare is an equality check.
			if (AirSetting.ReplaceDomain.IsNotEmpty())
			{
				if (url.Compare("garrovik.com"))
				{
					url = url.Replace("garrovik.com", AirSetting.ReplaceDomain, StringComparison.OrdinalIgnoreCase);
				}
			}

			return url;
		}

		/// <summary>
		/// 取得圖檔高寬位置 <see cref="CGSize"/>
		/// </summary>
		/// <param name="fileName">
		/// 圖檔完整路徑 <see cref="string"/>
		/// </param>
		/// <returns>
		/// A <see cref="CGSize"/>
		/// </returns>
		public static CGSize GetImageSize(this string fileName)
		{
			// Returns CGSize.Empty when the file cannot be loaded, the image is not valid, or
			// loading throws; the image is disposed right after its size is read.
			CGSize size = CGSize.Empty;

			try
			{
				NSImage image = fileName.GetNSImage(false);
				if (image != null && image.IsValid())
				{
					size = image.Size;
				}
				image?.Dispose();
				image = null;
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetImageSize");
			}

			return size;
		}

		public static string TrimStart(this string value, string replaceStr)
		{
			string result = value;

			if (value.IndexOf(replaceStr, StringComparison.OrdinalIgnoreCase) == 0)
			{
				result = value.Substring(replaceStr.Length);
			}

			return result;
		}

		public static string ToUrlEncode(this string value)
		{
			// Null and whitespace-only input give "" without calling the encoder, because
			// IsNotEmpty trims first; ToUrlDecode does the same.
			if (value.IsNotEmpty())
			{
				string encodeStr = Shares.UrlEncode(value);
				return encodeStr;
			}

			return "";
		}

		public static string ToUrlDecode(this string value)
		{
			if (value.IsNotEmpty())
			{
				string encodeStr = Shares.UrlDecode(value);
				return encodeStr;
			}

			return "";
		}

		/// <summary>
		/// 格式化字串: Hello {0}, Food = {1}, Hour = {2}  <see cref="args"/>
		/// </summary>
		/// <param name="format">
		/// A <see cref="string"/>
		/// </param>
		/// <param name="args">
		/// A <see cref="System"/>
		/// </param>
		/// <returns>
		/// A <see cref="string"/>
		/// </returns>
		public static string Format(this string format, params object[] args)
		{
			// string.Format throws FormatException when the format names a placeholder index
			// beyond args.
			return string.Format(format, args);
		}

		public static int ToVersion(this string value)
		{
			return Common.GetVersionNumber(value);
		}

		/// <summary>
		/// Case-insensitive ordinal prefix and suffix checks; a null sourceValue throws.
		/// </summary>
		public static bool StartsWithEx(this string sourceValue, string value)
		{
			return sourceValue.StartsWith(value, StringComparison.OrdinalIgnoreCase);
		}

		public static bool EndsWithEx(this string sourceValue, string value)
		{
			return sourceValue.EndsWith(value, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// With allowEmpty, an array whose items are all empty returns "" instead of bare
		/// separators; without it, {"", ""} yields one joinStr.
		/// </summary>
		public static string ToJoin(this string[] arr, string joinStr = "(][)", bool allowEmpty = true)
		{
			string result = "";
			if (allowEmpty)
			{
				if (string.Join("", arr).Length > 0)
				{
					result = string.Join(joinStr, arr);
				}
			}
			else
			{
				result = string.Join(joinStr, arr);
			}

			return result;
		}

		public static int GetIntFromJson(this string value, string key)
		{
			return JsonParser.ParseString(value).GetInt(key);
		}

		public static long GetLongFromJson(this string value, string key)
		{
			return JsonParser.ParseString(value).GetLong(key);
		}

		public static string GetJsonContent(this string value, AirDevice dev)
		{
			return JSonHelper.GetJsonContent(value, dev);
		}

		public static string GetHash(this string value)
		{
			string result = "";

			if (value != null)
			{
				result = value.GetHashCode().ToString();
			}

			return result;
		}

		public static string ToMD5(this string value)
		{
			// ComputeHash yields 16 bytes; BitConverter prints them as dash-separated hex pairs,
			// and dropping the dashes and lower-casing leaves 32 lowercase hex characters.
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			var source = Encoding.UTF8.GetBytes(value);
			String destString = System.BitConverter.ToString(md5.ComputeHash(source)).Replace("-", "").ToLower();

			return destString;
		}

		public static string LastIndexString(this string value, char splitChar)
		{
			string result = "";
			if (value != null)//check empty
			{
				// Takes everything after the last splitChar, e.g. ("a/b/c", '/') gives "c"; with
				// no splitChar, or one at the very end, the result is "".
				int end = value.LastIndexOf(splitChar);

				if (end != -1)
				{
					result = value.Substring(end + 1);
				}
			}
			else
			{
				return "";
			}
			return result;
		}

		public static string ToDBC(this string input)
		{
			// Maps each char by code: 12288 becomes 32, and any code strictly between 65280 and
			// 65375 drops by 65248, e.g. 65281 becomes 33 ('!'); all other chars are kept.
			char[] c = input.ToCharArray();
			for (int i = 0; i < c.Length; i++)
			{
				if (c[i] == 12288)
				{
					c[i] = (char)32;
					continue;
				}
				if (c[i] > 65280 && c[i] < 65375)
					c[i] = (char)(c[i] - 65248);
			}
			return new string(c);
		}

		public static Int32 ToInt32(this string str)
		{
			Int32 result = 0;
			Int32.TryParse(str, out result);
			return result;
		}

		public static Byte[] ToBytes(this string str)
		{
			return Encoding.UTF8.GetBytes(str);
		}

		public static long ToLong(this string str)
		{
			long result = 0;
			long.TryParse(str, out result);
			return result;
		}

		public static double ToDouble(this string str)
		{
			double result = 0;
			double.TryParse(str, out result);
			return result;
		}

		/// <summary>
		/// Equality, not ordering: both sides are trimmed and compared ignoring case, so " Abc "
		/// matches "abc"; a null on either side gives false.
		/// </summary>
		public static bool Compare(this string s1, string s2)
		{
			bool isSame = false;

			if (s1 != null && s2 != null)
			{
				isSame = string.Compare(s1.Trim(), s2.Trim(), true) == 0;
			}

			return isSame;
		}

		/// <summary>
		/// A null a gives false; b must not be null, as string.IndexOf throws for a null search
		/// value.
		/// </summary>
		public static bool ContainsEx(this string a, string b, StringComparison comparison)
		{
			bool result = false;

			if (a != null)
			{
				result = result || a.IndexOf(b, comparison) >= 0;
			}

			return result;
		}

		/// <summary>
		/// removeSpace strips plain spaces from a only, not from b, before a case-insensitive
		/// search, so ("Hello World", "loWo", true) is true.
		/// </summary>
		public static bool ContainsEx(this string a, string b, bool removeSpace = false)
		{
			bool result = false;

			if (a != null)
			{
				if (removeSpace)
					a = a.Replace(" ", "");
				result = result || a.ToLower().IndexOf(b.ToLower(), StringComparison.OrdinalIgnoreCase) >= 0;
			}

			return result;
		}

		public static int StringIndexOf(this string source, string value, StringComparison comparisonType)
		{
			int result = -1;
			if (source == null || value == null)
			{
				return result;
			}

			return source.IndexOf(value, comparisonType);
		}

		/// <summary>
		/// 檢查字串為空值<see cref="IsEmpty"/>
		/// </summary>
		/// <param name="str">
		/// A <see cref="System"/>
		/// </param>
		/// <returns>
		/// A <see cref="System"/>
		/// </returns>
		public static bool IsEmpty(this string str)
		{
			// Null and whitespace-only strings both count as empty, e.g. "  " is empty.
			bool result = false;

			if (str == null)
			{
				result = true;
			}
			else if (str.Trim().Length == 0)
			{
				result = true;
			}

			return result;
		}

		public static bool IsNotEmpty(this string str)
		{
			return !IsEmpty(str);
		}

		public static string ToValue(this List<AttributeNode> nodes)
		{
			string result = "";

			foreach (var node in nodes)
			{
				result += node.Value;
			}

			return result;
		}

		/// <summary>
		/// Splits text into plain runs and &lt;tag&gt;value&lt;/tag&gt; runs, e.g. "Hi
		/// &lt;b&gt;x&lt;/b&gt; end" gives a "Hi " node, a b node holding "x", and an " end" node.
		/// Text is consumed from the front: after each tag the rest of the string replaces text, so
		/// every index below is relative to what is left.
		/// </summary>
		public static List<AttributeNode> ToAttributeItems(this string text)
		{
			int indexStart = -1;
			int indexEnd = -1;
			int count = 0;

			var nodes = new List<AttributeNode>();

			indexStart = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);

			if (indexStart != -1)
			{
				while (indexStart != -1)
				{
					//add normal text
					if (indexStart > 0)
					{
						nodes.Add(new AttributeNode(text.Substring(0, indexStart)));
					}

					//find end
					indexEnd = text.IndexOf(">", indexStart, StringComparison.OrdinalIgnoreCase);

					if (indexEnd != -1)
					{
						string tag = text.Substring(indexStart + 1, (indexEnd - indexStart - 1)).Trim();
						string tag2 = "";

						// A tag of the form name=param is split at '=' into tag and tag2, e.g.
						// "color=red" gives tag "color" and tag2 "red"; only the first two parts
						// are kept.
						if (tag.Contains("="))
						{
							var tagArr = tag.Split("=");
							tag = tagArr[0];
							tag2 = tagArr[1];
						}

						//find html
						string value = "";
						int endIndexStart = -1;
						int endIndexEnd = -1;

						// Only the first "</" after the open tag is checked, so in
						// "<b><i>x</i></b>" the "</i>" fails to match b, "<b>" becomes literal
						// text, and the next pass takes the i tag.
						endIndexStart = text.IndexOf("</", indexEnd, StringComparison.OrdinalIgnoreCase);
						if (endIndexStart >= 0)
						{
							endIndexEnd = text.IndexOf(">", endIndexStart + 2, StringComparison.OrdinalIgnoreCase);

							// A closing tag with a different name, or one with no ">", clears
							// endIndexEnd so the open tag is kept as literal text below.
							if (endIndexEnd != -1 && text.Substring(endIndexStart + 2, (endIndexEnd - endIndexStart - 2)).Trim().Compare(tag))
							{
								indexStart = indexEnd + 1;
								indexEnd = endIndexStart;
								value = text.Substring(indexStart, indexEnd - indexStart);
								nodes.Add(new AttributeNode(tag, value, count, tag2));
								text = text.Substring(endIndexEnd + 1);
							}
							else
							{
								endIndexEnd = -1;
							}
						}

						// No matching closing tag: the open tag itself is kept as literal text.
						if (endIndexEnd == -1)
						{
							nodes.Add(new AttributeNode(text.Substring(indexStart, indexEnd - indexStart + 1)));
							text = text.Substring(indexEnd + 1);
						}
					}
					else
					{
						//it`s error test
						nodes.Add(new AttributeNode(text.Substring(indexStart)));
						// A "<" with no ">" after it ends parsing, and everything from it onwards
						// becomes one literal node.
						break;
					}

					// Once no "<" is left, the remaining text becomes the final plain node and the
					// loop stops.
					indexStart = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);
					if (text.IsNotEmpty() && indexStart == -1)
					{
						nodes.Add(new AttributeNode(text));
					}

					if (indexStart == -1)
					{
						break;
					}
				}
			}
			else
			{
				nodes.Add(new AttributeNode(text));
			}

			var tmpStr = "";
			foreach (AttributeNode node in nodes)
			{
				// Location is the running length of the preceding nodes' Value strings, i.e. the
				// node's offset in the string ToValue would build.
				node.Location = tmpStr.Length;
				tmpStr += node.Value;
			}

			return nodes;
		}

		#endregion

		#region: NSImage Ext
		public static void DisposeEx(this NSObject obj)
		{
			if (obj != null)
			{
				// An NSImage is released inside its own autorelease pool, so objects autoreleased
				// during its disposal are drained when the pool is disposed.
				if (obj.IsEqualOrSubclassOf<NSImage>())
				{
					using (NSAutoreleasePool pool = new NSAutoreleasePool())
					{
						obj.Dispose();
					}
				}
				else
				{
					obj.Dispose();
				}
			}
		}
		#endregion

		#region: Localization string
		/// <summary>
		/// Only null or "" is returned as is; a whitespace-only key still goes to the resource
		/// lookup, since this check does not trim.
		/// </summary>
		public static string LocalString(this string key)
		{
			if (!String.IsNullOrEmpty(key))
			{
				return ResourcesHelper.GetString(key);
			}
			return key;
		}

		public static string GetValueFromArray(this string value, char split, int index)
		{
			string valueStr = "";
			// Returns the item at index after splitting on split, or "" when index is past the
			// end, e.g. ("a,b", ',', 2) gives "".
			string[] valueArr = value.Split(split);
			if (valueArr.Length > index)
			{
				valueStr = valueArr[index];
			}
			return valueStr;
		}

		public static bool ContainsInvalidCharacter(this string str)
		{
			return (str.IndexOfAny(new char[] { '\\', '/', ':', '*', '"', '>', '<', '|', '\'', '&', '“', '”' }) >= 0) ? true : false;
		}

		public static bool DeleteFile(this string filename)
		{
			bool result = false;
			try
			{
				// A blank name and a file that is not there both count as success; only
				// IOException is caught and turned into false, so other exceptions reach the
				// caller.
				if (IsEmpty(filename))
				{
					return true;
				}

				if (System.IO.File.Exists(filename))
				{
					System.IO.File.Delete(filename);
				}
				result = true;
			}
			catch (System.IO.IOException e)
			{
				Log.Warning(e, "DeleteFile");
			}
			return result;
		}

		/// <summary> 移動檔案 </summary>
		public static bool MoveTo(this string sourceFile, string destFile)
		{
			bool result = false;
			try
			{
				// The destination is cleared first because File.Move fails when the target already
				// exists; any failure of the move is logged and returns false.
				DeleteFile(destFile);
				System.IO.File.Move(sourceFile, destFile);
				result = true;
			}
			catch (System.Exception e)
			{
				Log.Warning(e, "FileMoveTo");
			}
			return result;
		}
		#endregion

		public static long ToLinuxByte(this long value)
		{
			// Counts whole binary megabytes and truncates the remainder: 5,242,880 gives 5, then
			// 5,000,000, and 1,500,000 gives 1, then 1,000,000.
			return (value / (1024 * 1024)) * 1000000;
		}

		public static string ToHexString(this byte[] bytes)
		{
			return Common.ToHexString(bytes);
		}

		public static bool IsValid(this AirSocket socket)
		{
			return !socket.User.IsEmpty;
		}

		public static bool IsVip(this AirSocket socket)
		{
			return socket.User.IsVip;
		}

		public static bool IsAlive(this Socket socket)
		{
			return socket != null && socket.Connected;
		}

		/// <summary>
		/// Null counts as not alive, and only the Open state counts as alive, so connecting or
		/// closing sockets report false.
		/// </summary>
		public static bool IsAlive(this WebSocket ws)
		{
			return ws != null && ws.State == WebSocketState.Open;
		}

		#region: Jobject Ext
		/// <summary>
		/// A missing object or key returns default(T); a value that Value&lt;T&gt; cannot convert
		/// is logged and also gives default(T).
		/// </summary>
		public static T GetValue<T>(this JObject jobj, string key)
		{
			T result = default(T);
			if (jobj == null)
			{
				return result;
			}

			try
			{
				JToken token;
				if (jobj.TryGetValue(key, out token))
				{
					return token.Value<T>();
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "JObject.GetValue<T>");
			}

			return result;
		}

		/// <summary>
		/// Reports presence only, so a key holding a JSON null still counts as present.
		/// </summary>
		public static bool Contains(this JObject jobj, string key)
		{
			if (jobj == null)
			{
				return false;
			}

			JToken token;
			if (jobj.TryGetValue(key, out token))
			{
				return true;
			}

			return false;
		}
		#endregion

		#region: JsonObject
		public static string ToSaveString(this JsonObject json)
		{
			return JsonParser.SaveString(json);
		}

		public static string ToSaveString(this JsonArray json)
		{
			return JsonParser.SaveString(json);
		}

		/// <summary>
		/// A boolean is read as is; a number is truncated and compared with 1, so 1.9 is true and 2
		/// is false; anything else is true only when its text matches "true" through Compare.
		/// </summary>
		public static bool GetBool(this JsonObject jsObj, string strKey)
		{
			bool bResult = false;

			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					var o = jsObj[strKey];

					if (o.JsonTypeCode == JsonTypeCode.Boolean)
					{
						bResult = (o as JsonBoolean).Value;
					}
					else if (o.JsonTypeCode == JsonTypeCode.Number)
					{
						bResult = (int)((o as JsonNumber).Value) == 1;
					}
					else
					{
						bResult = o.ToString().Compare("true");
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonBool");
			}

			return bResult;
		}

		/// <summary>
		/// Numbers are cast, truncating toward zero, so 3.7 gives 3; other non-null values are
		/// parsed from their ToString text by ToInt32. Missing keys, nulls and caught exceptions
		/// all give 0.
		/// </summary>
		public static int GetInt(this JsonObject jsObj, string strKey)
		{
			Int32 iResult = 0;

			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					var value = jsObj[strKey];

					if (value.JsonTypeCode != JsonTypeCode.Null)
					{
						if (value.JsonTypeCode == JsonTypeCode.Number)
						{
							iResult = (Int32)((value as JsonNumber).Value);
						}
						else
						{
							iResult = value.ToString().ToInt32();
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonInt");
			}

			return iResult;
		}

		public static int ToInt(this IJsonType jsObj)
		{
			Int32 iResult = 0;

			try
			{
				if (jsObj != null && jsObj.JsonTypeCode != JsonTypeCode.Null)
				{

					if (jsObj.JsonTypeCode == JsonTypeCode.Number)
					{
						iResult = (Int32)((jsObj as JsonNumber).Value);
					}
					else
					{
						iResult = jsObj.ToString().ToInt32();
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonInt");
			}

			return iResult;
		}

		/// <summary>
		/// Same rules as GetInt with a long result; GetDouble below keeps the fraction instead of
		/// truncating.
		/// </summary>
		public static long GetLong(this JsonObject jsObj, string strKey)
		{
			long lResult = 0;

			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					var value = jsObj[strKey];

					if (value.JsonTypeCode != JsonTypeCode.Null)
					{
						if (value.JsonTypeCode == JsonTypeCode.Number)
						{
							lResult = (long)((value as JsonNumber).Value);
						}
						else
						{
							lResult = value.ToString().ToLong();
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonLong");
			}

			return lResult;
		}

		public static double GetDouble(this JsonObject jsObj, string strKey)
		{
			double lResult = 0;

			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					var value = jsObj[strKey];

					if (value.JsonTypeCode != JsonTypeCode.Null)
					{
						if (value.JsonTypeCode == JsonTypeCode.Number)
						{
							lResult = (value as JsonNumber).Value;
						}
						else
						{
							lResult = value.ToString().ToDouble();
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonDouble");
			}

			return lResult;
		}

		/// <summary>
		/// Returns null when the key is absent or holds anything but an array; GetObject does the
		/// same for objects.
		/// </summary>
		public static JsonArray GetArray(this JsonObject jsObj, string strKey)
		{
			JsonArray result = null;

			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					var value = jsObj[strKey];

					if (value != null && value.JsonTypeCode == JsonTypeCode.Array)
					{
						result = value as JsonArray;
					}

				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonArray");
			}

			return result;
		}

		public static JsonObject GetObject(this JsonObject jsObj, string strKey)
		{
			JsonObject result = null;

			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					var value = jsObj[strKey];

					if (value != null && value.JsonTypeCode == JsonTypeCode.Object)
					{
						result = value as JsonObject;
					}

				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonObject");
			}

			return result;
		}

		/// <summary>
		/// Falls back to strOptionalKey only when strKey is absent, not when it holds null, so
		/// {"name": null, "alt": "x"} read with name and alt gives "". Strings give their Value;
		/// other non-null values are serialized by JsonParser when saveString is set, otherwise
		/// taken from ToString.
		/// </summary>
		public static string GetString(this JsonObject jsObj, string strKey, string strOptionalKey, bool saveString = false)
		{
			string dest = string.Empty;

			try
			{
				string finalKey = strKey;

				if (jsObj != null && !jsObj.ContainsKey(strKey) && jsObj.ContainsKey(strOptionalKey))
				{
					finalKey = strOptionalKey;
				}

				if (jsObj != null && jsObj.ContainsKey(finalKey))
				{
					var value = jsObj[finalKey];

					if (value.JsonTypeCode == JsonTypeCode.String)
					{
						dest = (value as JsonString).Value;
					}
					else if (value.JsonTypeCode != JsonTypeCode.Null)
					{
						if (saveString)
						{
							dest = JsonParser.SaveString(value);
						}
						else
						{
							dest = value.ToString();
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonString");
			}

			return dest;
		}

		public static string GetString(this JsonObject jsObj, string strKey, bool saveString = false)
		{
			string dest = string.Empty;

			try
			{
				if (jsObj != null && jsObj.ContainsKey(strKey))
				{
					var value = jsObj[strKey];

					if (value.JsonTypeCode == JsonTypeCode.String)
					{
						dest = (value as JsonString).Value;
					}
					else if (value.JsonTypeCode != JsonTypeCode.Null)
					{
						if (saveString)
						{
							dest = JsonParser.SaveString(value);
						}
						else
						{
							dest = value.ToString();
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "GetJsonString");
			}

			return dest;
		}
		#endregion

		#region: object ToObject

		/// <summary>
		/// A failed cast gives default(T) instead of throwing; boxed values unbox only to their
		/// exact type, so a boxed long read as int gives 0.
		/// </summary>
		public static T ToObject<T>(this object objValue)
		{
			T result = default(T);

			try
			{
				result = (T)objValue;
			}
			catch (Exception)
			{
				result = default(T);
			}

			return result;
		}

		/// <summary>
		/// Null and DBNull give defaltValue; otherwise Convert.ChangeType converts, e.g. "12" to 12
		/// for int, and any conversion failure is swallowed, leaving defaltValue.
		/// </summary>
		public static T GetValue<T>(this object dbData, T defaltValue)
		{
			T des = defaltValue;

			try
			{
				if (dbData != null && !(dbData is DBNull))
				{
					des = (T)Convert.ChangeType(dbData, typeof(T));
				}
				else
				{
					des = defaltValue;
				}
			}
			catch
			{

			}

			return des;
		}

		/// <summary>
		/// Matches T itself or a class derived from it; IsSubclassOf does not cover implemented
		/// interfaces, so an interface T matches only itself.
		/// </summary>
		public static bool IsEqualOrSubclassOf<T>(this Type type)
		{
			Type baseType = typeof(T);

			return type.Equals(baseType) || type.IsSubclassOf(baseType);
		}

		/// <summary>
		/// Tests the object's runtime type rather than its declared type; null gives false.
		/// </summary>
		public static bool IsEqualOrSubclassOf<T>(this object typeObject)
		{
			if (typeObject == null)
			{
				return false;
			}

			Type baseType = typeof(T);
			Type type = typeObject.GetType();

			return type.Equals(baseType) || type.IsSubclassOf(baseType);
		}


		#endregion

		#region: Hex to Byte Array

		/// <summary>
		/// Writes the low length bytes of value in big-endian order, e.g. 0x01020304 gives {1, 2,
		/// 3, 4}, and with length 2 gives {3, 4}.
		/// </summary>
		public static byte[] ToBytes(this int value, int length = 4)
		{
			byte[] b = new byte[length];
			for (int i = 0; i < length; i++)
			{
				b[length - 1 - i] = (byte)((value >> (8 * i)) & 0xFF);
			}
			return b;
		}
		#endregion

		#region NSString
		/// <summary>
		/// Returns defaultValue when the object is null or lacks the property; unlike the keyed
		/// GetValue above, a failed conversion is not caught and reaches the caller.
		/// </summary>
		public static T GetValue<T>(this JObject jobject, string name, T defaultValue)
		{
			if (jobject == null)
			{
				return defaultValue;
			}

			if (jobject.Property(name) != null)
			{
				return jobject.Value<T>(name);
			}

			return defaultValue;
		}

		/// <summary>
		/// Null or whitespace-only input gives null rather than an empty NSString.
		/// </summary>
		public static NSString ToNSString(this string value)
		{
			if (value.IsNotEmpty())
			{
				return new NSString(value);
			}

			return null;
		}
		#endregion
	}
}
