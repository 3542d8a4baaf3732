/*
 * Turns a NameValueCollection into a URL-encoded query string. Each key and value is UTF-8 encoded
 * and escaped byte by byte, and the pairs are joined with separator strings taken from a lookup.
 * The whole string may then be encrypted for the target device. GetQueryBytes returns that result
 * as ASCII bytes.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using GarroVik;

namespace GarroVik.Web
{
    /// <summary>
    /// Url编码器
    /// </summary>
    internal class UrlEncoder
    {
        /// <summary>
        /// 将NameValueCollection对象转化为字符数组
        /// </summary>
        /// <param name="inputData">要转化的NameValueCollection对象</param>
        /// <param name="device">目标设备，启用端到端加密时对结果加密</param>
        /// <returns>转化结果</returns>
        public static byte[] GetQueryBytes(NameValueCollection inputData, AirDevice device = null)
        {
            return Encoding.ASCII.GetBytes(GetQueryString(inputData, device));
        }

        /// <summary>
        /// 讲NameValueCollection对象转化为字符串
        /// </summary>
        /// <param name="inputData">要转化的NameValueCollection对象</param>
        /// <param name="device">目标设备，启用端到端加密时对结果加密</param>
        /// <returns>转化结果</returns>
        public static string GetQueryString(NameValueCollection inputData, AirDevice device = null)
        {
            var joinString = string.Empty;
            var stringBuilder = new StringBuilder();
            // Encryption needs both a device and its EnableE2ee flag; a null device leaves the
            // string plain.
            bool isE2ee = device != null && device.EnableE2ee;

            // The indexer joins repeated values of a key with commas, which are then escaped as
            // %2c. A null value encodes to null and appends nothing, so only the key and its
            // separator remain.
            foreach (string key in inputData.AllKeys)
            {
                stringBuilder.Append(joinString);
                stringBuilder.Append(UrlEncode(key));
                stringBuilder.Append(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(158634));
                stringBuilder.Append(UrlEncode(inputData[key]));

                // The join string stays empty for the first pair and is set afterwards, so no
                // separator comes before the first key.
                joinString = uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(88516);
            }

            var queryString = stringBuilder.ToString();
            if (isE2ee)
            {
                // Encryption is applied to the finished, already escaped string, not to each pair.
                queryString = AirHelper.GetE2eeEncryptString(device, queryString);
            }

            return queryString;
        }

        private static byte[] UrlEncodeBytes(byte[] bytes, int offset, int count, bool alwaysCreateNewArray)
        {
            // The first pass only counts bytes, so the output array can be sized exactly before it
            // is filled.
            var spaceCount = 0;
            var unsafeCount = 0;
            for (var i = 0; i < count; i++)
            {
                var ch = (char) bytes[offset + i];
                if (ch == ' ')
                {
                    spaceCount++;
                }
                else if (!IsSafe(ch))
                {
                    unsafeCount++;
                }
            }
            // When nothing needs escaping, the input array itself is returned rather than a copy.
            if (!alwaysCreateNewArray && spaceCount == 0 && unsafeCount == 0)
            {
                return bytes;
            }
            // Spaces stay one byte as '+', while each other unsafe byte grows to three. For "a
            // b/", count 4 with one unsafe byte gives 6 bytes: "a+b%2f".
            var array = new byte[count + unsafeCount * 2];
            var position = 0;
            for (var j = 0; j < count; j++)
            {
                var current = bytes[offset + j];
                var ch = (char) current;
                // A space is not in the safe set, so it always reaches the next branch.
                if (IsSafe(ch))
                {
                    array[position++] = current;
                }
                else if (ch == ' ')
                {
                    array[position++] = Convert.ToByte('+');
                }
                else
                {
                    array[position++] = Convert.ToByte('%');
                    // High nibble first, then low: byte 0xE4 becomes "%e4".
                    array[position++] = Convert.ToByte(IntToHex(current >> 4 & 15));
                    array[position++] = Convert.ToByte(IntToHex(current & 15));
                }
            }
            return array;
        }

        private static byte[] UrlEncodeToBytes(string text, Encoding encoding)
        {
            if (text == null)
            {
                return null;
            }
            var bytes = encoding.GetBytes(text);
            return UrlEncodeBytes(bytes, 0, bytes.Length, false);
        }

        /// <summary>
        /// 编码UTF8字符串
        /// </summary>
        public static string UrlEncode(string text)
        {
            if (text == null)
            {
                return null;
            }
            return UrlEncode(text, Encoding.UTF8);
        }

        private static string UrlEncode(string text, Encoding encoding)
        {
            if (text == null)
            {
                return null;
            }
            // The output holds only ASCII bytes, either safe characters or escapes, so ASCII
            // decoding loses nothing.
            return Encoding.ASCII.GetString(UrlEncodeToBytes(text, encoding));
        }

        private static char IntToHex(int value)
        {
            if (value <= 9)
            {
                // 48 is '0' and 97 is 'a', so hex digits are lowercase: 11 maps to 'b'.
                return (char) (value + 48);
            }
            return (char) (value - 10 + 97);
        }

        private static bool IsSafe(char ch)
        {
            // Only ASCII letters, digits and _-!.~'()* pass. Every other byte, including each byte
            // of a multi-byte UTF-8 character, is escaped.
            return (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '_' || ch == '-' || ch == '!' || ch == '.' || ch == '~' || ch == '\'' || ch == '(' || ch == ')' || ch == '*';
        }
    }
}
