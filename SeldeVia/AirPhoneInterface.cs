/*
 * Gathers the path and URI strings that other code uses to address requests and messages, in two
 * blocks: compile-time string literals first, then a much larger set of static string fields whose
 * values come from EncodedStrings.StringTable.Get with a numeric key. The class has no methods and
 * no instance state, so callers only read its members. The literals can be used wherever C# needs
 * a compile-time value, such as switch case labels or attribute arguments. The looked-up fields
 * cannot be used there, and they hold their values only after the type's static initializers have
 * run.
 */
namespace SeldeVia
{
    /// <summary>
    /// Being static, the class cannot be instantiated or inherited, so every member is reached as
    /// AirPhoneInterface.Name.
    /// </summary>
    public static class AirPhoneInterface
    {
        /// <summary>
        /// C# copies each const value into every compiled caller, so changing a literal here takes
        /// effect only in callers that are rebuilt. Every slash-wrapped path in this block begins
        /// and ends with a slash, for example "/cfunc/knockout/". New entries should keep that
        /// shape to stay consistent with the rest.
        /// </summary>
        public const string CONST_SERVER_INFO_REQUEST = "/cfunc/server_info_request/";

        public const string CONST_SERVER_INFO_RESPONSE = "/cfunc/server_info_response/";

        public const string CONST_LOGIN_SUB_MSG = "/cfunc/login_sub_msg/";

        public const string CONST_LOGOUT_SUB_MSG = "/cfunc/logout_sub_msg/";

        public const string CONST_UPDATE_DEVICE_NAME = "/cfunc/update_device_name/";

        public const string CONST_PASSWORD_CHANGE = "/cfunc/password_change/";

        public const string CONST_KNOCKOUT = "/cfunc/knockout/";

        public const string CONST_BIZ_STATUS_CHANGE_MSG = "/cfunc/biz_status_change_msg/";

        public const string CONST_DATAFLOW = "/cfunc/dataflow/";

        /// <summary>
        /// The remaining literals sit under prefixes other than /cfunc/: /bind_state/ and /tmsg/
        /// here, then /clipboard/ and /friend/ further down.
        /// </summary>
        public const string CONST_BIND_STATE_CHANGED = "/bind_state/changed/";

        public const string CONST_TMSG_CONTENT = "/tmsg/content/";

        public const string CONST_EXTERNAL_VIDEO_MEDIA = "content://media/external/video/media";

        public const string CONST_EXTERNAL_IMAGES_MEDIA = "content://media/external/images/media";

        public const string CONST_CLIPBOARD = "/clipboard/";

        /// <summary>
        /// This /cfunc/ entry follows the clipboard path, so the /cfunc/ literals are not
        /// contiguous. Check the whole block before adding a name so you do not create a second
        /// entry for the same path.
        /// </summary>
        public const string CONST_AIRMIRROR_UNSUPPORT = "/cfunc/airmirror_unsupport/";

        /// <summary>
        /// The four /friend/ literals share one prefix and differ only in their final segment.
        /// </summary>
        public const string CONST_FRIEND_ADDREQ = "/friend/addreq/";

        public const string CONST_FRIEND_ADDRESP = "/friend/addresp/";

        public const string CONST_FRIEND_ADDRET = "/friend/addret/";

        public const string CONST_FRIEND_DELETE = "/friend/delete/";

		/// <summary>
		/// From here on, every value comes from EncodedStrings.StringTable.Get with a numeric key
		/// instead of a literal. These fields are initialized during the type's static
		/// initialization, which C# completes before any static field of this class is first read.
		/// If Get throws during that step, the runtime reports a TypeInitializationException, and
		/// every later access to any member of the class fails the same way.
		/// </summary>
		public static string Url_Perform_Gesture = EncodedStrings.StringTable.Get(401412);
		
        public static string Url_Perform_Action = EncodedStrings.StringTable.Get(401602);
		
