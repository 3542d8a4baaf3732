/*
 * Holds one sub-service endpoint: its URIs, credentials, client, extra JSON data, feature type and
 * on/off state. The constructor sets only the state and the feature type.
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
        public bool State { get; set; }

        /* 构造函数
         * 参数：
         * state 子服务的初始状态
         * featuretyp 子服务的功能类型
         */
        public AirStreamServerNode(bool state, AirFeatureTypeEnum featuretyp)
        {
            this.State = state;
            this.Featuretype = featuretyp;
        }
        public override string ToString()
        {
            string str = "";
            // Joins Uris with no separator, so {"a","b"} gives "ab"; Uris must be set before
            // ToString is called.
            foreach (string homestr in Uris)
            {
                str += homestr;
            }
            return str;
        }
    }
}
