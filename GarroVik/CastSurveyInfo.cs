using System;
using System.Collections.Generic;
using CoreGraphics;


namespace GarroVik {
	/// <summary>
	/// Cast调查类。
	/// </summary>
	public class CastSurveyInfo
    {
        /// <summary>
        /// 调查页面的宽。
        /// </summary>
        /// <value>The width.</value>
        public nfloat Width { get; set; }
        /// <summary>
        /// 调查页面的高。
        /// </summary>
        /// <value>The height.</value>
        public nfloat Height { get; set; }
        /// <summary>
        /// 调查替换的地址。
        /// </summary>
        /// <value>The urls.</value>
        public Dictionary<string, string> Urls { get; set; }
        /// <summary>
        /// 调查的次数，第几次启动时异常 取值：
        /// 0 第一次启动时发生异常
        /// 1 Cast iOS启动7次或者以上时发生异常
        /// 2 Cast Android启动7次或者以上时发生异常
        /// 3 已经想连接的设备连接成功后再启动时发生异常
        /// </summary>
        /// <value>The rounds.</value>
        public int Rounds { get; set; }
        /// <summary>
        /// 是否为同步模式
        /// </summary>

        public bool Embed { get; set; }

        /// <summary>
        /// 初始化Cast调查。
        /// </summary>
        public CastSurveyInfo()
        {
            // Starts with an empty URL map and zero size, rounds and embed, so a page built
            // without data has no null Urls.
            Urls = new Dictionary<string, string>();
            Rounds = 0;
            Width = 0;
            Height = 0;
            Embed = false;
        }
    }
}