        public static string URL_GET_NONROOT_PARAMETER = EncodedStrings.StringTable.Get(401688);
		
        public static string URL_GET_CHECK_KEY_LAN_TIMESTAMP = EncodedStrings.StringTable.Get(401770);
		
        public static string URL_HAS_INSTALL_PLUGIN = EncodedStrings.StringTable.Get(401856);
		
        public static string URL_USE_GARROVIK_IME = EncodedStrings.StringTable.Get(402106);
		
        public static string URL_RECOVER_DEFAULT_IME = EncodedStrings.StringTable.Get(402192);
		
        public static string URL_SCREEN_LOOK = EncodedStrings.StringTable.Get(402278);
		
        /// <summary>
        /// These fields are public and not readonly, so an assignment anywhere replaces the value
        /// for every later reader of that field. The keys rise in declaration order, except where a
        /// key already used above is read again.
        /// </summary>
        public static string URL_GET_SCREENSHOT = EncodedStrings.StringTable.Get(402344);

        public static string URL_GET_SCREENSHOT_NEW = EncodedStrings.StringTable.Get(402412);

        public static string URL_GET_STREAM_SCREENSHOT = EncodedStrings.StringTable.Get(402496);

        public static string URL_DEBLOCKING_SCREEN = EncodedStrings.StringTable.Get(402584);

        public static string URL_INIT_AIRMIRROR = EncodedStrings.StringTable.Get(402670);

        public static string URL_START_AIRMIRROR = EncodedStrings.StringTable.Get(402738);

        public static string URL_START_WEB_AIRMIRROR = EncodedStrings.StringTable.Get(402808);

        public static string URL_START_STREAM = EncodedStrings.StringTable.Get(402886);

        /// <summary>
        /// The initializers run one after another in textual order, so each Get call here happens
        /// after all the calls above it have returned.
        /// </summary>
        public static string URL_INIT_CAMERA_STREAM = EncodedStrings.StringTable.Get(403044);

        public static string URL_START_VDS_STREAM = EncodedStrings.StringTable.Get(403388);

        public static string URL_STOP_WEBRTC = EncodedStrings.StringTable.Get(403666);

        public static string URL_STOP_WEB_AIRMIRROR = EncodedStrings.StringTable.Get(403722);

        public static string URL_SWITCH_IME = EncodedStrings.StringTable.Get(403798);

        public static string URL_STREAMING_SWITCH_IME = EncodedStrings.StringTable.Get(403876);

        public static string URL_PAUSE_WEB_AIRMIRROR = EncodedStrings.StringTable.Get(403948);

        public static string URL_RESUME_WEB_AIRMIRROR = EncodedStrings.StringTable.Get(404026);

        public static string URL_GET_SERIAL_NUMBER = EncodedStrings.StringTable.Get(404106);

        public static string URL_TURN_OFF_BRIGHTNESS = EncodedStrings.StringTable.Get(404180);

        /// <summary>
        /// Names in this block mix casing styles, for example Url_STOP_VDS next to URL_START_VDS.
        /// C# identifiers are case-sensitive, so references must match each name exactly as
        /// declared.
        /// </summary>
        public static string Url_STOP_VDS = EncodedStrings.StringTable.Get(404258);
		
        public static string URL_START_VDS = EncodedStrings.StringTable.Get(404304);
		
        public static string URL_PAUSE_VDS = EncodedStrings.StringTable.Get(404352);
		
        public static string URL_PAUSE_STREAM_VDS = EncodedStrings.StringTable.Get(404420);
		
        public static string URL_SET_VDS_QUALITY = EncodedStrings.StringTable.Get(404534);
		
        public static string URL_SET_CAMERA_QUALITY = EncodedStrings.StringTable.Get(404626);
		
        public static string URL_VDS_SAVE_PIC = EncodedStrings.StringTable.Get(404704);
		
