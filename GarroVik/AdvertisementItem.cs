/*
 * Holds one advertisement record built from a JSON object. The constructor copies each field by
 * its key and parses the end date through DateTimeHelper. It sets only_once to true without
 * reading it from the data.
 */
using System;

namespace GarroVik
{ 
	public class AdvertisementItem
    {
        public string ad_image_md5 { set; get; }
        public string ad_image_url { set; get; }
        public string ad_name { set; get; }
        public int delay_time { set; get; }
        public DateTime end_date { set; get; }
        public int id { set; get; }
        public string jump_url { set; get; }
        public int limit_times { set; get; }
        public int open_type { set; get; }
        /// <summary>
        /// The constructor never sets this. The cross-advertisement loader later stores the local
        /// cached image path here.
        /// </summary>
        public string ad_image { set; get; }
        public bool only_once { set; get; }//是否当日只显示一次

        public AdvertisementItem(SeldeVia.JsonObject data)
        {
            ad_image_md5 = data.GetString(StringTable.Get(349640));
            ad_image_url = data.GetString(StringTable.Get(349668));
            ad_name = data.GetString(StringTable.Get(349696));
            delay_time = data.GetInt(StringTable.Get(349714));
            end_date = DateTimeHelper.FromString(data.GetString(StringTable.Get(349738)));
            id = data.GetInt(StringTable.Get(46198));
            jump_url = data.GetString(StringTable.Get(349758));
            limit_times = data.GetInt(StringTable.Get(349778));
            open_type = data.GetInt(StringTable.Get(342988));
            only_once = true;
        }
    }
}
