/*
 * Turns a sign-up reply JSON object into an AirSignUp holding its code and message.
 */
using System;
using SeldeVia;

namespace GarroVik
{
    public class AirSignUp
    {
        public string Code;
        public string Msg;

        /// <summary>
        /// Null input gives null; absent keys keep the empty strings set by the constructor, and
        /// after an exception the partly filled object is returned.
        /// </summary>
        public static AirSignUp Convert(JsonObject dict)
        {
            AirSignUp airData = null;
            try
            {
                if (dict == null)
                    return null;

                airData = new AirSignUp();

                if (dict.ContainsKey("code"))
                {
                    airData.Code = dict["code"].ToString();
                }
                if (dict.ContainsKey("msg"))
                {
                    airData.Msg = dict["msg"].ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "try-catch");
            }
            return airData;
        }

        public AirSignUp()
        {
            Code = string.Empty;
            Msg = string.Empty;
        }
    }
}