        public static string URL_VDS_STREAM_SAVE_PIC = EncodedStrings.StringTable.Get(404822);

		public static string URL_INIT_VDS = EncodedStrings.StringTable.Get(404936);
		
        public static string URL_AUDIO_ENABLE = EncodedStrings.StringTable.Get(404982);

        public static string URL_ROTATE_CONFIG = EncodedStrings.StringTable.Get(405092);

        public static string URL_AUTO_SYNC_CLIP = EncodedStrings.StringTable.Get(405152);

        public static string URL_SYNC_CLIP_MODE = EncodedStrings.StringTable.Get(405246);
		
        public static string URL_PING = EncodedStrings.StringTable.Get(405348);
		
        public static string URL_CHECKLOGIN = EncodedStrings.StringTable.Get(405386);
		
        public static string URL_QUERY_MORE_LAN = EncodedStrings.StringTable.Get(405584);
		
        public static string URL_QUERY_JSONPARAM = EncodedStrings.StringTable.Get(405618);
		
        public static string URL_QUERY_MORE_WAN = EncodedStrings.StringTable.Get(405642);
		
        public static string URL_REQUESTMANY_LAN = EncodedStrings.StringTable.Get(405698);
		
        public static string URL_REQUESTMANY_WAN = EncodedStrings.StringTable.Get(405740);
		
        public static string URL_GET_CONTACTSTATE = EncodedStrings.StringTable.Get(405804);
		
        public static string URL_GET_CONTACT_ALL = EncodedStrings.StringTable.Get(405880);
		
        public static string URL_GET_CONTACT_PICTURE = EncodedStrings.StringTable.Get(405928);
		
        /// <summary>
        /// This field reads its own key, separate from URL_GET_CONTACT_PICTURE, so the two start
        /// with independent values.
        /// </summary>
        public static string URL_GET_CONTACT_PICTURE2 = EncodedStrings.StringTable.Get(406268);
		
        public static string URL_Get_Contact_Picture_Lan = EncodedStrings.StringTable.Get(406632);
		
        public static string URL_SEARCH_SMS_BY_CONTENT = EncodedStrings.StringTable.Get(406692);
		
        public static string URL_SEARCH_SMS_BY_NAME = EncodedStrings.StringTable.Get(406746);
		
        public static string URL_DEL_SMS_SINGLE = EncodedStrings.StringTable.Get(406834);
		
        public static string URL_GET_SMSGROUP = EncodedStrings.StringTable.Get(406888);
		
        public static string URL_GET_SMS = EncodedStrings.StringTable.Get(406976);
		
        public static string URL_GET_SMS_SID = EncodedStrings.StringTable.Get(407108);

        public static string URL_GET_SMS_OVERVIEW = EncodedStrings.StringTable.Get(407218);

        public static string URL_CLEAR_UNREAD_GROUP = EncodedStrings.StringTable.Get(407262);

        public static string URL_CLEAR_UNREAD_MESSAGE = EncodedStrings.StringTable.Get(407322);

        public static string URL_DELETE_GROUP = EncodedStrings.StringTable.Get(407368);

        /// <summary>
        /// This field reads key 406834, the same key as URL_DEL_SMS_SINGLE, so both start with
        /// whatever Get returns for that key. They are still separate fields, so reassigning one
        /// leaves the other unchanged.
        /// </summary>
        public static string URL_DELETE_MESSAGE = EncodedStrings.StringTable.Get(406834);

        public static string URL_DELETE_MESSAGE_LIST = EncodedStrings.StringTable.Get(407422);

        public static string URL_GET_SMSGROUP_FROM_PHONE = EncodedStrings.StringTable.Get(407494);
		
        public static string URL_SEND_SINGLE_SMS = EncodedStrings.StringTable.Get(407574);

        public static string URL_SEND_SINGLE_SMS_NUMBER = EncodedStrings.StringTable.Get(407646);

