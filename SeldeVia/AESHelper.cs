using System;
using System.Security.Cryptography;
using System.Text;
using Serilog;

namespace SeldeVia
{
    /// <summary>
    /// AES in CBC mode with PKCS7 padding; the cipher text travels as Base64. The key is the text of
    /// the key string (16, 24 or 32 bytes; any other length is padded with spaces or cut to 16),
    /// the IV the iv string padded or cut to 16 bytes in the same way.
    /// </summary>
    public class AESHelper
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public AESHelper(string key, string iv)
        {
            _key = fit(key, true);
            _iv = fit(iv, false);
        }

        /// <summary>
        /// Gives string.Empty when the text cannot be encrypted.
        /// </summary>
        public string Encrypto(string text)
        {
            try
            {
                using (var aes = create())
                {
                    var data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    return Convert.ToBase64String(aes.EncryptCbc(data, _iv, PaddingMode.PKCS7));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AESHelper.Encrypto");
                return string.Empty;
            }
        }

        /// <summary>
        /// Gives the text back unchanged when it cannot be decrypted; callers compare the two to
        /// see a failure.
        /// </summary>
        public string Decrypto(string text)
        {
            try
            {
                using (var aes = create())
                {
                    var data = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(aes.DecryptCbc(data, _iv, PaddingMode.PKCS7));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AESHelper.Decrypto");
                return text;
            }
        }

        private Aes create()
        {
            var aes = Aes.Create();
            aes.Key = _key;
            return aes;
        }

        private static byte[] fit(string text, bool anyKeySize)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            if (anyKeySize && bytes.Length is 16 or 24 or 32)
            {
                return bytes;
            }
            var result = new byte[16];
            Array.Fill(result, (byte)' ');
            Array.Copy(bytes, result, Math.Min(bytes.Length, 16));
            return result;
        }
    }
}
