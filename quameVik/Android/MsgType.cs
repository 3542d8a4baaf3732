namespace quameVik.Android
{
    /// <summary>
    /// Wire-level names for push message types and JSON field keys. The values are matched against
    /// incoming text, so changing a string breaks compatibility with the server even if the
    /// constant name stays.
    /// </summary>
    public class MsgType
    {
        /// <summary>
        /// Protocol message kinds and envelope keys. They must match the sender's spelling exactly,
        /// lower case and underscores included.
        /// </summary>
        public const string Wake2 = "wake2";
        public const string Request = "request";
        public const string Response = "response";
        public const string ShareRequest = "share_request";
        public const string ShareResponse = "share_response";
        public const string Event = "event";
        public const string Body = "body";
        public const string eType = "etype";
        public const string pKey = "pkey";
        //Custom
        /// <summary>
        /// 词句推送
        /// </summary>
        public const string PushClientConfig = "pushclient_config";
        /// <summary>
        /// 常用功能，废弃
        /// </summary>
        public const string CommFunction = "comm_function";//废弃"常用功能"
        /// <summary>
        /// 常用推送，废弃
        /// </summary>
        public const string CommPush = "common_push";//废弃"常用推送"
        /// <summary>
        /// 套餐信息改变，理论上M后台应该主动推送alert消息。
        /// </summary>
        public const string UserUpdate = "user_update";//套餐信息改变
        /// <summary>
        /// Kept for parsing even where related types are described as no longer sent, so old
        /// payloads still map to a known name.
        /// </summary>
        public const string Alert = "alert";
        /// <summary>
        /// 已经废弃了，没有推送过来。
        /// </summary>
        public const string Undeploy = "undeploy";
        /// <summary>
        /// 1.用户（未连接状态）被加入余位，
        /// 2.设备被删除 3 设备信息改变（发送info 和 name **统一 DeviceUpdateInfo）
        /// </summary>
        public const string Deploy = "deploy";
        /// <summary>
        /// 新建组
        /// </summary>
        public const string GroupAdd = "group_add";
        /// <summary>
        /// 组名改变
        /// </summary>
        public const string GroupUpdate = "group_update";
        /// <summary>
        /// 组统一权限改变
        /// </summary>
        public const string GroupAuthChange = "group_auth_change";
        /// <summary>
        /// 组成员删除(1.删除组 2.把某个成员从这个组中删除，移动动作不能单独发送，需要和group_set_member一起发，
        /// 如移动某成员目前(G1.M1.M2,M3)到G2下，发组内成员删除的M1.M2交给G1自己作，发M2到G2，和组内成员设置的M2交给G2自己做)
        /// </summary>
        public const string GroupRemoveMember = "group_remove_member";
        /// <summary>
        /// 组成员设置(append true 追加, false 覆盖过去)
        /// </summary>
        public const string GroupSetMember = "group_set_member";
        /// <summary>
        /// 移动设备到另外一个组
        /// </summary>
        public const string DeviceGroupChange = "device_change_group";
        /// <summary>
        /// 设备信息修改 ，info（类型修改） name（名称的修改）
        /// </summary>
        public const string DeviceUpdateInfo = "device_update_info";
        /// <summary>
        /// 企业设备统计(废弃)
        /// </summary>
        public const string UpdateBizInfo = "update_biz_info";//废弃"企业设备统计 "
        /// <summary>
        /// 账号设置页面(ldap_domain，lan_trans_folder）140
        /// </summary>
        public const string UpdateSetting = "update_setting";//账号设置页面(ldap_domain，lan_trans_folder）140
        /// <summary>
        /// 下线通知，已经废弃，请设备端自行判断。
        /// </summary>
        public const string OpEndSignout = "op_end_signout";
        /// <summary>
        /// 已下线通知,已废弃请设备端自行判断。
        /// </summary>
        public const string OffLine = "off_line";//PC端已下线(废弃 用 /op_end_signout )
        /// <summary>
        /// 用户角色修改，预留
        /// </summary>
        public const string RoleChange = "role_change";//角色改变
        /// <summary>
        /// 用户对组的权限修改（预留）
        /// </summary>
        public const string AuthChange = "auth_change";//权限改变
    }
}