        public static string URL_CALL_GET_CALLLOG = EncodedStrings.StringTable.Get(407768);
		
        public static string URL_CALL_DELETE_CALLLOG = EncodedStrings.StringTable.Get(407864);
		
        public static string URL_CALL_ANSWER_CALL = EncodedStrings.StringTable.Get(407918);
		
        public static string URL_CALL_END_CALL = EncodedStrings.StringTable.Get(407974);
		
        public static string URL_CALL_MUTE_CALL = EncodedStrings.StringTable.Get(408024);
		
        public static string URL_GET_CALLSTATE = EncodedStrings.StringTable.Get(408068);

        public static string URL_GET_NOTIFY_BACKLIST = EncodedStrings.StringTable.Get(408116);

        public static string URL_NOTIFY_ACTION_SINGLE = EncodedStrings.StringTable.Get(408188);

        public static string URL_NOTIFY_BLACKLIST_ADD = EncodedStrings.StringTable.Get(408318);

        public static string URL_NOTIFY_BLACKLIST_REMOVE = EncodedStrings.StringTable.Get(408410);

        public static string URL_NOTIFY_CLEAR_ALL = EncodedStrings.StringTable.Get(408508);

        public static string URL_NOTIFY_CLEAR_SINGLE = EncodedStrings.StringTable.Get(408572);

        public static string URL_NOTIFY_CLICK_SINGLE = EncodedStrings.StringTable.Get(408724);

        public static string URL_NOTIFY_GET_REPLY_ICON = EncodedStrings.StringTable.Get(408830);

        /// <summary>
        /// This field reads key 408116, the same key as URL_GET_NOTIFY_BACKLIST, so the two names
        /// start out holding the result of one key.
        /// </summary>
        public static string URL_NOTIFY_GET_BLACKLIST = EncodedStrings.StringTable.Get(408116);

        public static string URL_NOTIFY_QUICK_REPLY = EncodedStrings.StringTable.Get(408922);

        public static string URL_AIRCLOUD_ASK_UTS = EncodedStrings.StringTable.Get(409108);

        public static string URL_AIRCLOUD_ASK_LIST = EncodedStrings.StringTable.Get(409184);

        public static string URL_AIRCLOUD_ASK_FILE = EncodedStrings.StringTable.Get(409350);

        public static string URL_AIRCLOUD_FILE_STATUS = EncodedStrings.StringTable.Get(409474);

        public static string URL_AIRCLOUD_CONNECT_STATUS = EncodedStrings.StringTable.Get(409592);
		
        public static string URL_AIRCLOUD_CANCEL = EncodedStrings.StringTable.Get(409676);

        public static string URL_AIRCLOUD_BACKUP_STATUS = EncodedStrings.StringTable.Get(409720);

        /// <summary>
        /// The AirCloud group from URL_AIRCLOUD_ASK_UTS down to this heartbeat field uses a run of
        /// distinct keys, each read once.
        /// </summary>
        public static string URL_SEND_AIRCLOUD_HEARTBEAT = EncodedStrings.StringTable.Get(409824);
		
        public static string URL_CLIPBOARD_SET = EncodedStrings.StringTable.Get(409874);
		
        public static string URL_CLIPBOARD_GET = EncodedStrings.StringTable.Get(409928);
		
        public static string URL_GET_IMECONFIG = EncodedStrings.StringTable.Get(409982);
		
        public static string URL_DOWNLOAD_INSTALL = EncodedStrings.StringTable.Get(410042);

        public static string URL_FEEDBACK_SENDLOG = EncodedStrings.StringTable.Get(410154);

        /// <summary>
        /// Most File entries come in pairs, one with V21 in its name and one without, and each
        /// member of a pair reads its own key. Neither value is derived from the other, so a caller
        /// picks a path by choosing which field to read.
        /// </summary>
        public static string URL_File_V21_Query_Uri = EncodedStrings.StringTable.Get(410238);
		
