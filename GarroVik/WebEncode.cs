/*
 * Turns a NameValueCollection into key=value pairs joined by '&'. Each key and value is
 * URL-encoded from its UTF-8 bytes. If the device has end-to-end encryption enabled, the whole
 * string is then replaced with its encrypted form. ASCII letters, digits and -_.'*!() are kept as
 * is. Spaces become '+', and every other byte becomes %xx in lowercase hex.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using SeldeVia;

namespace GarroVik
{
    internal class WebEncode
    {
        public static byte[] CollectionToBytes(System.Collections.Specialized.NameValueCollection dict, AirDevice dev = null)
        {
            // Converted as ASCII; without encryption the encoded text contains only ASCII
            // characters.
            return System.Text.Encoding.ASCII.GetBytes(CollectionToString(dict, dev));
        }

        public static string CollectionToString(System.Collections.Specialized.NameValueCollection dict, AirDevice dev = null)
        {
            string param = string.Empty;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Encryption applies only when a device is passed and has EnableE2ee set.
            bool isEnableE2ee = dev != null && dev.EnableE2ee;
            foreach (string key in dict.AllKeys)
            {
                // param is empty for the first pair and "&" afterwards, so there is no leading
                // separator. Example: {a:"x y", b:"1"} gives "a=x+y&b=1".
                sb.Append(param);
                sb.Append(UrlEncode(key));
                sb.Append("=");
                // A key with several values returns them comma-joined, and the comma is encoded.
                // Example: values 1 and 2 give "1%2c2". A null value appends nothing, leaving
                // "k=".
                sb.Append(UrlEncode(dict[key]));
                param = "&";
            }
            var str = sb.ToString();
            if(isEnableE2ee){
                str = AirHelper.GetE2eeEncryptString(dev, str);
            }
            return str;
        }

        /// <summary>
        /// Uses two passes: one counts bytes to size the buffer, one fills it. Each unsafe byte
        /// grows from one to three characters, and a space stays one ('+'). Example: "a b/" has 4
        /// bytes, one space and one unsafe '/', so 4 + 1×2 = 6 bytes: "a+b%2f".
        /// </summary>
        private static byte[] UrlEncodeBytesToBytesInternal(byte[] arrData, int offset, int count, bool alwaysCreateReturnValue)
        {
            int cSpaces = 0;
            int unsafeChars = 0;
            for (int i = 0; i < count; ++i)
            {
                // Bytes 0x80 and above become chars past 'z', so they count as unsafe. Each UTF-8
                // byte of a non-ASCII character gets its own escape, e.g. "é" gives "%c3%a9".
                char ch = (char)arrData[offset + i];
                if (ch == ' ') ++cSpaces;
                else if (!IsSafe(ch)) ++unsafeChars;
            }

            // With nothing to encode, the input array itself is returned, not a copy, and offset
            // and count are ignored. Callers here pass the whole array.
            if (!alwaysCreateReturnValue && cSpaces == 0 && unsafeChars == 0)
                return arrData;

            var bytes = new byte[count + unsafeChars * 2];
            int pos = 0;
            for (int i = 0; i < count; ++i)
            {
                byte b = arrData[offset + i];
                char ch = (char)b;

                // A space is not in the safe set, so it falls through to the '+' branch.
                if (IsSafe(ch))
                {
                    bytes[pos++] = b;
                }
                else if (ch == ' ')
                {
                    bytes[pos++] = (byte)'+';
                }
                else
                {
                    bytes[pos++] = (byte)'%';
                    bytes[pos++] = (byte)IntToHex((b >> 4) & 0xf);
                    bytes[pos++] = (byte)IntToHex(b & 0x0f);
                }
            }

            return bytes;
        }


        private static byte[] UrlEncodeToBytes(string str, System.Text.Encoding e)
        {
            if (str == null)
                return null;

            var bytes = e.GetBytes(str);
            return UrlEncodeBytesToBytesInternal(bytes, 0, bytes.Length, false);
        }

        public static string UrlEncode(string str)
        {
            if (str == null)
                return null;

            return UrlEncode(str, System.Text.Encoding.UTF8);
        }
        private static string UrlEncode(string str, System.Text.Encoding e)
        {
            if (str == null) 
                return null;

            return System.Text.Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }


        /// <summary>
        /// n is a 4-bit value from 0 to 15. Values 10 to 15 map to lowercase 'a' to 'f', e.g. 0x2f
        /// gives '2' and 'f'.
        /// </summary>
        private static char IntToHex(int n)
        {
            if (n <= 9)
                return (char)(n + (int)'0');
            else
                return (char)(n - 10 + (int)'a');
        }

        /// <summary>
        /// Safe characters pass through unescaped; everything else, including space, is handled by
        /// the caller.
        /// </summary>
        private static bool IsSafe(char ch)
        {
            if (ch >= 'a' && ch <= 'z' ||
                ch >= 'A' && ch <= 'Z' ||
                ch >= '0' && ch <= '9')
                return true;

            switch (ch)
            {
                case '-':
                case '_':
                case '.':
                case '\'':
                case '*':
                case '!':
                case '(':
                case ')':
                    {
                        return true;
                    }
            }

            return false;
        }
    }
}
