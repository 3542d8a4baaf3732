using CoreGraphics;
using SeldeVia;
using Foundation;
using System;
using System.Threading;
using System.Collections.Generic;
using AppKit;
using System.Collections.Specialized;
using System.Text;
using System.Net.Sockets;
using WebSocket4Net;

namespace GarroVik
{
    /// <summary>
    /// 本地化相关的扩展方法
    /// </summary>
    public static class LocalizationExtensions
    {
        /// <summary>
        /// 是否是True ，在可空类型中比较方便
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsTrue(this bool? value)
        {
            // Comparing a bool? with true is a lifted comparison, so null yields false instead of
            // throwing the way reading .Value would.
            return value == true;
        }

        /// <summary>
        /// 是否是False ，在可空类型中比较方便
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsFalse(this bool? value)
        {
            // Null also yields false here, so IsTrue and IsFalse can both be false for the same
            // value; only IsNull tells the third state apart.
            return value == false;
        }

        /// <summary>
        /// 是否是Null ，在可空类型中比较方便
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNull(this bool? value)
        {
            return value == null;
        }

        /// <summary>
        /// 图像质量对应的大小
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CGSize ToSize(this ImageQualityEnum value)
        {
            // The -1 sentinel survives for any enum value not listed below, so callers receive a
            // (-1,-1) size rather than an exception.
            nfloat w = -1, h = -1;
            // Sizes are portrait (width smaller than height): p720 gives 720x1280 and p1080 gives
            // 1080x1920, while p480 gives 480x640, a 3:4 shape rather than 9:16.
            switch (value)
            {
                case ImageQualityEnum.p720:
                    w = 720;
                    h = 1280;
                    break;
                case ImageQualityEnum.p1080:
                    w = 1080;
                    h = 1920;
                    break;
                case ImageQualityEnum.p480:
                    w = 480;
                    h = 640;
                    break;
            }
            return new CGSize(w, h);
        }

        /// <summary>
        /// 图像质量对应的大小
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CGSize ToDesktopSize(this ImageQualityEnum value)
        {
            // Same -1 sentinel as ToSize for unlisted enum values.
            nfloat w = -1, h = -1;
            // The landscape counterpart of ToSize: each case swaps width and height, so p720 gives
            // 1280x720 and p480 gives 640x480.
            switch (value)
            {
                case ImageQualityEnum.p720:
                    w = 1280;
                    h = 720;
                    break;
                case ImageQualityEnum.p1080:
                    w = 1920;
                    h = 1080;
                    break;
                case ImageQualityEnum.p480:
                    w = 640;
                    h = 480;
                    break;
            }
            return new CGSize(w, h);
        }

        /// <summary>
        /// 转换为整数
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static CGPoint ToInt(this CGPoint point)
        {
            // The int casts truncate toward zero rather than rounding, so (3.9, -1.7) becomes (3,
            // -1).
            return new CGPoint((float)((int)point.X), (float)((int)point.Y));
        }

        /// <summary>
        /// 转换为整数
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static CGSize ToInt(this CGSize size)
        {
            // Rounds up rather than truncating so a fractional size never shrinks; 10.2 x 3.0
            // becomes 11 x 3.
            return new CGSize(Math.Ceiling(size.Width), Math.Ceiling(size.Height));
        }

        /// <summary>
        /// 转换宽高
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static CGSize ToUpside(this CGSize size)
        {
            // Swaps the two sides and rounds both up, so 100.5 x 40 becomes 40 x 101.
            return new CGSize(Math.Ceiling(size.Height), Math.Ceiling(size.Width));
        }

        /// <summary>
        /// 是否是横着的
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static bool IsHorizontal(this CGSize size)
        {
            // Strict comparison, so a square is neither horizontal nor vertical.
            return size.Width > size.Height;
        }

        /// <summary>
        /// 是否是竖着的
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static bool IsVertical(this CGSize size)
        {
            return size.Height > size.Width;
        }

        /// <summary>
        /// 取半
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGPoint ToHalf(this CGRect rect)
        {
           // Finds the centre and then truncates it through ToInt(CGPoint); a rect at (10,20)
           // sized 101x51 has centre (60.5,45.5), returned as (60,45).
           return (new CGPoint(rect.Left + rect.Width / 2, rect.Y + rect.Height / 2)).ToInt();
        }

        /// <summary>
        /// 是否横着的
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsHorizontal(this CGRect rect)
        {
            // Strict comparison: a square rect is not horizontal, and ToHorizontal leaves it
            // unchanged.
            return rect.Width > rect.Height;
        }

        /// <summary>
        /// 转为横
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGRect ToHorizontal(this CGRect rect)
        {
            // Swaps width and height only when the rect is taller than wide; the origin stays put,
            // so the swapped rect grows from the same top-left corner.
            if (rect.Height > rect.Width)
                return new CGRect(rect.X, rect.Y, rect.Height, rect.Width);
            return rect;
        }

        /// <summary>
        /// 是否竖着的
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsVertical(this CGRect rect)
        {
            // Strict comparison, mirroring IsHorizontal for rects.
            return rect.Height > rect.Width;
        }

        /// <summary>
        /// 转为竖
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGRect ToVertical(this CGRect rect)
        {
            // Swaps only when wider than tall, so a rect that is already vertical or square comes
            // back unchanged.
            if (rect.Width > rect.Height)
                return new CGRect(rect.X, rect.Y, rect.Height, rect.Width);
            return rect;
        }