        public static string URL_File_Video_Thumbnail = EncodedStrings.StringTable.Get(410318);
		
        public static string URL_File_V21_Thumbnail = EncodedStrings.StringTable.Get(410376);
		
        public static string URL_File_Thumbnail = EncodedStrings.StringTable.Get(410432);
		
        public static string URL_File_V21_Query = EncodedStrings.StringTable.Get(410480);
		
        public static string URL_File_Query = EncodedStrings.StringTable.Get(410608);
		
        public static string URL_File_Overview = EncodedStrings.StringTable.Get(410684);
		
        public static string URL_File_V21_Export = EncodedStrings.StringTable.Get(410734);
		
        public static string URL_File_Export = EncodedStrings.StringTable.Get(410784);
		
        /// <summary>
        /// URL_File_Dir_Upload_State and URL_File_Upload_Dir have no V21 counterpart, unlike the
        /// paired entries around them.
        /// </summary>
        public static string URL_File_Dir_Upload_State = EncodedStrings.StringTable.Get(410826);
		
        public static string URL_File_Upload_Dir = EncodedStrings.StringTable.Get(410972);
		
        public static string URL_File_V21_CreateDir = EncodedStrings.StringTable.Get(411022);
		
        public static string URL_File_CreateDir = EncodedStrings.StringTable.Get(411180);
		
        public static string URL_File_V21_Delete = EncodedStrings.StringTable.Get(411286);
		
        public static string URL_File_Delete = EncodedStrings.StringTable.Get(411336);
		
        public static string URL_File_V21_Rename = EncodedStrings.StringTable.Get(411378);
		
        public static string URL_File_Rename = EncodedStrings.StringTable.Get(411584);
		
        public static string URL_File_V21_Moveto = EncodedStrings.StringTable.Get(411782);
		
        public static string URL_File_Moveto = EncodedStrings.StringTable.Get(412032);
		
        /// <summary>
        /// This is the only media-orientation entry, and it reads its own key separate from the
        /// File pairs above it.
        /// </summary>
        public static string URL_File_Media_Image_Set_Orientation_V2 = EncodedStrings.StringTable.Get(412274);

        public static string URL_EDIT_BY_PATCH = EncodedStrings.StringTable.Get(412354);

        /// <summary>
        /// The Camera_ fields use mixed-case names, while the streaming camera fields below use
        /// upper-case names. Every one of them reads its own key, so the two sets never share a
        /// value.
        /// </summary>
        public static string URL_Camera_Start = EncodedStrings.StringTable.Get(412392);
		
        public static string URL_Camera_Frame2 = EncodedStrings.StringTable.Get(412436);
		
        public static string URL_Camera_Stop = EncodedStrings.StringTable.Get(412510);
		
        public static string URL_Camera_Pause = EncodedStrings.StringTable.Get(412552);
		
        public static string URL_Camera_Switch = EncodedStrings.StringTable.Get(412596);
		
        public static string URL_Camera_Take_Pic = EncodedStrings.StringTable.Get(412642);
		
        public static string URL_Camera_Flash = EncodedStrings.StringTable.Get(412754);
		
        /// <summary>
        /// URL_Camera_Frame and URL_Camera_Frame2 read different keys, so code that switches
        /// between them is choosing between two independent values.
        /// </summary>
        public static string URL_Camera_Frame = EncodedStrings.StringTable.Get(412836);
		
        public static string URL_CAMERA_STREAMING_TAKE_PIC = EncodedStrings.StringTable.Get(412880);

        public static string URL_CAMERA_STREAM_SWITCH = EncodedStrings.StringTable.Get(412990);

        /// <summary>
        /// As the last initializer in the class, this field is assigned after every other static
        /// field here.
        /// </summary>
        public static string URL_CAMERA_STREAM_OPEN_FLASH = EncodedStrings.StringTable.Get(413050);
    }
}
