using System;
using System.Security.Cryptography;
using System.Text;
using GarroVik;
using Newtonsoft.Json.Linq;
using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The encrypted payloads the program sends and reads: cloud requests and push bodies (DES, hex),
    /// end-to-end push bodies (RSA + AES), and device content (DES with the device key, AES with its
    /// E2EE key).
    /// </summary>
    public class CryptoTests
    {
        const string Body = "{\"type\":\"comm\",\"event\":\"ime_show\",\"data\":{\"text\":\"héllo \\\"wörld\\\"\"}}";

        /// <summary>
        /// A push body sent end to end (AirSocket.sendToPubBodyEncry, etype "2") to a device whose
        /// public key is ours comes back whole through the receiver's path (AirSocket.doDecryptBody).
        /// </summary>
        [Fact]
        public void EndToEndPushBodyIsReadBackByTheReceiver()
        {
            var encryption = AirEncryption.ShareInstance;
            Assert.True(AirConfig.Shares.IsEncryptionMode);
            Assert.Equal(encryption.PublicKey, AirConfig.Shares.PublicKey);

            var dictMsg = new JObject();
            dictMsg["body"] = encryption.EncryptData(Body, encryption.PublicKey);
            dictMsg["etype"] = "2";
            dictMsg["pkey"] = Common.GetHashString(encryption.PublicKey);

            var received = JsonParser.ParseString(dictMsg.ToString());
            Assert.Equal(2, received.GetInt("etype"));
            Assert.Equal(encryption.PublicKeyMd5, received.GetString("pkey"));
            var text = encryption.DecrpytData(received.GetString("body"), out bool decrypted);

            Assert.True(decrypted);
            Assert.Equal(Body, text);
            var body = JsonParser.ParseString(text);
            Assert.Equal("ime_show", body.GetString("event"));
            Assert.Equal("héllo \"wörld\"", body.GetObject("data").GetString("text"));
        }

        public static TheoryData<string, bool> UnreadableEndToEndBodies()
        {
            using (var other = RSA.Create(2048))
            {
                var otherKey = Convert.ToBase64String(other.ExportSubjectPublicKeyInfo());
                return new TheoryData<string, bool>
                {
                    // Encrypted for another device's key: RSA fails, the failure is reported.
                    { AirEncryption.ShareInstance.EncryptData(Body, otherKey), false },
                    // Not the packed form at all.
                    { "this is not an encrypted body at all", false },
                    // Too short to hold the two lengths: passed on as it is.
                    { "", true },
                };
            }
        }

        /// <summary>
        /// A body that cannot be decrypted is handed back unchanged, and the flag the receiver counts
        /// in its push statistics tells a failure.
        /// </summary>
        [Theory]
        [MemberData(nameof(UnreadableEndToEndBodies))]
        public void EndToEndBodyThatCannotBeReadIsHandedBackAsItIs(string data, bool expectedFlag)
        {
            var text = AirEncryption.ShareInstance.DecrpytData(data, out bool decrypted);

            Assert.Equal(data, text);
            Assert.Equal(expectedFlag, decrypted);
            Assert.Null(JsonParser.ParseString(text));
        }

        /// <summary>
        /// DES payloads as hex: the cloud's "q=" requests and replies (default key), push bodies of
        /// etype 1, share and remote-support messages (the personal key) and the device pipe's text
        /// (Live_DES_KEY, passed as a string).
        /// </summary>
        [Theory]
        [InlineData("default")]
        [InlineData("persion")]
        [InlineData("live")]
        public void DesPayloadComesBackWithTheSameKey(string key)
        {
            string encrypted, decrypted;
            bool ok = true;
            switch (key)
            {
                case "default":
                    encrypted = AirHelper.GetEncryptString(Body);
                    decrypted = AirHelper.GetDecryptString(encrypted, out ok);
                    break;
                case "persion":
                    encrypted = AirHelper.GetEncryptString(Body, Common.Get_Persion_Key);
                    decrypted = AirHelper.GetDecryptString(encrypted, out ok, Common.Get_Persion_Key);
                    break;
                default:
                    encrypted = AirHelper.GetEncryptString(Body, Common.Live_DES_KEY);
                    decrypted = AirHelper.GetDecryptString(encrypted, Common.Live_DES_KEY);
                    break;
            }

            Assert.Matches("^[0-9a-fA-F]+$", encrypted);
            Assert.NotEqual(Body, encrypted);
            Assert.True(ok);
            Assert.Equal(Body, decrypted);
        }

        /// <summary>
        /// A reply that is not hex, was made with another key, or is empty is handed back unchanged
        /// and reported as not decrypted (callers then fail to read its "code").
        /// </summary>
        [Theory]
        [InlineData("not hex at all")]
        [InlineData("other key")]
        [InlineData("")]
        public void DesPayloadThatCannotBeReadIsHandedBackAsItIs(string reply)
        {
            if (reply == "other key")
            {
                reply = AirHelper.GetEncryptString("{\"code\":1}", Common.Live_DES_KEY);
            }

            var text = AirHelper.GetDecryptString(reply, out bool ok);

            Assert.False(ok);
            Assert.Equal(reply, text);
            Assert.False(JSonHelper.IsStatSuccess(text));
        }

        static AirDevice device(string encryption)
        {
            var dev = new AirDevice("dev-" + encryption);
            switch (encryption)
            {
                case "des":
                    dev.EnKey = "Ab3dEf7h";
                    dev.AppVersion = "30100";
                    break;
                case "des-token":
                    dev.EnKey = "0123456789abcdef0123";
                    dev.AppVersion = "30200";
                    dev.Token7bb = "tok-7bb";
                    break;
                case "aes":
                    dev.EnKey = "Ab3dEf7h";
                    dev.ASKey = "0123456789abcdef";
                    dev.EnableE2ee = true;
                    break;
            }
            return dev;
        }

        /// <summary>
        /// Content from a device (JSonHelper.GetJsonContent) is read in the form the device's keys
        /// call for: plain Base64 of URL-encoded text without a key, DES under the device key (or the
        /// key mixed with the 7bb token from app version 30200 on), AES under the E2EE key.
        /// </summary>
        [Theory]
        [InlineData("none")]
        [InlineData("des")]
        [InlineData("des-token")]
        [InlineData("aes")]
        public void DeviceContentIsReadByItsEncryption(string encryption)
        {
            var dev = device(encryption);
            string content;
            var reply = new JsonObject();
            switch (encryption)
            {
                case "none":
                    content = Convert.ToBase64String(Encoding.UTF8.GetBytes(WebHelper.Shares.UrlEncode(Body)));
                    break;
                case "aes":
                    content = WebHelper.Shares.UrlDecode(AirHelper.GetE2eeEncryptString(dev, Body));
                    reply.Add("etype", (long)AirEncryptType.AES);
                    break;
                default:
                    content = AirHelper.GetEncryptString(Body, dev);
                    Assert.Equal(Body, AirHelper.GetDecryptString(content, dev));
                    break;
            }
            Assert.NotEqual(Body, content);
            reply.Add("content", content);

            Assert.Equal(Body, JSonHelper.GetJsonContent(reply.ToSaveString(), dev));
        }

        /// <summary>
        /// Content that cannot be read (another key, or a reply that is not JSON) is handed back as
        /// it came, still encrypted.
        /// </summary>
        [Theory]
        [InlineData("des")]
        [InlineData("aes")]
        [InlineData("not json")]
        public void DeviceContentThatCannotBeReadIsHandedBackAsItIs(string encryption)
        {
            var sender = device(encryption == "not json" ? "des" : encryption);
            var receiver = device(encryption == "not json" ? "des" : encryption);
            receiver.EnKey = "Zz9yXw8v";
            receiver.ASKey = "fedcba9876543210";
            var reply = new JsonObject();
            string content;
            if (encryption == "aes")
            {
                content = WebHelper.Shares.UrlDecode(AirHelper.GetE2eeEncryptString(sender, Body));
                reply.Add("etype", (long)AirEncryptType.AES);
            }
            else
            {
                content = AirHelper.GetEncryptString(Body, sender);
            }
            reply.Add("content", content);
            var text = encryption == "not json" ? "{\"content\": " + content : reply.ToSaveString();

            var result = JSonHelper.GetJsonContent(text, receiver);

            Assert.Equal(encryption == "not json" ? text : content, result);
        }
    }
}
