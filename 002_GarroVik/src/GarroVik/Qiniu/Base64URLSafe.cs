/*
 * Turns text (as UTF-8) or raw bytes into Base64 with '+' and '/' swapped for '-' and '_'. The '='
 * padding is kept, and null or empty input gives an empty string.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace GarroVik.Qiniu
{
	public static class Base64URLSafe
	{
		public static string Encode(string text)
		{
			if (string.IsNullOrEmpty (text))
				return "";
			var ba = Convert.ToBase64String (Encoding.UTF8.GetBytes (text));
			return ba.Replace ('+', '-').Replace ('/', '_');
		}

		public static string ToBase64URLSafe(string str)
		{
			return Encode (str);
		}
			
		public static string Encode(byte[] bs)
		{
			if (bs == null || bs.Length == 0) return "";
			string s = Convert.ToBase64String (bs);
			return s.Replace ('+', '-').Replace ('/', '_');
		}
	}
}
