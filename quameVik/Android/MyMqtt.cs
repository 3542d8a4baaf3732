/*
 * Keeps a process-wide cache of MQTT clients created from one shared MqttFactory, keyed by a
 * SHA-256 hash of the connection parameters. It also maps device and feature enum values to RTC
 * remote-device types. The static constructor wires the factory to an event logger whose messages
 * are forwarded to the log file. CreateMqtt adds clients, GetMqtt only looks them up, and
 * RemoveMqtt drops a cached client by reference. All three lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using MQTTnet.Diagnostics;
using quameVik.Device.Android;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class MyMqtt
    {
        static MqttNetEventLogger mMqttNetLogger = null;
        static public MqttFactory Factory
        {
            get { return mMqttFactory; }
        }
        static MqttFactory mMqttFactory = null;

        static object mLockGet = new object();
        static Dictionary<string, MqttRTCClient> mMqttRTCClients = new Dictionary<string, MqttRTCClient>();

        static object mLocker = new object();
        static Dictionary<string, MqttClient> mMqttClients = new Dictionary<string, MqttClient>();

        static MyMqtt()
        {
            mMqttNetLogger = new MqttNetEventLogger();
            mMqttNetLogger.LogMessagePublished += MMqttNetLogger_LogMessagePublished; ;

            // The factory is built with the logger, so the clients it creates publish their
            // internal log messages to MMqttNetLogger_LogMessagePublished.
            mMqttFactory = new MqttFactory(mMqttNetLogger);
        }

        private static void MMqttNetLogger_LogMessagePublished(object sender, MqttNetLogMessagePublishedEventArgs e)
        {
            LogMessage("", e.LogMessage.Message);
        }

        static void LogMessage(string source, string msg, bool log_file = true)
        {            
            MyLog.LogFile(msg, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(65758));
        }

        static public MqttClient GetMqtt(string mqttUrl, int mqttPort, string mqttClientID, string mqttUserName, string mqttPwd)
        {
            return CreateMqtt(mqttUrl, mqttPort, mqttClientID, mqttUserName, mqttPwd, false);
        }

        static public MqttClient CreateMqtt(string mqttUrl, int mqttPort, string mqttClientID, string mqttUserName, string mqttPwd, bool autoCreate = true)
        {
            MqttClient remote = null;
            lock (mMqttClients)
            {
                // All five parameters go into the key, password included, so changing any one of
                // them gives a separate cached client. Hashing keeps the password text out of the
                // key itself.
                string key = GetKeyHash(string.Format("url{0},port{1},cid{2},user{3}, pwd{4}", mqttUrl, mqttPort, mqttClientID, mqttUserName, mqttPwd));
                if (mMqttClients.ContainsKey(key) )
                {
                    remote = mMqttClients[key];
                }
                else if (autoCreate)
                {
                    // Reached only when autoCreate is true. On the GetMqtt path an unknown key
                    // returns null and nothing is created.
                    remote = (MqttClient)mMqttFactory.CreateMqttClient();
                    mMqttClients[key] = remote;
                }                
            }
            return remote;
        }

        static string GetKeyHash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                // BitConverter produces "AB-CD-..." text. Dropping the hyphens and lowercasing
                // gives a 64-character lowercase hex key for the 32-byte hash.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }


        public static void RemoveMqtt(MqttClient mqtt)
        {
            if (mqtt == null)
                return;

            lock (mMqttClients)
            {
                foreach (var pair in mMqttClients)
                {
                    if (pair.Value == mqtt)
                    {
                        // The break is required: removing from the dictionary while enumerating it
                        // would make the next iteration throw. Only the cache entry is dropped;
                        // the client is not disconnected here.
                        mMqttClients.Remove(pair.Key);
                        break;
                    }
                }
            }
        }


        #region  custom device type -> rtc device type

        public static RTCRemoteDeviceType GetRemoteDeviceType(MqttDeviceType deviceType, MqttFeatureType featureType)
        {
            var remoteType = RTCRemoteDeviceType.Unknown;
            // Matching is by substring of the lowercased enum name, tested in order: phone,
            // tablet, the two TiQNarfireE strings, then webcast. The first hit wins, and no hit
            // leaves Unknown.
            string deviceTypeStr = deviceType.ToString().ToLower();
            if (deviceTypeStr.Contains("phone"))
            {
                // Only the Camera feature selects the camera variant. Every other feature value
                // maps to the screen variant.
                if (featureType == MqttFeatureType.Camera)
                    remoteType = RTCRemoteDeviceType.Phone_Camera;
                else
                    remoteType = RTCRemoteDeviceType.Phone_Screen;
            }
            else if (deviceTypeStr.Contains("tablet"))
            {
                if (featureType == MqttFeatureType.Camera)
                    remoteType = RTCRemoteDeviceType.Tablet_Camera;
                else
                    remoteType = RTCRemoteDeviceType.Tablet_Screen;
            }
            else if (deviceTypeStr.Contains(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(51234)) || deviceTypeStr.Contains(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(51244)))
            {
                if (featureType == MqttFeatureType.Camera)
                    remoteType = RTCRemoteDeviceType.TV_Camera;
                else
                    remoteType = RTCRemoteDeviceType.TV_Screen;
            }
            else if (deviceTypeStr.Contains("webcast"))
            {
                // WebCast is chosen whatever featureType is.
                remoteType = RTCRemoteDeviceType.WebCast;
            }
            return remoteType;
        }

        public static RTCRemoteVideoRotateMode GetRemoteVideoRotateMode(RTCRemoteDeviceType deviceType)
        {
            // Returns Auto for every input.
            return RTCRemoteVideoRotateMode.Auto;
        }
        #endregion

    }
}
