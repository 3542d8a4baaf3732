/*
 * Holds one store or advertisement entry: a target URL with extra URL parameters, how it is
 * opened, its placement, default and checked icons each kept as a remote URL and a local path,
 * plus an on flag, an id and a creation time kept as text.
 */
namespace GarroVik
{
    public class AirStoreConfig
    {
        public string URL;

        /// <summary>
        /// 1为网页 2为应用商店
        /// </summary>
        public int OpenType;

        public AdvertisementPositionEnum Position;

        /// <summary>
        /// 默认图标
        /// </summary>
        public string DefaultIconUrl;

        public string DefaultIconLocalPath;

        /// <summary>
        /// 开启图标
        /// </summary>
        public string CheckIconUrl;

        public string CheckIconLocalPath;

        public string UrlParam;

        public string CreateTime;

        private bool onstate;

        public bool OnState
        {
            get { return this.onstate; }
            set { this.onstate = value; }
        }

        private int id;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Starts every string field as empty rather than null and OpenType at 1, the web-page
        /// value; Position, OnState and Id keep their type defaults.
        /// </summary>
        public AirStoreConfig()
        {
            this.URL = string.Empty;

            this.OpenType = 1;

            this.DefaultIconUrl = string.Empty;

            this.DefaultIconLocalPath = string.Empty;

            this.CheckIconUrl = string.Empty;

            this.CheckIconLocalPath = string.Empty;

            this.UrlParam = string.Empty;

            this.CreateTime = string.Empty;
        }


    }

}