        /// <summary>
        /// 横竖转换
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGRect ToFlip(this CGRect rect)
        {
            // Unlike ToHorizontal and ToVertical, this swaps unconditionally, so calling it twice
            // restores the original rect.
            return new CGRect(rect.X, rect.Y, rect.Height, rect.Width);
        }

        /// <summary>
        /// 转换为整数
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGRect ToInt(this CGRect rect)
        {
            // Origin is truncated while size is rounded up, so (1.5, 2.7, 10.2, 3.0) becomes (1,
            // 2, 11, 3).
            return new CGRect((int)rect.X, (int)rect.Y, Math.Ceiling(rect.Width), Math.Ceiling(rect.Height));
        }

        /// <summary>
        /// Maximum Y value
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static nfloat MaxY(this CGRect rect)
        {
            // Plain sum with no normalisation, so a rect with a negative height gives a MaxY below
            // its MinY.
            return (rect.Y + rect.Height);
        }

        /// <summary>
        /// Maximum X value
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static nfloat MaxX(this CGRect rect)
        {
            // Like MaxY, no normalisation is applied for negative widths.
            return (rect.X + rect.Width);
        }

        /// <summary>
        /// Minimum Y value
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static nfloat MinY(this CGRect rect)
        {
            return rect.Y;
        }

        /// <summary>
        /// Minimum X value
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static nfloat MinX(this CGRect rect)
        {
            return rect.X;
        }

        /// <summary>
        /// 线程是否活着
        /// </summary>
        /// <param name="thd"></param>
        /// <returns></returns>
        public static bool IsALiveExt(this Thread thd)
        {
            // A null thread reports not alive instead of throwing, so callers can test a thread
            // field before it has ever been created.
            bool b = false;
            if(thd != null)
            {
                b = thd.IsAlive;
            }
            return b;
        }

        /// <summary>
        /// 结束线程
        /// </summary>
        /// <param name="thd"></param>
        /// <returns></returns>
        public static void AbortExt(this Thread thd)
        {
            // Skips null and already-finished threads; Abort raises ThreadAbortException inside
            // the target thread and returns without waiting for it to stop.
            if (thd != null && thd.IsAlive)
            {
                thd.Abort();
            }
        }

        /// <summary>
        /// 结束线程并等待其结束
        /// </summary>
        /// <param name="thd"></param>
        /// <returns></returns>
        public static void AbortWithJoinExt(this Thread thd)
        {
            if (thd != null && thd.IsAlive)
            {
                // Abort only requests termination; the Join that follows waits with no timeout
                // until the thread has run its finally blocks and exited, so the caller blocks
                // meanwhile.
                thd.Abort();
                thd.Join();
            }
        }

        /// <summary>
        /// 转化为Web字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToWebString(this NameValueCollection value)
        {
            // Builds key=value pairs joined by '&'; an empty collection gives an empty string.
            StringBuilder sb = new StringBuilder();
            foreach(var key in value.Keys)
            {
                // The NameValueCollection indexer returns all values of a repeated key joined by
                // commas, so a key added twice becomes one pair such as a=1,2.
                var val = value[key.ToString()];
                // Keys and values are written as they are, without URL encoding; callers must
                // encode them first if needed.
                sb.AppendFormat("{0}={1}&",key,val);
            }
            // Removes the separator left after the last pair, so {a=1, b=2} yields "a=1&b=2".
            return sb.ToString().TrimEnd('&');
        }

        /// <summary>
        /// 组合URL
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        public static string CombineUrl(this string url, string paramValue)
        {
            // Looks for an existing query so its parameters can be kept and merged with the new
            // ones rather than overwritten by the Query assignment below.
            var index = url.IndexOf("?", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                var old = url;
                url = old.Substring(0, index);
                //url地址有参数，重组连接
                if (paramValue.Length > 0)
                    paramValue = old.Substring(index + 1) + "&" + paramValue;
                else
                    paramValue = old.Substring(index + 1);//保持变量不变
            }
            // UriBuilder parses the base address without its query, and setting Query supplies the
            // leading '?' itself, so paramValue must not start with one.
            UriBuilder uri = new UriBuilder(url);
            uri.Query = paramValue;
            return uri.Uri.ToString();
        }

        /// <summary>
        /// 检查域名
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string CheckDomain(this string url)
        {
            // The domain table is loaded lazily on the first call; HadLoadedDomain staying null
            // means loading has not yet run, so the load happens once it becomes non-null.
            if (!AirSetting.HadLoadedDomain.HasValue)
            {
                AirSetting.LoadDomain();
            }

            //1,替换可能失效的域名
            if (AirSetting.ReplaceDomains != null && AirSetting.ReplaceDomains.Count > 0)
            {

                // Only the first key found in the url is handled, because of the break below, even
                // if several keys would match.
                foreach (var key in AirSetting.ReplaceDomains.Keys)
                {
                    // ContainsEx with default arguments lower-cases both sides, so the key is
                    // matched regardless of case.
                    if (url.ContainsEx(key))
                    {
                        var val = AirSetting.ReplaceDomains[key];
                        // An empty replacement leaves the url unchanged but still ends the search,
                        // so later keys are not tried.
                        if (val.IsNotEmpty())
                        {
                            // Replaces every case-insensitive occurrence of the key, not just the
                            // first one.
                            url = url.Replace(key, val, StringComparison.OrdinalIgnoreCase);
                        }
                        break;
                    }
                }
            }
            return url;
        }

