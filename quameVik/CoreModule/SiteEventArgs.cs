using System;

namespace quameVik.CoreModule
{
    /// <summary>
    /// 自定义参数
    /// </summary>
    public class SiteEventArgs : EventArgs
    {
        /// <summary>
        /// 类型
        /// </summary>
        private ActionFuncType funcType;

        /// <summary>
        /// 站点
        /// </summary>
        private string node;

        /// <summary>
        /// 设备ID
        /// </summary>
        private string deviceid;

        private string url;

        /// <summary>
        /// Each property reads and writes its backing field directly, with no checks. Null is
        /// allowed for the strings, and every field starts at its default until it is set.
        /// </summary>
        public ActionFuncType Type
        {
            get { return funcType; }
            set { funcType = value; }
        }

        public string Node
        {
            get { return node; }
            set { node = value; }
        }

        public string DeviceID
        {
            get { return deviceid; }
            set { deviceid = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }
    }
}
