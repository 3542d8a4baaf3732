/*
 * Turns a JsonObject into an AirPushConfig of connection and ping settings. Convert starts from
 * the constructor's defaults and overwrites a field only when its key is present in the nested
 * settings object. Most fields also ignore a value of 0, so a zero there keeps the default.
 * Convert returns null when the dictionary is null or lacks the TiQNarfireE(40446) key.
 */
using SeldeVia;

namespace GarroVik
{
    public class AirPushConfig
	{
		public int ActiveUser;

		public int ConnectingTimeout;

		public int CnnInterval;

		public int CnnMax;

		public int PingInterval;

		public int PingFailTry;

		public int PingFailTryInterval;

		public int PingTimeout;

		public int PingDeviceMax;

		public int PingDeviceInterval;

		public int PingDeviceOfflineExpire;

		public int BatchRetryCount;

		public static AirPushConfig Convert(JsonObject dict)
		{
			AirPushConfig config = null;
			if (dict != null && dict.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40446)))
			{
				// Shared scratch variable that holds each read before the nonzero check.
				int value = 0;
				// The value under this key must be a JsonObject. Otherwise the as cast gives null,
				// and the next ContainsKey call throws because Convert has no catch.
				JsonObject settings = dict[uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(40446)] as JsonObject;
				config = new AirPushConfig();
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367224)))
				{
					// ActiveUser, CnnMax and PingDeviceOfflineExpire take the read value as is, so
					// an explicit 0 replaces their default.
					config.ActiveUser = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367224));
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367272)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367272));
					// Example: a ConnectingTimeout entry of 0 keeps the default 30, while 45
					// replaces it.
					if (value != 0)
					{
						config.ConnectingTimeout = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367312)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367312));
					if (value != 0)
					{
						config.CnnInterval = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367352)))
				{
					config.CnnMax = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367352));
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367390)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367390));
					if (value != 0)
					{
						config.PingInterval = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367430)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367430));
					if (value != 0)
					{
						config.PingFailTry = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367472)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367472));
					if (value != 0)
					{
						config.PingFailTryInterval = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367524)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367524));
					if (value != 0)
					{
						config.PingTimeout = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367562)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367562));
					if (value != 0)
					{
						config.PingDeviceMax = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367610)))
				{
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367610));
					if (value != 0)
					{
						config.PingDeviceInterval = value;
					}
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367654)))
				{
					// The constructor sets no default for this field, so it stays 0 when the key
					// is absent.
					config.PingDeviceOfflineExpire = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367654));
				}
				if (settings.ContainsKey(uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367694)))
				{
					// A BatchRetryCount of 0 is ignored, leaving the default 5.
					value = LocalizationExtensions.GetInt(settings, uxtTpcnOoJBD6ty78jx.G0jgJpnNIO66g3PNpFP.TiQNarfireE(367694));
					if (value != 0)
					{
						config.BatchRetryCount = value;
					}
				}
			}
			return config;
		}

		public AirPushConfig()
		{
			JGHvlmaMwHbxHtC2gsP.qq5pxWaWN1aR9dE9tgZ.GBSTP54ziiW6i();
			// These defaults survive in Convert when a key is missing. For the nonzero-checked
			// fields, they also survive when the value is 0.
			ActiveUser = 10;
			ConnectingTimeout = 30;
			CnnInterval = 10;
			CnnMax = 10;
			PingInterval = 300;
			PingFailTry = 5;
			PingFailTryInterval = 30;
			PingTimeout = 10;
			PingDeviceMax = 5;
			PingDeviceInterval = 60;
			BatchRetryCount = 5;
		}
    }
}
