/*
 * Sends analytics hits for events and page views as a URL-encoded form post. The public Track
 * methods wrap SendGaRequest and swallow every exception, so missing arguments or posting failures
 * never reach callers. SendGaRequest fills fixed fields with device, version, channel, app, SKU
 * and UI-language values from shared state, then appends the optional ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace GarroVik
{
    public struct GA
    {
        private enum GaRequestType
        {
            Event,
            Pageview
        }

        public static void TrackEvent(string category, string action, string label = null, string value = null)
        {
            try
            {
                SendGaRequest(GaRequestType.Event, category, action, label, value);
            }
            catch (Exception ex)
            {
            }
        }

        public static void TrackPageview(string category, string action, string label, string value = null)
        {
            try
            {
                SendGaRequest(GaRequestType.Pageview, category, action, label, value);
            }
            catch (Exception ex)
            {
            }
        }

        private static void SendGaRequest(GaRequestType type, string category, string action, string label, string value = null)
        {
            // Both category and action are required. The ArgumentNullException thrown for an empty
            // one is absorbed by the calling Track method.
            if (string.IsNullOrEmpty(category))
            {
                throw new ArgumentNullException("category");
            }

            if (string.IsNullOrEmpty(action))
            {
                throw new ArgumentNullException("action");
            }

            string url = "YOUR_GA_COLLECT_URL";
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                {"v", "1"}, 
                {"tid", "YOUR_GA_TRACKING_ID"}, 
                {"cid", SeldeVia.Common.Unique_ID}, 
                {"t", type.ToString()}, 
                {"ec", category}, 
                {"ea", action}, 
                {"ev", SeldeVia.Common.GetChannelID()}, 
                {"cd1", SeldeVia.Common.GetGraphicsInfo() + "_" + SeldeVia.Common.GetMainScreenSize()}, 
                {"cd2", SeldeVia.Common.GetSoftVersion()}, 
                {"cd3", SeldeVia.Common.App_Name}, 
                {"cd4", AirHelper.GarroVikSku}, 
                {"cd5", AirConfig.Shares.CurrentUILanguage}, 
            };

            // Optional fields are added only when non-empty, so an absent label or value leaves no
            // key in the payload.
            if (!string.IsNullOrEmpty(label))
            {
                data.Add("el", label);
            }

            if (value.IsNotEmpty())
            {
                data.Add("hit_data", value);
            }

            // Each value is URL-encoded and joined as key=value&, and then the trailing & is
            // trimmed: v=1 and t=Event become v=1&t=Event.
            string encodedata = data.Aggregate<KeyValuePair<string, string>, string>("", (result, next) =>
            {
                return string.Format("{0}{1}={2}&", result, next.Key, WebHelper.Shares.UrlEncode(next.Value));
            }).TrimEnd('&');
            WebHelper.Shares.PostStringForGA(url, encodedata);
        }
    }
}
