/*
 * Builds an AirLBSData of connection URLs from a JsonObject, reading one of two key layouts chosen
 * by isSOS. The SOS layout fills only WsUrl, WssUrl and WebUrl, while the other layout also fills
 * Code, Msg and the two back-up URLs. After either layout, an empty back-up URL is replaced by its
 * primary, so callers can use Ws_Back_Url and Wss_Back_Url without checking. Convert returns null
 * for a null dictionary; if reading throws, it logs and returns the partly filled object.
 */
using SeldeVia;

namespace GarroVik
{
    public class AirLBSData
    {
        public string Code;

		public string Msg;

		public string WebUrl;

		public string WssUrl;

		public string WsUrl;

		public string RealDataUrl;

		public string Ws_Back_Url;

		public string Wss_Back_Url;

		public static AirLBSData Convert(JsonObject dict, bool isSOS = false)
		{
			AirLBSData data = null;
			try
			{
				if (dict == null)
				{
					return data;
				}
				data = new AirLBSData();
				if (isSOS)
				{
					// Each field is read only when its key is present, so absent keys leave the
					// constructor's empty string in place.
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367750)))
					{
						data.WsUrl = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367750), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367758)))
					{
						data.WssUrl = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367758), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367768)))
					{
						data.WebUrl = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367768), false);
					}
				}
				else
				{
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(164)))
					{
						data.Code = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(164), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(176)))
					{
						data.Msg = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(176), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(95676)))
					{
						data.WebUrl = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(95676), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367782)))
					{
						data.WssUrl = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367782), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367798)))
					{
						data.WsUrl = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367798), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367812)))
					{
						data.Ws_Back_Url = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367812), false);
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367834)))
					{
						data.Wss_Back_Url = LocalizationExtensions.GetString(dict, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367834), false);
					}
				}
				// Example: a non-SOS dictionary with WsUrl "A" and no back-up key yields
				// Ws_Back_Url "A". In the SOS layout the back-up keys are never read, so this
				// fallback is the only source of their values. If the primary is empty too, the
				// back-up stays empty.
				if (LocalizationExtensions.IsEmpty(data.Ws_Back_Url))
				{
					data.Ws_Back_Url = data.WsUrl;
				}
				if (LocalizationExtensions.IsEmpty(data.Wss_Back_Url))
				{
					data.Wss_Back_Url = data.WssUrl;
				}
			}
			catch (System.Exception e)
			{
				Log.Warning(e, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367858));
			}
			return data;
		}

		public string ToString()
		{
			// Passes WssUrl, WsUrl, Ws_Back_Url and Wss_Back_Url to the format string in that
			// order. Code, Msg, WebUrl and RealDataUrl are left out.
			return string.Format(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367898), new object[]
			{
				WssUrl,
				WsUrl,
				Ws_Back_Url,
				Wss_Back_Url
			});
		}

		public AirLBSData()
		{
			JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			Code = string.Empty;
			Msg = string.Empty;
			WebUrl = string.Empty;
			WssUrl = string.Empty;
			WsUrl = string.Empty;
			RealDataUrl = string.Empty;
			Ws_Back_Url = string.Empty;
			Wss_Back_Url = string.Empty;
		}
    }
}
