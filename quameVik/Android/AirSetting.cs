/*
 * Supplies static application settings: a device-type code chosen by product edition, an identity
 * and key pair kept in the Mirror section of the config INI file, and service addresses chosen by
 * IsTestMode and edition. The key pair is DES-encrypted on write and decrypted on read, with
 * mEncryptKey passed as both key and IV, so the INI file holds only ciphertext. Each address has a
 * fixed test host used in test mode. Otherwise it comes from a TiQNarfireE call or a fixed
 * production string.
 */
using System;
using quameVik.Device.Android;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class AirSetting
    {
        /// <summary>
        /// PrivateKey and PublicKey pass this value as both DES key and IV. Values already stored
        /// in the INI file no longer decrypt to their original text if it is changed.
        /// </summary>
        static public string mEncryptKey = "{00000000-0000-0000-0000-000000000000}";

        public static bool InChina
        {
            get
            {
                return GarroVik.AirSetting.InChina;
            }
        }

        static public string PC_DEVICE_TYPE
        {
            get
            {
                // Cast is checked before Business, so a build where both flags hold reports
                // CastMac. With neither flag set it stays Mac.
                skDeviceType PC_DEVICE_TYPE = skDeviceType.Mac;
                if (Folder.IsGarroVikCast)
                    PC_DEVICE_TYPE = skDeviceType.CastMac;
                else if (Folder.IsGarroVikBusiness)
                    PC_DEVICE_TYPE = skDeviceType.BIZ_Mac;
                // The enum's numeric value is returned as decimal text, not its name.
                return ((int)PC_DEVICE_TYPE).ToString();
            }
        }

        public static string UniqueID
        {
            get
            {
                string id = IniClass.GetIniSectionKey("Mirror", "UniqueID", Folder.ConfigIniFile);
                // A missing or empty entry yields a new 32-hex-digit GUID (format "N", no
                // hyphens). It is not written back, so each read returns a different value until
                // one is stored through the setter.
                if (string.IsNullOrEmpty(id))
                    id = Guid.NewGuid().ToString("N");
                return id;
            }
            set
            {
                IniClass.SetIniSectionKey("Mirror", "UniqueID", value.ToString(), Folder.ConfigIniFile);
            }
        }

        public static string PrivateKey
        {
            get
            {
                string key = IniClass.GetIniSectionKey("Mirror", "PrivateKey", Folder.ConfigIniFile);
                // Empty or missing entries are returned as read, without any attempt to decrypt
                // them.
                if (!string.IsNullOrEmpty(key))
                    key = Common.DecryptDES(key, mEncryptKey, mEncryptKey);
                return key;
            }
            set
            {
                // The value is encrypted before it is stored, so the INI holds only the ciphertext
                // that the getter reverses.
                IniClass.SetIniSectionKey("Mirror", "PrivateKey", Common.EncryptDES(value, mEncryptKey, mEncryptKey), Folder.ConfigIniFile);
            }
        }

        public static string PublicKey
        {
            get
            {
                string key = IniClass.GetIniSectionKey("Mirror", "PublicKey", Folder.ConfigIniFile);
                if (!string.IsNullOrEmpty(key))
                    key = Common.DecryptDES(key, mEncryptKey, mEncryptKey);
                return key;
            }
            set
            {
                IniClass.SetIniSectionKey("Mirror", "PublicKey", Common.EncryptDES(value, mEncryptKey, mEncryptKey), Folder.ConfigIniFile);
            }
        }

        public static bool IsTestMode
        {
            get
            {
                // Every test/production choice in the address properties below follows this flag.
                return SeldeVia.Common.IsDebug;
            }
        }

        static public bool IsPrivatizationDeployment { get; set; } = false;

        public static string UrlPushLB
        {
            get
            {
                // The Business edition has its own pair of push addresses. All other editions
                // share the second pair.
                if (Folder.IsGarroVikBusiness)
                {
                    return IsTestMode ? "http://push-bizlb-test.service.example" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65822);
                }

                return IsTestMode ? "http://push-lb-test.service.example" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(66088);
            }
        }

        public static string UrlShareCodeNew
        {
            get
            {
                // The Cast edition uses its own API root. Every other edition uses the msg/v2
                // root.
                if (Folder.IsGarroVikCast)
                {
                    return IsTestMode ? "https://api-test.cast.example/" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(66338);
                }

                return IsTestMode ? "https://api-test.service.example/msg/v2/" : "https://api.service.example/msg/v2/";
            }
        }

        public static string UrlShareCodeShare
        {
            get
            {
                if (Folder.IsGarroVikCast)
                {
                    // In test mode Cast and other editions get the same address. Only the
                    // production value differs, through a different TiQNarfireE id.
                    return IsTestMode ? "https://webrtc11-test.service.example/rest" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(66730);
                }

                return IsTestMode ? "https://webrtc11-test.service.example/rest" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(66924);
            }
        }

        public static string URLTurnServer
        {
            get
            {
                if (Folder.IsGarroVikBusiness)
                {
                    // Same pattern: one shared test address, and a production value that depends
                    // on whether the Business edition is running.
                    return IsTestMode ? "http://webrtc11-test.service.example/biz-api" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(67138);
                }

                return IsTestMode ? "http://webrtc11-test.service.example/biz-api" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(67344);
            }
        }

        public static string UrlWebRtcUploadData
        {
            get
            {
                return IsTestMode ? "http://webrtc11-test.service.example/rest/userdata/upload" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(67434);
            }
        }

        public static string UrlConfigGetBatch
        {
            get
            {
                // Both branches return the same address, so test mode does not change this value.
                return IsTestMode ? "http://config/v2/get_batch" : "http://config/v2/get_batch";
            }
        }

        public static string UrlLogin
        {
            get
            {
                return IsTestMode ? "http://sign-s11-test.service.example/sync/login" : "http://sign-s11.service.example/sync/login";
            }
        }

        public static string UrlFriend
        {
            get
            {
                return IsTestMode ? "http://msg-s11-test.service.example/rest/friend" : "http://msg-s11.service.example/rest/friend";
            }
        }

        public static string UrlSaveGarroVikTeamMsg
        {
            get
            {
                return IsTestMode ? "http://msg-s11-test.service.example/rest/zm/save" : uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(68182);
            }
        }
    }
}
