/*
 * Turns a sign-in reply JSON object into an AirSignIn holding its code, message and converted
 * user.
 */
using System;
using SeldeVia;

namespace GarroVik
{
    public class AirSignIn
    {
        public string Code;
        public string Msg;
        public AirUser User;

        /// <summary>
        /// A null input gives null; missing "code" or "msg" keys keep empty strings, and a missing
        /// "user" leaves User null. An exception is logged and the partly filled object is still
        /// returned.
        /// </summary>
        public static AirSignIn Convert(JsonObject dict)
        {
            AirSignIn airData = null;
            try
            {
                if (dict == null)
                    return null;

                airData = new AirSignIn();

                if (dict.ContainsKey("code"))
                {
                    airData.Code = dict["code"].ToString();
                }
                if (dict.ContainsKey("msg"))
                {
                    airData.Msg = dict["msg"].ToString();
                }
                if (dict.ContainsKey("user"))
                {
                    airData.User = AirUser.Convert(dict["user"] as JsonObject);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "try-catch");
            }
            return airData;
        }

        public AirSignIn()
        {
            Code = string.Empty;
            Msg = string.Empty;
        }
    }
}
