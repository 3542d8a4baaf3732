/*
 * Holds one unit of collector work: the handler to run, its payload, and a retry counter that
 * starts at zero.
 */
using System;

namespace GarroVik
{
    class AirDataCollectorCommonTask
    {
        public AirDataCollectorTaskHandler Handler;
        public Object Data;
        public int CurrentRetry;
        /// <summary>
        /// 任务初始化方法
        /// </summary>
        /// <param name="handler">任务Handler</param>
        /// <param name="objData">任务的数据body，Post方法为JSON字符串，Put方法为NameValueCollection类型</param>
        public AirDataCollectorCommonTask(AirDataCollectorTaskHandler handler, Object objData) 
        {
            Handler = handler;
            Data = objData;
            CurrentRetry = 0;
        }
    }
}