        /// <summary>
        /// 获取图像大小
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static CGSize GetImageSize(this string fileName)
        {
            // CGSize.Empty is returned when the file cannot be loaded, the image reports itself
            // invalid, or any exception occurs.
            CGSize result = CGSize.Empty;
            try
            {
                // The NSImage is created only to read its size and is disposed right after, so no
                // native image stays alive once the size is known.
                var img = fileName.GetNSImage();
                if (img != null && img.IsValid())
                {
                    result = img.Size;
                }
                if(img != null)
                {
                    img.Dispose();
                }
                img = null;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; callers see only the empty size.
                Log.Warning(ex, "获取图片大小失败");
            }
            return result;
        }

        /// <summary>
        /// 去前缀
        /// </summary>
        /// <param name="value"></param>
        /// <param name="replaceStr"></param>
        /// <returns></returns>
        public static string TrimStart(this string value, string replaceStr)
        {
            var ret = value;
            // Removes the prefix only when it appears at position 0, compared ignoring case, and
            // removes it only once: "abcabcX".TrimStart("ABC") gives "abcX".
            if (value.IndexOf(replaceStr, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The prefix length is used even though the match ignored case, which works
                // because ordinal case-insensitive matching compares strings of equal length.
                ret = value.Substring(replaceStr.Length);
            }
            return ret;
        }

        /// <summary>
        /// URL的编码
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToUrlEncode(this string value)
        {
            // IsNotEmpty trims before testing, so null, "" and whitespace-only strings all return
            // "" without being encoded.
            if (value.IsNotEmpty())
            {
                return WebHelper.Shares.UrlEncode(value);
            }
            return "";
        }

        /// <summary>
        /// URL的解码
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToUrlDecode(this string value)
        {
            // Same rule as ToUrlEncode: null or whitespace-only input returns "" without calling
            // the decoder.
            if (value.IsNotEmpty())
            {
                return WebHelper.Shares.UrlDecode(value);
            }
            return "";
        }

        /// <summary>
        /// 格式化一个字符串
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string Format(this string format, params object[] args)
        {
            // Thin wrapper so a format string can be used as "{0}-{1}".Format(a, b); string.Format
            // throws FormatException when a placeholder index exceeds the argument count.
            return string.Format(format, args);
        }

        /// <summary>
        /// 转换为版本号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToVersion(this string value)
        {
            // Delegates to Common.GetVersionNumber; the mapping from text to number is defined
            // there.
            return Common.GetVersionNumber(value);
        }

        /// <summary>
        /// 以某字符串开始，忽略大小写
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool StartsWithEx(this string sourceValue, string value)
        {
            // Ordinal comparison ignoring case, so the result does not depend on the current
            // culture; a null sourceValue throws.
            return sourceValue.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 以某字符串结束，忽略大小写
        /// </summary>
        /// <param name="sourceValue"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool EndsWithEx(this string sourceValue, string value)
        {
            // Ordinal and case-insensitive like StartsWithEx; a null sourceValue throws.
            return sourceValue.EndsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 使用某字符串Join，如果allowEmpty为true，那么不会出现any空格子
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="joinStr"></param>
        /// <returns></returns>
        public static string ToJoin(this string[] arr, string joinStr = "(][)", bool allowEmpty = true)
        {
            // joinStr defaults to the "(][)" marker; despite the flag name, allowEmpty true is the
            // branch that returns "" when every element is empty.
            string ret = "";
            if (allowEmpty)
            {
                // Joining with no separator tests whether any element has content: {"", ""} gives
                // "" instead of "(][)", while {"a", ""} gives "a(][)".
                if (string.Join("", arr).Length > 0)
                {
                    ret = string.Join(joinStr, arr);
                }
            }
            else
            {
                // With allowEmpty false the join always runs, so {"", ""} yields "(][)".
                ret = string.Join(joinStr, arr);
            }
            return ret;
        }

        /// <summary>
        /// 获取Json的Int类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static int GetIntFromJson(this string value, string key)
        {
            // The string is parsed on every call, so reading several keys this way parses it
            // repeatedly; a missing or null key gives 0 through GetInt.
            var json = JsonParser.ParseString(value);
            return json.GetInt(key);
        }

        /// <summary>
        /// 装换为Long类型
        /// </summary>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static long GetLongFromJson(this string value, string key)
        {
            // Same parse-then-read path as GetIntFromJson, returning 0 for a missing or null key
            // through GetLong.
            var json = JsonParser.ParseString(value);
            return json.GetLong(key);
        }

        /// <summary>
        /// 获取传输的JSON内容
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static string GetJsonContent(this string value, AirDevice dev)
        {
            // Delegates to JSonHelper.GetJsonContent with the device.
            return JSonHelper.GetJsonContent(value, dev);
        }

        /// <summary>
        /// 使用C#的GetHashCode
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetHash(this string value)
        {
            // Null input gives "" instead of a hash string.
            var ret = "";
            if (value != null)
            {
                // string.GetHashCode is not guaranteed to be the same across runtimes or
                // processes, so this value suits in-process lookups only, not stored or
                // transmitted keys.
                ret = value.GetHashCode().ToString();
            }
            return ret;
        }

        /// <summary>
        /// 纯C# 实现的MD5 加密
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToMD5(this string value)
        {
            // Hashes the UTF-8 bytes and renders 32 lowercase hex digits without separators; a
            // null value throws from GetBytes.
            return System.BitConverter.ToString(
                        (new System.Security.Cryptography.MD5CryptoServiceProvider()).
                        ComputeHash(System.Text.Encoding.UTF8.GetBytes(value))).Replace("-", "").ToLower();
        }

        /// <summary>
        /// MD5  的秘密加密
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetMd5(this string value)
        {
            // Runs the external "md5" task through AirHelper and strips the "MD5" label from its
            // output.
            string md5 = AirHelper.DoTaskAndReturn("md5", value).Replace("MD5", "");
            // Keeps only the text after the last colon and trims it; with no colon, LastIndexOf
            // gives -1 and the whole remaining output is returned.
            return md5.Substring(md5.LastIndexOf(":") + 1).Trim();
        }

        /// <summary>
        /// 最后一个分隔出现的位置
        /// </summary>
        /// <param name="value"></param>
        /// <param name="splitChar"></param>
        /// <returns></returns>
        public static string LastIndexString(this string value, char splitChar)
        {
            // Returns the text after the last splitChar: "a/b/c" with '/' gives "c"; a string
            // ending in the separator, or lacking it, gives "".
            string ret = "";
            if (value == null)
            {
                return "";
            }
            // Searches from the end so only the final segment is returned, however many separators
            // come before it.
            var index = value.LastIndexOf(splitChar);
            if (index != -1)
            {
                ret = value.Substring(index + 1);
            }
            return ret;
        }

        /// <summary>
        /// 转换为半角
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToDBC(this string input)
        {
            // Maps full-width characters to their half-width ASCII forms; the char array is
            // changed in place and copied into a new string.
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // The ideographic space (U+3000) becomes an ordinary space (32).
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                // Characters in the full-width block U+FF01 to U+FF5E are shifted down by 65248
                // into ASCII 33 to 126; full-width 'Ａ' (65313) becomes 'A' (65).
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        /// <summary>
        /// String转换为Int
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int ToInt32(this string str)
        {
            // TryParse sets result to 0 when parsing fails, so null, empty or non-numeric text,
            // and numbers outside the int range, all give 0.
            int result;
            int.TryParse(str,out result);
            return result;
        }

        /// <summary>
        /// String转换为Int
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int ToInt32(this object str)
        {
            // Goes through ToString, so a boxed 3.7 turns into "3.7", which does not parse as an
            // int and yields 0.
            if(str == null)
            {
                return 0;
            }
            int result;
            int.TryParse(str.ToString(), out result);
            return result;
        }

        /// <summary>
        /// String转换为Bytes
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] ToBytes(this string str)
        {
            // UTF-8 encoding; a null string throws.
            return System.Text.Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// String转换为long
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static long ToLong(this string str)
        {
            // Failed or out-of-range parses give 0, the same rule as ToInt32.
            long result;
            long.TryParse(str, out result);
            return result;
        }

        /// <summary>
        /// String转换为Double
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static double ToDouble(this string str)
        {
            // double.TryParse without a culture uses the current culture, so "1.5" may fail or be
            // read differently where the decimal separator is a comma; failures give 0.
            double result;
            double.TryParse(str, out result);
            return result;
        }

        /// <summary>
        ///比较字符串
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        public static bool Compare(this string s1, string s2)
        {
            // Any null side gives false, even when both are null.
            bool b = false;
            if (s1 != null && s2 != null)
            {
                // Trims both sides and ignores case, so " Foo " equals "foo"; ToAttributeItems
                // relies on this when matching closing tags.
                b = string.Compare(s1.Trim(), s2.Trim(), true) == 0;
            }
            return b;
        }

        /// <summary>
        /// 包含字符串
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="comparison"></param>
        /// <returns></returns>
        public static bool ContainsEx(this string a, string b, StringComparison comparison)
        {
            // A null source gives false; a null b is passed on to IndexOf, which throws
            // ArgumentNullException.
            bool ret = false;
            if (a != null)
            {
                ret = (a.IndexOf(b, comparison) >= 0);
            }
            return ret;
        }

        /// <summary>
        /// 包含字符串   StringComparison.OrdinalIgnoreCase);
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="removeSpace">去空格</param>
        /// <returns></returns>
        public static bool ContainsEx(this string a, string b, bool removeSpace = false)
        {
            bool ret = false;
            if (a != null)
            {
                // Spaces are removed only from the source, not from b, so "Air
                // Play".ContainsEx("airplay", true) is true but the reverse is false.
                if (removeSpace)
                {
                    a = a.Replace(" ", "");
                }
                // Both sides are lower-cased and the search is also case-insensitive; a null b
                // throws from ToLower.
                ret = (a.ToLower().IndexOf(b.ToLower(), StringComparison.OrdinalIgnoreCase) >= 0);
            }
            return ret;
        }

        /// <summary>
        /// 字符串在另一个字符串中第一次出现的位置
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public static int StringIndexOf(this string source, string value, StringComparison comparisonType)
        {
            // Either null argument yields -1, the same value IndexOf uses for "not found", so
            // callers cannot tell the two apart.
            int result = -1;
            if (source == null || value == null)
                return result;
            return source.IndexOf(value, comparisonType);
        }

        /// <summary>
        /// 检查空
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsEmpty(this string str)
        {
            // Null, "" and whitespace-only strings all count as empty; "  " is empty here although
            // string.IsNullOrEmpty would say no.
            bool b = false;
            if (str == null)
            {
                b = true;
            }
            else if (str.Trim().Length == 0)
            {
                b = true;
            }

            return b;
        }

        /// <summary>
        /// 非空检查
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsNotEmpty(this string str)
        {
            // Whitespace-only strings count as empty here as well, which is why ToUrlEncode and
            // ToNSString return "" or null for them.
            return !str.IsEmpty();
        }

        // <summary>
        /// 将关键词转化为Value
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public static string ToValue(this List<AttributeNode> nodes)
        {
            // Concatenates each node's Value in list order; the Location values set by
            // ToAttributeItems are offsets into this result.
            string text = "";
            foreach (AttributeNode node in nodes)
            {
                text += node.Value;
            }

            return text;
        }

        /// <summary>
        /// 将字符串转化为AttributeNode集合
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<AttributeNode> ToAttributeItems(this string text)
        {
            // Splits text into plain-text nodes and tag nodes; the loop keeps cutting consumed
            // text off the front, so positions are always relative to the remaining text.
            int startPos = -1;
            int endPos = -1;
            int startLocation = 0;
            List<AttributeNode> retAttrs = new List<AttributeNode>();
            // With no '<' at all, the whole text becomes a single plain node in the else branch
            // below.
            startPos = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);
            if (startPos != -1)
            {
                while (startPos != -1)
                {
                    // Text before the tag becomes a plain node; a tag at position 0 adds none.
                    if (startPos > 0)
                        retAttrs.Add(new AttributeNode(text.Substring(0, startPos)));

                    // A '<' with no later '>' falls to the else branch, where the rest of the text
                    // is kept as a literal node.
                    endPos = text.IndexOf(">", startPos, StringComparison.OrdinalIgnoreCase);

                    if (endPos != -1)
                    {
                        // Example: in "Hi <b>x</b> there" the opening tag spans positions 3 to 5,
                        // giving the tag name "b".
                        string tag = text.Substring(startPos + 1, endPos - startPos - 1).Trim();
                        string valueType = "";
                        // A tag such as "color=red" is split into name "color" and valueType
                        // "red"; only the first two parts are used if more '=' signs follow.
                        if (tag.Contains("="))
                        {
                            string[] vals = tag.Split('=');
                            tag = vals[0];
                            valueType = vals[1];
                        }
                        string value = "";
                        int closePos = -1, endClosePos = -1;
                        bool matched = false;
                        // Only the first "</" after the opening tag is tried, so nesting is not
                        // supported: in "<a><b>x</b></a>" the "</b>" fails to match "a", and "<a>"
                        // is kept as literal text.
                        closePos = text.IndexOf("</", endPos, StringComparison.OrdinalIgnoreCase);
                        if (closePos >= 0)
                        {
                            endClosePos = text.IndexOf(">", closePos + 2, StringComparison.OrdinalIgnoreCase);
                            // The closing name is trimmed and compared ignoring case, so "</ B >"
                            // closes "<b>".
                            if (endClosePos >= 0 && text.Substring(closePos + 2, endClosePos - closePos - 2).Trim().Compare(tag))
                            {
                                // In the example, the content runs from 6 up to the "</" at 7,
                                // giving value "x", and text becomes " there" after the closing
                                // '>' at 10.
                                startPos = endPos + 1;
                                endPos = closePos;
                                value = text.Substring(startPos, endPos - startPos);
                                // startLocation is always 0 here; the loop at the end assigns the
                                // real Location of every node.
                                retAttrs.Add(new AttributeNode(tag, value, startLocation, valueType));
                                text = text.Substring(endClosePos + 1);
                                matched = true;
                            }
                        }

                        if (!matched)
                        {
                            // An unmatched tag, including a stray closing tag such as "</a>", is
                            // kept verbatim with its brackets as a plain node, and parsing resumes
                            // after its '>'.
                            retAttrs.Add(new AttributeNode(text.Substring(startPos, endPos - startPos + 1)));
                            text = text.Substring(endPos + 1);
                        }
                    }
                    else
                    {
                        // An unterminated '<' ends parsing: everything from it onward becomes one
                        // literal node.
                        retAttrs.Add(new AttributeNode(text.Substring(startPos)));
                        break;
                    }
                    startPos = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);
                    // Trailing text with no further '<' becomes the last plain node, e.g. " there"
                    // in the example; IsNotEmpty means trailing whitespace alone is dropped.
                    if (text.IsNotEmpty() && startPos == -1)
                    {
                        retAttrs.Add(new AttributeNode(text));
                    }
                    if (startPos == -1)
                        break;
                }
            }
            else
            {
                retAttrs.Add(new AttributeNode(text));
            }

            // Each node's Location is set to the combined length of all earlier Values, replacing
            // whatever the constructor set, so it is that node's offset in the ToValue result.
            string newText = "";
            foreach (var node in retAttrs)
            {
                node.Location = newText.Length;
                newText += node.Value;
            }
            return retAttrs;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="obj"></param>
        public static void DisposeEx(this NSObject obj)
        {
            //只释放已经初始化过的对象
            if (obj != null)
            {
                // For NSImage objects and subclasses, Dispose runs inside a local autorelease
                // pool, so any objects autoreleased while releasing the image are drained when the
                // pool is disposed instead of waiting for an outer pool.
                if (obj.IsEqualOrSubclassOf<NSImage>())
                {
                    using (var pool = new NSAutoreleasePool())
                    {
                        obj.Dispose();
                    }
                }
                else
                    obj.Dispose();
            }
        }

        /// <summary>
        /// 本地化字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string LocalString(this string key)
        {
			// Null and "" are returned as they are without a lookup; whitespace-only keys are
			// still looked up.
			if(!string.IsNullOrEmpty(key))
			{
            	return ResourcesHelper.GetString(key);
			}
			return key;
        }

        /// <summary>
        /// 从数组中查找值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="split"></param>
        /// <param name="index"></param>
        public static string GetValueFromArray(this string value, char split, int index)
        {
            string ret = "";
            // Splits on every separator and returns the element at index, so "a,b,c" with ',' and
            // 1 gives "b"; a negative or too-large index gives "".
            var arr = value.Split(split);
            if(index >= 0 && arr.Length > index)
            {
                ret = arr[index];
            }
            return ret;
        }

        /// <summary>
        /// 是否包含非法字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool ContainsInvalidCharacter(this string str)
        {
            // True when any listed character appears, including backslash, slash, colon, asterisk,
            // quotes, angle brackets, pipe, apostrophe, ampersand and the curly double quotes.
            return str.IndexOfAny(new char[] { '\\', '/', ':', '*', '"', '>', '<', '|', '\'', '&', '“', '”' }) >= 0;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool DeleteFile(this string filename)
        {
            bool ret = false;
            try
            {
                // An empty name counts as success, since there is nothing to delete.
                if (filename.IsEmpty())
                    return true;
                // A missing file also counts as success; only IOException is caught, so errors
                // such as UnauthorizedAccessException reach the caller.
                if (System.IO.File.Exists(filename))
                    System.IO.File.Delete(filename);
                ret = true;
            }
            catch (System.IO.IOException ex)
            {
                Log.Warning(ex, "删除文件失败");
            }
            return ret;
        }

        /// <summary>
        /// 文件从一个移动到另一个
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <returns></returns>
        public static bool MoveTo(this string sourceFile, string destFile)
        {
            bool ret = false;
            try
            {
                // The destination is removed first because File.Move fails when the target already
                // exists.
                destFile.DeleteFile();
                System.IO.File.Move(sourceFile, destFile);
                ret = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false; the source file stays where it was
                // if Move did not run.
                Log.Warning(ex, "移动文件失败");
            }
            return ret;
        }

        /// <summary>
        /// 转换为Linux读到的大小
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long ToLinuxByte(this long value)
        {
            // Integer division drops the remainder before scaling, so 5,000,000 bytes gives 4
            // whole MiB and thus 4,000,000; anything under 1,048,576 gives 0.
            return (value / (1024 * 1024)) * (1000 * 1000);
        }

        /// <summary>
        /// 转换为Hex字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes)
        {
            // Delegates to Common.ToHexString; the output format is defined there.
            return Common.ToHexString(bytes);
        }

        /// <summary>
        /// 当前Socket是否有效
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        public static bool IsValid(this AirSocket socket)
        {
            // Valid means the socket's User does not report itself empty.
            return !socket.User.IsEmpty;
        }

        /// <summary>
        /// 是否是vip
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        public static bool IsVip(this AirSocket socket)
        {
            return socket.User.IsVip;
        }

        /// <summary>
        /// 是否活着
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        public static bool IsAlive(this Socket socket)
        {
            // Connected reflects the state as of the last send or receive, so a peer that has gone
            // away may still read as alive until the next I/O call.
            return socket != null && socket.Connected;
        }

        /// <summary>
        /// 是否活着
        /// </summary>
        /// <param name="ws"></param>
        /// <returns></returns>
        public static bool IsAlive(this WebSocket ws)
        {
            // Only the Open state counts; a socket still connecting or closing reports not alive.
            return ws != null && ws.State == WebSocketState.Open;
        }

        /// <summary>
        /// 获取Json中的值，不存在时返回默认值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jobj"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetValue<T>(this Newtonsoft.Json.Linq.JObject jobj, string key)
        {
            // A null object, a missing key or a failed conversion all give default(T), e.g. 0 for
            // int and null for string.
            T value = default(T);
            if (jobj == null)
            {
                return value;
            }
            try
            {
                Newtonsoft.Json.Linq.JToken token;
                // TryGetValue matches the key exactly, case included.
                if (jobj.TryGetValue(key, out token))
                {
                    // Value<T> converts the token; a token that cannot be converted, such as "abc"
                    // read as int, throws and lands in the catch below.
                    return Newtonsoft.Json.Linq.Extensions.Value<T>(token);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetValue(JObject jobj, string key) failed");
            }
            return value;
        }

        /// <summary>
        /// Json是否包含某个键
        /// </summary>
        /// <param name="jobj"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool Contains(this Newtonsoft.Json.Linq.JObject jobj, string key)
        {
            // A null object contains nothing, so it gives false instead of throwing.
            if (jobj == null)
            {
                return false;
            }
            Newtonsoft.Json.Linq.JToken token;
            if (jobj.TryGetValue(key, out token))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 一个Json对象用一个方法保存
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string ToSaveString(this JsonObject json)
        {
            // Serialises through JsonParser.SaveString; the output form is defined there.
            return JsonParser.SaveString(json);
        }

        /// <summary>
        /// 一个Json字符串直接保存
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string ToSaveString(this JsonArray json)
        {
            // Same serialiser as the JsonObject overload, applied to an array.
            return JsonParser.SaveString(json);
        }

        /// <summary>
        /// 获取一个Bool值
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static bool GetBool(this JsonObject jsObj, string strKey)
        {
            // False is returned for a null object, a missing key or any exception.
            bool value = false;

            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    IJsonType json = jsObj[strKey];

                    // A JSON boolean is taken as it is.
                    if (json.JsonTypeCode == JsonTypeCode.Boolean)
                    {
                        value = (json as JsonBoolean).Value;
                    }
                    else if (json.JsonTypeCode == JsonTypeCode.Number)
                    {
                        // The number is truncated to int before comparing with 1, so 1 and 1.9
                        // both read as true while 0 and 2 read as false.
                        value = (int)(json as JsonNumber).Value == 1;
                    }
                    else
                    {
                        // Any other type is read as text, trimmed and compared ignoring case with
                        // "true".
                        value = json.ToString().Compare("true");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetBool(JsonObject jsObj, string strKey) failed");
            }
            return value;
        }

        /// <summary>
        /// 获取一个INT值
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static int GetInt(this JsonObject jsObj, string strKey)
        {
            // 0 is returned for a null object, a missing key, a JSON null or any failure.
            int nValue = 0;
            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    var json = jsObj[strKey];
                    if (json.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (json.JsonTypeCode == JsonTypeCode.Number)
                        {
                            // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3.
                            nValue = (int)(json as JsonNumber).Value;
                        }
                        else
                        {
                            // Non-number values are converted through their text with ToInt32, so
                            // text that does not parse gives 0.
                            nValue = json.ToString().ToInt32();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetInt(JsonObject jsObj, string strKey) failed");
            }

            return nValue;
        }

        /// <summary>
        /// 转换为整数
        /// </summary>
        /// <param name="jsObj"></param>
        /// <returns></returns>
        public static int ToInt(this IJsonType jsObj)
        {
            // Same conversion rules as GetInt, for a value already taken out of its object.
            int nValue = 0;
            try
            {
                if (jsObj != null)
                {
                    if (jsObj.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (jsObj.JsonTypeCode == JsonTypeCode.Number)
                        {
                            // Truncates toward zero like GetInt.
                            nValue = (int)(jsObj as JsonNumber).Value;
                        }
                        else
                        {
                            nValue = jsObj.ToString().ToInt32();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetInt(JsonObject jsObj, string strKey) failed");
            }

            return nValue;
        }

        /// <summary>
        /// 获取一个Long值
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static long GetLong(this JsonObject jsObj, string strKey)
        {
            // 0 is returned for a null object, a missing key, a JSON null or any failure.
            long value = 0;

            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    var json = jsObj[strKey];
                    if (json.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (json.JsonTypeCode == JsonTypeCode.Number)
                        {
                            // The cast drops any fraction, so 12.8 gives 12.
                            value = (long)(json as JsonNumber).Value;
                        }
                        else
                        {
                            // Text that does not parse as a long gives 0 through ToLong.
                            value = json.ToString().ToLong();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetLong(JsonObject jsObj, string strKey) failed");
            }

            return value;
        }

        /// <summary>
        /// 获取一个Double值
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static double GetDouble(this JsonObject jsObj, string strKey)
        {
            // 0 is returned for a null object, a missing key, a JSON null or any failure.
            double value = 0;

            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    var json = jsObj[strKey];
                    if (json.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (json.JsonTypeCode == JsonTypeCode.Number)
                        {
                            value = (json as JsonNumber).Value;
                        }
                        else
                        {
                            value = json.ToString().ToDouble();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetDouble(JsonObject jsObj, string strKey) failed");
            }

            return value;
        }

        /// <summary>
        /// 获取一个Json数组
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static JsonArray GetArray(this JsonObject jsObj, string strKey)
        {
            // Null is returned when the key is missing or holds anything other than an array, so
            // callers must check before iterating.
            JsonArray array = null;

            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    IJsonType json = jsObj[strKey];
                    if (json != null && json.JsonTypeCode == JsonTypeCode.Array)
                    {
                        array = json as JsonArray;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetArray(JsonObject jsObj, string strKey)");
            }

            return array;
        }

        /// <summary>
        /// 获取一个Json对象
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static JsonObject GetObject(this JsonObject jsObj, string strKey)
        {
            // Null is returned when the key is missing or holds anything other than an object.
            JsonObject obj = null;

            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    var json = jsObj[strKey];

                    if (json != null && json.JsonTypeCode == JsonTypeCode.Object)
                    {
                        obj = json as JsonObject;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetObject(JsonObject jsObj, string strKey)");
            }

            return obj;
        }

        /// <summary>
        /// 判断Json对象是不是Object
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strkey"></param>
        /// <returns></returns>
        public static bool IsObject(this JsonObject jsObj, string strkey)
        {
            // True only when the key exists and holds a JSON object; a null object or missing key
            // gives false.
            try
            {
                if (jsObj != null && jsObj.ContainsKey(strkey))
                {
                    var json = jsObj[strkey];
                    if (json != null && json.JsonTypeCode == JsonTypeCode.Object)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "IsObject(JsonObject jsObj, string strkey)");
            }

            return false;
        }

        /// <summary>
        /// 判断Json对象是不是String
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strkey"></param>
        /// <returns></returns>
        public static bool IsString(this JsonObject jsObj, string strkey)
        {
            // True only when the key exists and holds a JSON string; numbers or booleans stored as
            // values give false.
            try
            {
                if (jsObj != null && jsObj.ContainsKey(strkey))
                {
                    var json = jsObj[strkey];
                    if (json != null && json.JsonTypeCode == JsonTypeCode.String)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "IsObject(JsonObject jsObj, string strkey)");
            }

            return false;
        }

        /// <summary>
        /// 获取一个字符串，值为空，获取一个备用项
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <param name="strOptionalKey"></param>
        /// <param name="saveString"></param>
        /// <returns></returns>
        public static string GetString(this JsonObject jsObj, string strKey, string strOptionalKey, bool saveString = false)
        {
            string value = string.Empty;

            try
            {
                string newKey = strKey;

                // The optional key is used only when the main key is absent altogether; a main key
                // present with a JSON null yields "" without trying the fallback.
                if (jsObj != null && !jsObj.ContainsKey(strKey) && jsObj.ContainsKey(strOptionalKey))
                {
                    newKey = strOptionalKey;
                }
                if (jsObj != null && jsObj.ContainsKey(newKey))
                {
                    var json = jsObj[newKey];
                    // Strings give their raw value; non-string values are either serialised by
                    // JsonParser (saveString) or turned into text with ToString.
                    if (json.JsonTypeCode == JsonTypeCode.String)
                    {
                        value = (json as JsonString).Value;
                    }
                    else if (json.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (saveString)
                            value = JsonParser.SaveString(json);
                        else
                            value = json.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetString(JsonObject jsObj, string strKey, string strOptionalKey, bool saveString = false)");
            }

            return value;
        }

        /// <summary>
        /// 获取一个字符串
        /// </summary>
        /// <param name="jsObj"></param>
        /// <param name="strKey"></param>
        /// <param name="saveString"></param>
        /// <returns></returns>
        public static string GetString(this JsonObject jsObj, string strKey, bool saveString = false)
        {
            string value = string.Empty;

            try
            {
                if (jsObj != null && jsObj.ContainsKey(strKey))
                {
                    var json = jsObj[strKey];
                    // Same rules as the overload with a fallback key, without the fallback: null,
                    // missing or JSON-null values give "".
                    if (json.JsonTypeCode == JsonTypeCode.String)
                    {
                        value = (json as JsonString).Value;
                    }
                    else if (json.JsonTypeCode != JsonTypeCode.Null)
                    {
                        if (saveString)
                            value = JsonParser.SaveString(json);
                        else
                            value = json.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetString(JsonObject jsObj, string strKey, bool saveString)");
            }

            return value;
        }

        /// <summary>
        /// Object 装换为泛型对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objValue"></param>
        /// <returns></returns>
        public static T ToObject<T>(this object objValue)
        {
            T value = default(T);
            try
            {
                // A cast, not a conversion: unboxing needs the exact type, so a boxed int read as
                // long fails and yields 0, while a null object yields default(T).
                value = (T)objValue;
            }
            catch (Exception)
            {
                value = default(T);
            }
            return value;
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dbData"></param>
        /// <param name="defaltValue"></param>
        /// <returns></returns>
        public static T GetValue<T>(this object dbData, T defaltValue)
        {
            T value = defaltValue;
            try
            {
                // Null and DBNull both give the supplied default.
                if (dbData != null && !(dbData is DBNull))
                {
                    // Convert.ChangeType converts rather than casts, so a boxed int read as long,
                    // or "12" read as int, succeeds; a failure such as "abc" to int is silently
                    // ignored and the default is kept.
                    value = (T)Convert.ChangeType(dbData, typeof(T));
                }
                else
                    value = defaltValue;
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// 判断是否是相同或者子类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsEqualOrSubclassOf<T>(this Type type)
        {
            var refType = typeof(T);
            // IsSubclassOf ignores interfaces, so a type implementing an interface T gives false;
            // this overload is chosen only when the receiver's static type is Type.
            return type.Equals(refType) || type.IsSubclassOf(refType);
        }

        /// <summary>
        /// 判断一个类型是否相同或者子类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="typeObject"></param>
        /// <returns></returns>
        public static bool IsEqualOrSubclassOf<T>(this object typeObject)
        {
            // A null object gives false; DisposeEx uses this overload to detect NSImage instances.
            if(typeObject == null)
            {
                return false;
            }

            var refType = typeof(T);
            var objType = typeObject.GetType();
            // The runtime type is compared, so an object held through a base-class reference is
            // still tested by what it really is.
            return objType.Equals(refType) || objType.IsSubclassOf(refType);
        }

        /// <summary>
        /// int 字节数转化为bytes
        /// </summary>
        /// <param name="value"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] ToBytes(this int value, int length = 4)
        {
            // Writes the value big-endian with the low byte last: 258 with the default length 4
            // gives {0, 0, 1, 2}, and length 2 keeps only the lowest two bytes.
            var lnByte = new byte[length];
            for (int i = 0; i < length; i++)
            {
                lnByte[length - 1 - i] = (byte)((value >> (i * 8)) & 0xff);
            }
            return lnByte;
        }

        /// <summary>
        /// 泛型Json不能找到属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jobject"></param>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetValue<T>(this Newtonsoft.Json.Linq.JObject jobject, string name, T defaultValue)
        {
            // A null object or a missing property gives defaultValue; unlike the other JObject
            // GetValue, conversion errors are not caught here.
            if(jobject == null)
            {
               return defaultValue;
            }

            // Property looks the name up with an exact match, case included.
            if(jobject.Property(name) != null)
            {
                return jobject.Value<T>(name);
            }
            return defaultValue;
        }

        /// <summary>
        /// 转换为Json
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Newtonsoft.Json.Linq.JObject ToJObject(this string json)
        {
            Newtonsoft.Json.Linq.JObject obj = null;

            try
            {
                // DeserializeObject returns a JObject only for an object root; an array root makes
                // the cast throw, and any parse error is also caught, so both yield null; null
                // comes back for empty input as well.
                obj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Json To Other failed");
            }

            return obj;
        }

        /// <summary>
        /// 转换为数组
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Newtonsoft.Json.Linq.JArray ToJArray(this string json)
        {
            Newtonsoft.Json.Linq.JArray obj = null;

            try
            {
                // The mirror of ToJObject: an object root or invalid JSON is logged and gives
                // null.
                obj = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(json);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Json To Other failed");
            }

            return obj;
        }

        /// <summary>
        /// 常规字符串转换为NSString，避免空指针
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static NSString ToNSString(this string value)
        {
            // Null, "" and whitespace-only strings all give null instead of an NSString, because
            // IsNotEmpty trims first.
            if(value.IsNotEmpty())
            {
                return new NSString(value);
            }
            return null;
        }
    }
}
