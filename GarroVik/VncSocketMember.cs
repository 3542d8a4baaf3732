/*
 * Keeps a websocket URL together with the host and port parsed from it, and clears all three when
 * the connection mode changes.
 */
using System;
using SeldeVia;

namespace GarroVik
{
	public class VncSocketMember
	{
		private string _ip = "";
		private int _port = 0;
		private string _url = "";
		private AirFeatureTypeEnum   _mode = AirFeatureTypeEnum.LAN;

		public string IP {
			get {
				return _ip;
			}
		}

		public int Port {
			get {
				return _port;
			}
		}

		public string Url {
			get {
				return _url;
			}
			set {
				_url = value;
				if (value.IsNotEmpty()) {
					string[] str = value.TrimStart ("wss://").TrimStart ("ws://").Split (':');
					if (null != str && 2 == str.Length) {
						_ip = str [0];
						_port = str [1].ToInt32 ();
					}
				}
			}
		}

		public bool IsEmpty ()
		{
			return Url.IsEmpty ();
		}
		public void SetEmpty ()
		{
			Url = "";
			_ip = "";
			_port = 0;

		}
		public void Init (AirFeatureTypeEnum mode)
		{
			if (_mode != mode) {
				SetEmpty ();
				_mode = mode;
			}
		}
	}
}
