/*
 * Provides one shared encryption helper that combines RSA and AES. On first use it loads an RSA
 * key pair from AirConfig.Shares, or generates and saves a new pair if either half is empty, and
 * records in the config whether encryption mode is available. EncryptData encrypts content with a
 * fresh random AES password, RSA-encrypts that password with the receiver's public key, and packs
 * both ciphertexts behind a 16-character length header. DecrpytData unpacks the same layout and
 * decrypts with this instance's private key. The JSON helpers wrap that string in an object whose
 * "class" field marks it as encrypted, or unwrap such an object.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SeldeVia;

namespace GarroVik
{
    public class AirEncryption
    {
        private string mPrivateKey;
        private string mPublicKey;
        private string mPublicKeyMd5;
        /// <summary>
        /// True only when the constructor generated and saved a new key pair; stays false when both
        /// stored keys were present.
        /// </summary>
        private bool mIsUpdateKey;

        public string PublicKey
        {
            get
            {
                return mPublicKey;
            }
        }

        public string PublicKeyMd5
        {
            get
            {
                return mPublicKeyMd5;
            }
        }

        public bool IsUpdateKey
        {
            get
            {
                return mIsUpdateKey;
            }
        }

        private static AirEncryption mShareInstance = null;
        private static object SyncObject = new object();

        public static AirEncryption ShareInstance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the first test from each
                // creating an instance.
                if (mShareInstance == null)
                {
                    lock (SyncObject)
                    {
                        if (mShareInstance == null)
                        {
                            mShareInstance = new AirEncryption();
                        }
                    }
                }
                return mShareInstance;
            }
        }

        private AirEncryption()
        {
            mPrivateKey = "";
            mPublicKey = "";
            mPublicKeyMd5 = "";
            try
            {
                mPrivateKey = AirConfig.Shares.PrivateKey;
                mPublicKey = AirConfig.Shares.PublicKey;

                // If either stored key is empty, both are replaced: a new private key is
                // generated, the public key is derived from it, and both are written back to the
                // config.
                if (mPublicKey.Length==0 || mPrivateKey.Length==0)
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
            catch (Exception ex)
            {
                // Any exception while loading, generating or hashing turns encryption mode off;
                // the key fields keep whatever was assigned before the failure, starting from
                // empty strings.
                AirConfig.Shares.IsEncryptionMode = false;
                Log.Warning(ex, "");
            }
		}


		public string EncryptData(string content, string publicKeyXml)
		{
			string returnValue = "";

			try
			{
                // Eight random bytes become a 16-character lowercase hex password, e.g. bytes 0A
                // 1B ... give "0a1b..."; the dashes that BitConverter.ToString inserts are
                // removed.
                byte[] passwordBytes = new byte[8];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(passwordBytes);
                }
                string aesEncryptedPassword = BitConverter.ToString(passwordBytes).Replace("-", "").ToLowerInvariant();
                AESHelper aesHelper = new AESHelper(aesEncryptedPassword, Common.AES_KEY);

				string encryptedData = aesHelper.Encrypto(content);
                string encryptedPassword = RSAEncryption.EncryptRSAToJava(publicKeyXml, aesEncryptedPassword);

                // Each length is a 4-byte int in Base64, which is always 8 characters, so the
                // header is 16 characters with the AES length first. Example: a 172-character RSA
                // part and a 44-character AES part give b64(44) + b64(172) + password + data, 232
                // characters in all.
                string lenRSA = Convert.ToBase64String(BitConverter.GetBytes(encryptedPassword.Length));
                string lenAES = Convert.ToBase64String(BitConverter.GetBytes(encryptedData.Length));
                returnValue = lenAES + lenRSA + encryptedPassword + encryptedData;
			}
			catch (Exception ex)
			{
                // On any exception the result is an empty string, not the plain content.
                Log.Warning(ex, "");
			}

			return returnValue;
		}

        public string DecrpytData(string data)
        {
            bool blnResult = true;
            // Drops the success flag; on failure the caller gets the input string back unchanged.
            return DecrpytData(data, out blnResult);
        }

        public string DecrpytData(string data, out bool blnResult)
        {
            string dataString = data;
            blnResult = true;
            try
            {
                // Strings of 16 characters or fewer are returned unchanged, with success still
                // true.
                if (data.Length > 16)
                {
                    string lenAESString = data.Substring(0, 8);
                    int lenRSA = BitConverter.ToInt32(Convert.FromBase64String(data.Substring(8, 8)), 0);
                    int lenAES = BitConverter.ToInt32(Convert.FromBase64String(lenAESString), 0);
                    // The RSA part starts right after the header and the AES part follows it,
                    // matching the order EncryptData writes them; the private key loaded in the
                    // constructor recovers the AES password.
                    string encryptedPassword = data.Substring(16, lenRSA);
                    string encryptedData = data.Substring(16 + lenRSA, lenAES);
                    AESHelper aesHelper = new AESHelper(RSAEncryption.DecryptRSAFromJava(mPrivateKey, encryptedPassword), Common.AES_KEY);
                    dataString = aesHelper.Decrypto(encryptedData);
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading the header, slicing or decrypting lands here: the
                // original string is returned and the flag is false.
                Log.Warning(ex, "");
                blnResult = false;
            }
            return dataString;
        }

        public string MakeEncrpytDataJson(string content, string publicKeyXml, string publickeyMd5)
		{
            // If EncryptData fails, "data" holds an empty string while "class" still marks the
            // object as encrypted.
            return JsonParser.SaveString(new JsonObject()
		    {
				{"class", "1"}, // 1 is encrypted
                {"key", publickeyMd5},
				{"data", EncryptData(content,publicKeyXml)}
			});
		}

		/// <summary>
		/// Returns the input object unless it has class 1 and its "data" decrypts; then the
		/// decrypted text is parsed and returned, which is null if it parses to something other
		/// than a JSON object.
		/// </summary>
		public JsonObject Try2DecodeData(JsonObject dict)
		{
			JsonObject returnJObject = dict;
            if (dict != null)
            {
                if (dict.ContainsKey("class"))
                {
                    try
                    {
                        if (dict.ContainsKey("class") && dict["class"] as JsonNumber == 1)
                        {
                            string encodedData = dict["data"].ToString();

                            bool blnDecrypted;
                            encodedData = DecrpytData(encodedData, out blnDecrypted);
                            if (blnDecrypted)
                            {
                                returnJObject = JsonParser.ParseJson(encodedData) as JsonObject;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "");
                    }
                }
            }

			return returnJObject;
		}
	}
}
