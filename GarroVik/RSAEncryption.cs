using System;
using System.Security.Cryptography;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// RSA for the end-to-end key exchange. The private key stays in .NET XML form in the settings;
    /// the public key handed to the other side is the Base64 X.509 (SubjectPublicKeyInfo) form that
    /// Java reads. Data is encrypted with PKCS#1 v1.5 padding (Java's "RSA/ECB/PKCS1Padding") and
    /// travels as Base64.
    /// </summary>
    public static class RSAEncryption
    {
        const int _cntKeySize = 2048;

        public static string GenerateRSAKeys()
        {
            using (var rsa = RSA.Create(_cntKeySize))
            {
                return rsa.ToXmlString(true);
            }
        }

        public static string GetRSAPublicKey(string privateKeyXml)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(privateKeyXml);
                return Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
            }
        }

        /// <summary>
        /// The public key may be given in either form: .NET XML (begins with '&lt;') or Base64
        /// X.509.
        /// </summary>
        public static string EncryptRSAToJava(string publicKey, string content)
        {
            using (var rsa = RSA.Create())
            {
                if (publicKey.TrimStart().StartsWith("<"))
                {
                    rsa.FromXmlString(publicKey);
                }
                else
                {
                    rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                }
                var data = rsa.Encrypt(Encoding.UTF8.GetBytes(content), RSAEncryptionPadding.Pkcs1);
                return Convert.ToBase64String(data);
            }
        }

        public static string DecryptRSAFromJava(string privateKeyXml, string content)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(privateKeyXml);
                var data = rsa.Decrypt(Convert.FromBase64String(content), RSAEncryptionPadding.Pkcs1);
                return Encoding.UTF8.GetString(data);
            }
        }
    }
}
