/*
 * Describes a network endpoint (address, MAC and several ports) and builds one from JSON text or a
 * parsed JsonObject. The string overload parses the text and hands the result to the JsonObject
 * overload, which copies each recognised key into a new instance.
 */
using System;
using GarroVik;

namespace SeldeVia
{
    public class AirNetOption
    {
        public String IPAddress;
        public String MacAddress;
        public int Port;
        public int SocketPort;
        public int SSLPort;
        public int FilePort;
        public bool UseWiFi;

        public bool IsLocal
        {
            get
            {
                return (LocalizationExtensions.IsEmpty(IPAddress)) == false
                        && IPAddress.IndexOf("192.168.") >= 0;

            }
        }

        public bool IsEmpty
        {
            get
            {
                return LocalizationExtensions.IsEmpty(IPAddress);
            }
        }

        /// <summary>
        /// FilePort starts at 8765 and keeps that value unless the JSON has "filePort"; the other
        /// ports stay 0 when their keys are absent.
        /// </summary>
        public AirNetOption()
        {
            IPAddress = string.Empty;
            MacAddress = string.Empty;
            FilePort = 8765;
        }

        public override String ToString()
        {
            return String.Format("{0}:{1}", IPAddress, Port);
        }

        /// <summary>
        /// Returns null when json is empty or parses to null; otherwise the result of the
        /// JsonObject overload.
        /// </summary>
        public static AirNetOption Convert( String json )
        {
            AirNetOption nerOption = null;
            if (LocalizationExtensions.IsNotEmpty(json))
            {
                JsonObject dict = JsonParser.ParseString(json);
                if (dict != null)
                    nerOption = Convert(dict);
            }
            return nerOption;
        }

        /// <summary>
        /// A null dict yields null; any non-null dict yields an instance, even with no recognised
        /// keys.
        /// </summary>
        public static AirNetOption Convert(JsonObject dict)
        {
            AirNetOption nerOption = null;
            try
            {
                if (dict == null) return nerOption;

                nerOption = new AirNetOption();
                if (dict.ContainsKey("ip"))
                {
                    nerOption.IPAddress = dict["ip"].ToString();
                }

                if (dict.ContainsKey("filePort"))
                {
                    nerOption.FilePort = LocalizationExtensions.ToInt32(dict["filePort"].ToString());
                }

                // "port" wins over "port_server"; the latter is read only when "port" is absent.
                if (dict.ContainsKey("port"))
                {
                    nerOption.Port = LocalizationExtensions.ToInt32(dict["port"].ToString());
                }
                else if (dict.ContainsKey("port_server") )
                {
                    nerOption.Port = LocalizationExtensions.ToInt32(dict["port_server"].ToString());
                }

                if (dict.ContainsKey("ws"))
                {
                    nerOption.SocketPort = LocalizationExtensions.ToInt32(dict["ws"].ToString());
                }

                if (dict.ContainsKey("wss"))
                {
                    nerOption.SSLPort = LocalizationExtensions.ToInt32(dict["wss"].ToString());
                }

                if (dict.ContainsKey("useWiFi"))
                {
                    nerOption.UseWiFi = System.Convert.ToBoolean(dict["useWiFi"].ToString());
                }

                // Read after "useWiFi", so when both keys are present "local" decides UseWiFi.
                if (dict.ContainsKey("local"))
                {
                    nerOption.UseWiFi = System.Convert.ToBoolean(dict["local"].ToString());
                }

            }
            catch (Exception ex)
            {
                // Conversion errors are logged and not rethrown; the partly filled instance is
                // still returned, keeping fields set before the failing key.
                Common.Log(ex.ToString(), "EXException");
            }
            return nerOption;
        }
    }
}
