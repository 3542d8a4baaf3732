/*
 * Holds one server entry's addresses, credentials, raw JSON data, feature type and on/off state;
 * the constructor sets only the state and the feature type.
 */
using System;
using SeldeVia;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirStreamServerNode
	{
		public string Uri { get; set; }
		public string[] Uris { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
        public string Client { get; set; }
		public JObject Data { get; set; }
		public AirFeatureTypeEnum Featuretype { get; set; }
		public Boolean State { get; set; }
		public AirStreamServerNode(Boolean state, AirFeatureTypeEnum featuretyp)
		{
			State = state;
			Featuretype = featuretyp;
		}

		/// <summary>
		/// Joins every entry of Uris with no separator, so {"a","b"} gives "ab"; a null Uris makes
		/// the loop throw.
		/// </summary>
		public override string ToString()
		{
			string address = "";
			foreach (string uri in Uris)
			{
				address += uri;
			}

			return address;
		}
	}
}
