/*
 * Builds an AirLBSBitData from a JsonObject in one of two key layouts, chosen by isSos. The SOS
 * layout supplies WebUrl and a combined address, which Convert strips of a known prefix and splits
 * into DsUrl and DsPort. The other layout copies Code, Msg, WebUrl, DsUrl, BdsUrl and DsPort from
 * separate keys. Any field whose key is absent keeps the empty string the constructor sets.
 */
using System;
using SeldeVia;

namespace GarroVik
{
    public class AirLBSBitData
    {
        public string Code;

		public string Msg;

		public string DsUrl;

		public string DsPort;

		public string BdsUrl;

		public string WebUrl;

		public static AirLBSBitData Convert(JsonObject dict, bool isSos = false)
		{
			AirLBSBitData data = null;
			try
			{
				// A null dictionary returns null, but any non-null input yields an object, even if
				// no key matches.
				if (dict == null)
				{
					return data;
				}
				data = new AirLBSBitData();
				if (isSos)
				{
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367768)))
					{
						data.WebUrl = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367768)].ToString();
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368008)))
					{
						data.DsUrl = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368008)].ToString();
					}
					if (LocalizationExtensions.IsNotEmpty(data.DsUrl))
					{
						string address = data.DsUrl;
						// Only the first matching prefix is removed, compared case-insensitively.
						// The stripped text lives in a local, so DsUrl itself changes only if the
						// split below succeeds.
						if (address.StartsWith(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(231736), StringComparison.OrdinalIgnoreCase))
						{
							address = LocalizationExtensions.TrimStart(address, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(231736));
						}
						else if (address.StartsWith(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(95752), StringComparison.OrdinalIgnoreCase))
						{
							address = LocalizationExtensions.TrimStart(address, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(95752));
						}
						string[] parts = address.Split(':');
						// Example: "host:8080" gives DsUrl "host" and DsPort "8080", and "a:1:2"
						// keeps only "a" and "1". With no colon, DsUrl keeps its original text
						// with the prefix included, and DsPort stays empty.
						if (parts.Length > 1)
						{
							data.DsUrl = parts[0];
							data.DsPort = parts[1];
						}
					}
				}
				else
				{
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(164)))
					{
						data.Code = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(164)].ToString();
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(176)))
					{
						data.Msg = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(176)].ToString();
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(95676)))
					{
						data.WebUrl = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(95676)].ToString();
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368024)))
					{
						data.DsUrl = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368024)].ToString();
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368038)))
					{
						data.BdsUrl = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368038)].ToString();
					}
					if (dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368054)))
					{
						data.DsPort = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368054)].ToString();
					}
				}
			}
			catch (Exception e)
			{
				// An exception while reading is logged, and the object filled so far is returned
				// rather than null.
				Log.Warning(e, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(368070));
			}
			return data;
		}

		public AirLBSBitData()
		{
			JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			Code = string.Empty;
			Msg = string.Empty;
			DsUrl = string.Empty;
			DsPort = string.Empty;
			BdsUrl = string.Empty;
			WebUrl = string.Empty;
		}
    }
}
