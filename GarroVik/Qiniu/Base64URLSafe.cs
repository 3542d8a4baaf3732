/*
 * Encodes text (as UTF-8) or a byte array to Base64 and swaps '+' for '-' and '/' for '_' for use
 * in URLs, keeping the '=' padding. Null or empty input returns an empty string.
 */
using System;
using System.Text;

namespace GarroVik.Qiniu
{
    public static class Base64URLSafe
    {
        public static string Encode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).Replace('+', '-').Replace('/', '_');
        }

        public static string ToBase64URLSafe(string str)
        {
            return Base64URLSafe.Encode(str);
        }
        public static string Encode(byte[] bs)
        {
            if (bs == null || (bs.Length == 0))
            {
                return "";
            }
            return Convert.ToBase64String(bs).Replace('+', '-').Replace('/', '_');
        }
    }
}
