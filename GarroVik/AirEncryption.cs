/*
 * Provides one shared hybrid encryption helper. Outgoing content is AES-encrypted with a fresh
 * random password, and that password is RSA-encrypted with the receiver's public key. Incoming
 * payloads are unpacked with this instance's stored private key. The constructor loads the RSA
 * pair from AirConfig.Shares, or generates and saves a new one, and then sets encryption mode on
 * or off. EncryptData and DecrpytData share one length-prefixed string layout; MakeEncrpytDataJson
 * wraps outgoing data in a JSON envelope and Try2DecodeData unwraps incoming envelopes, leaving
 * anything else untouched.
 */
using SeldeVia;

namespace GarroVik
{
    public class AirEncryption
    {
        public string PublicKey
        {
            get { return mPublicKey; }
        }

        public string PublicKeyMd5
        {
            get { return mPublicKeyMd5; }
        }

        private bool mIsUpdateKey;
        /// <summary>
        /// True only when the constructor generated and saved a new key pair because one of the
        /// stored keys was empty.
        /// </summary>
        public bool IsUpdateKey
        {
            get { return mIsUpdateKey; }
        }

        private static AirEncryption mInstance = null;
        private static readonly object locker = new object();
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both passed the first test from each building an
        /// instance and each possibly generating and saving keys.
        /// </summary>
        public static AirEncryption ShareInstance
        {
            get
            {
                if (mInstance == null)
                {
                    lock (locker)
                    {
                        if (mInstance == null)
                        {
                            mInstance = new AirEncryption();
                        }
                    }
                }
                return mInstance;
            }
        }

        string mPrivateKey = "";
        string mPublicKey = "";
        string mPublicKeyMd5 = "";

        private AirEncryption()
        {
            try
            {
                mPrivateKey = AirConfig.Shares.PrivateKey;
                mPublicKey = AirConfig.Shares.PublicKey;

                // If either stored key is empty, both are replaced: a new private key is
                // generated, the public key is derived from it, and both are written back to
                // AirConfig.Shares, so the saved pair matches after this branch.
                if (mPublicKey.Length == 0 || mPrivateKey.Length == 0)
                {
                    mPrivateKey = RSAEncryption.GenerateRSAKeys();
                    AirConfig.Shares.PrivateKey = mPrivateKey;
                    mPublicKey = RSAEncryption.GetRSAPublicKey(mPrivateKey);
                    AirConfig.Shares.PublicKey = mPublicKey;
                    mIsUpdateKey = true;
                }

                mPublicKeyMd5 = Common.GetHashString(mPublicKey);
                AirConfig.Shares.IsEncryptionMode = true;
            }
            catch (System.Exception ex)
            {
                // Any failure while loading, generating or hashing keys turns encryption mode off;
                // the key fields keep whatever was assigned before the throw.
                AirConfig.Shares.IsEncryptionMode = false;
                Log.Warning(ex, "AirEncryption", new object[0]);
            }
        }

        /// <summary>
        /// Output is one string: 8 Base64 characters for the encrypted content length, 8 for the
        /// encrypted password length, then the encrypted password, then the encrypted content. Each
        /// length is a 4-byte Int32 from BitConverter, and 4 bytes always encode to 8 Base64
        /// characters. Returns an empty string on any failure.
        /// </summary>
        public string EncryptData(string content, string publicKeyXml)
        {
            string result = "";
            try
            {
                byte[] randomBytes = new byte[8];
                using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // The 8 random bytes become a 16-character lowercase hex string with the dashes
                // removed; this text, not the raw bytes, is both the AES password and what the RSA
                // step encrypts.
                string passwordContent = System.BitConverter.ToString(randomBytes).Replace("-", "").ToLowerInvariant();
                string enData = new AESHelper(passwordContent, Common.AES_KEY).Encrypto(content);
                string enPassWord = RSAEncryption.EncryptRSAToJava(publicKeyXml, passwordContent);

                string lengthPassWord = System.Convert.ToBase64String(System.BitConverter.GetBytes(enPassWord.Length));
                result = System.Convert.ToBase64String(System.BitConverter.GetBytes(enData.Length)) + lengthPassWord + enPassWord + enData;
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "AirEncryption.EncryptData", new object[0]);
            }

            return result;
        }

        public string DecrpytData(string data)
        {
            bool blnResult = true;
            return DecrpytData(data, out blnResult);
        }

        /// <summary>
        /// Reverses EncryptData's layout using this instance's private key. Input of 16 characters
        /// or fewer is returned unchanged with blnResult true; on any failure (bad Base64, lengths
        /// running past the end, decryption errors) the original input is returned and blnResult is
        /// false.
        /// </summary>
        public string DecrpytData(string data, out bool blnResult)
        {
            string result = data;
            blnResult = true;
            try
            {
                if (data.Length > 16)
                {
                    // The first 8-character block holds the encrypted content length and the
                    // second the encrypted key length, in the order EncryptData writes them; the
                    // key starts at offset 16 and the content follows right after it.
                    string strEnPWLength = data.Substring(0, 8);
                    int keyLength = System.BitConverter.ToInt32(System.Convert.FromBase64String(data.Substring(8, 8)), 0);
                    int encryptLength = System.BitConverter.ToInt32(System.Convert.FromBase64String(strEnPWLength), 0);

                    string enKey = data.Substring(16, keyLength);
                    string enContent = data.Substring(16 + keyLength, encryptLength);
                    result = new AESHelper(RSAEncryption.DecryptRSAFromJava(mPrivateKey, enKey), Common.AES_KEY).Decrypto(enContent);
                }

            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "AirEncryption.DecrpytData", new object[0]);
                blnResult = false;
            }

            return result;
        }

        /// <summary>
        /// Builds the envelope with etype "1", the given key hash under pkey and EncryptData's
        /// output under d; if encryption fails, d holds an empty string.
        /// </summary>
        public string MakeEncrpytDataJson(string content, string publicKeyXml, string publickeyMd5)
        {
            JsonObject jsonDict = new JsonObject();
            jsonDict.Add("etype", "1");
            jsonDict.Add("pkey", publickeyMd5);
            jsonDict.Add("d", EncryptData(content, publicKeyXml));
            return JsonParser.SaveString(jsonDict);
        }

        /// <summary>
        /// Returns the input object unchanged unless its etype entry compares equal to JsonNumber 1
        /// and its d entry, longer than 16 characters, decrypts successfully; only then is the
        /// decrypted text parsed. Errors are logged and also leave the input unchanged.
        /// </summary>
        public JsonObject Try2DecodeData(JsonObject dict)
        {
            JsonObject jsonObject = dict;
            if (dict != null && dict.ContainsKey("etype"))
            {
                try
                {
                    if (dict.ContainsKey("etype") && dict["etype"] as JsonNumber == (JsonNumber)1)
                    {
                        string encryptContent = dict["d"].ToString();
                        bool blnDecrypted;
                        string decryptContent = DecrpytData(encryptContent, out blnDecrypted);
                        if (blnDecrypted && encryptContent.Length > 16)
                        {
                            // If the parsed value is not a JsonObject, the as cast makes the
                            // return value null rather than the original dict.
                            jsonObject = JsonParser.ParseJson(decryptContent) as JsonObject;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Warning(ex, "AirEncryption.Try2DecodeData", new object[0]);
                }
            }

            return jsonObject;
        }
    }
}
