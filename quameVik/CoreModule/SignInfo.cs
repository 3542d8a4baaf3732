/*
 * Holds the settings and working state of one signing task. This covers fixed configuration file
 * names, certificate and profile bytes, source and destination locations, bundle identifiers,
 * version strings, and flags that switch steps on or off. Most members are public fields
 * defaulting to empty strings, and a few flags default to true. Clone copies only a chosen subset
 * of the fields into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace quameVik.CoreModule
{
    /// <summary>
    /// 签名库
    /// </summary>
    public class SignInfo
    {


        /// <summary>
        /// 推广包的配置文件
        /// </summary>
        public static string TuiChannelFileName
        {
            // Fixed file name that goes with TuiChannelKey and TuiChannelIV below; each of these
            // getters returns the same literal on every read.
            get { return "tuichanel"; }
        }

        /// <summary>
        /// 推广包配置文件密钥
        /// </summary>
        public static string TuiChannelKey
        {
            get { return "YOUR_TUI_CHANNEL_KEY"; }
        }


        /// <summary>
        /// 推广包配置文件初始化向量
        /// </summary>
        public static string TuiChannelIV
        {
            get { return "YOUR_TUI_CHANNEL_IV"; }
        }

        /// <summary>
        /// 游戏渠道包配置文件
        /// </summary>
        public static string GameChannelFileName
        {
            get { return "gamechanel"; }
        }

        public static string GameChannelKey
        {
            get { return "YOUR_GAME_CHANNEL_KEY"; }
        }

        /// <summary>
        /// 推广包的配置文件
        /// </summary>
        public static string TuiConfigPlist
        {
            get { return "bundle.plist"; }
        }

        public static string MobilProvision
        {
            get
            {
                return "embedded.mobileprovision";
            }
        }

        /// <summary>
        /// AppleID is not copied by Clone, so a cloned task starts with it empty.
        /// </summary>
        public string AppleID = string.Empty;

        /// <summary>
        /// 设备UDID
        /// </summary>
        public string UDID = string.Empty;

        /// <summary>
        /// 开发者账号
        /// </summary>
        public string TeamId = string.Empty;

        /// <summary>
        /// 是否预发布
        /// </summary>
        public bool PrePublish;

        /// <summary>
        /// 任务下载后休息时间
        /// </summary>
        public int SleepTime = 1000;

        /// <summary>
        /// 签名任务ID
        /// </summary>
        public int TaskID;

        /// <summary>
        /// 服务器验证的Key
        /// </summary>
        public String IniKey = string.Empty;

        /// <summary>
        /// Neither IniFile nor IniKey is carried over by Clone.
        /// </summary>
        public String IniFile = string.Empty;

        /// <summary>
        /// p12的私钥 
        /// </summary>
        public byte[] CertPrivateKey;

        /// <summary>
        /// 苹果证书.cer
        /// </summary>
        public byte[] CertContent;

        /// <summary>
        /// 中间证书
        /// </summary>
        public byte[] CertOther;

        /// <summary>
        /// 描述文件.provisioning
        /// </summary>
        public byte[] ProfileData;

        /// <summary>
        /// 服务器证书
        /// </summary>
        public byte[] ServerData;


        /// <summary>
        /// 服务器配置文件节点内容
        /// </summary>
        public string TuiChannelContent = string.Empty;

        /// <summary>
        /// Copied by Clone together with TuiChannelContent, whereas the channel file names and keys
        /// are static and shared by every instance.
        /// </summary>
        public string GameChannelContent = string.Empty;


        #region 地址

        /// <summary>
        /// 源文件FTP地址 ftp://
        /// </summary>
        public string SrcHostUrl = string.Empty;

        /// <summary>
        /// 签名后的文件上传FTP地址
        /// </summary>
        public string DesHostUrl = string.Empty;

        /// <summary>
        /// 远程Ipa文件所在目录
        /// </summary>
        public String SrcPathDir = string.Empty;

        /// <summary>
        /// 签名之前的Ipa文件存放目录
        /// </summary>
        public String DesPathDir = string.Empty;

        /// <summary>
        /// 下载的文件路径
        /// </summary>
        public String SrcFileIPA = string.Empty;

        /// <summary>
        /// 签名之后的本地文件路径
        /// </summary>
        public String DesFileIPA = string.Empty;

        /// <summary>
        /// 服务器的文件路径
        /// </summary>
        public String SrcFileIPAOnServer = string.Empty;

        /// <summary>
        /// 签名之后的服务器文件路径
       /// </summary>
        public String DesFileIPAOnServer = string.Empty;

        /// <summary>
        /// 签名后的文件所在目录
        /// </summary>
        public String DesPathDirOnServer = string.Empty;

        /// <summary>
        /// 打包文件提取地址
        /// </summary>
        public String SrcUrl = string.Empty;
        /// <summary>
        /// Of the fields in this region, Clone copies only DesPathDir and SrcFileIPA; DesUrl and
        /// the rest start empty in a clone.
        /// </summary>
        public String DesUrl = string.Empty;
        #endregion

        /// <summary>
        /// 包ID
        /// </summary>
        public string SKU = string.Empty;

        /// <summary>
        /// The entitlement content, team id and both path fields are not copied by Clone.
        /// </summary>
        public string Entitlements = string.Empty;

        public string EntitleTeamId = string.Empty;

        public string EntitlementsPath = string.Empty;
        public string EntitlementsPathEmpty = string.Empty;

        /// <summary>
        /// Each instance, clones included, gets its own empty ErrMsg and its own new StringBuilder
        /// for Log, so a task and its clone never share log text.
        /// </summary>
        public string ErrMsg = String.Empty;

        public StringBuilder Log = new StringBuilder();

        /// <summary>
        /// OldSKU, NewSKU and SrcSKU start empty in a clone; of the SKU fields, only ServerSKU is
        /// copied.
        /// </summary>
        public string OldSKU = string.Empty;

        public string NewSKU = string.Empty;

        public string SrcSKU = string.Empty;

        /// <summary>
        /// Clone copies each of these flags; every one defaults to false except VerifySignature.
        /// </summary>
        public bool CheckSignList;

        public bool InsertSyncKit;

        public bool IsGameChanel;

        public bool AutoDeleteAfterSuccess;

        public bool InsertPlugin;

        public bool IsShiWan;

        /// <summary>
        /// Defaults to true, so this flag is on unless a caller clears it.
        /// </summary>
        public bool VerifySignature = true;

        /// <summary>
        /// An int rather than a bool, defaulting to 0; Clone copies it.
        /// </summary>
        public int InsertTBGameFlag;

        /// <summary>
        /// 选择的证书名称
        /// </summary>
        public string CertName = string.Empty;

        /// <summary>
        /// 选择的团队名称
        /// </summary>
        public string TeamName = string.Empty;

        /// <summary>
        /// 选中的渠道列表
        /// </summary>
        public string ChanelList = string.Empty;

        /// <summary>
        /// ProvisionPath is not copied by Clone; of the selection fields above, Clone copies
        /// CertName and ChanelList but not TeamName.
        /// </summary>
        public string ProvisionPath = string.Empty;

        /// <summary>
        /// 来源渠道
        /// </summary>
        public string SourceChanel = "";

        /// <summary>
        /// 服务器获取到的进行签名的最终显示名称
        /// </summary>
        public string ServerDisplayName = string.Empty;
        /// <summary>
        /// 服务器获取到的进行签名的最终内部名称
        /// </summary>
        public string ServerSKU = string.Empty;
        /// <summary>
        /// 最终Ipa的版本号
        /// </summary>
        public string CFBundleShortVersionString = string.Empty;
        /// <summary>
        /// 最终Ipa的Build版本号
        /// </summary>
        public string CFBundleVersion = string.Empty;
        /// <summary>
        /// 应用显示名称判断
        /// </summary>
        public string CFBundleDisplayName = string.Empty;

        /// <summary>
        /// Clone copies both SourceTrue and SourceFalse.
        /// </summary>
        public string SourceTrue = string.Empty;

        public string SourceFalse = string.Empty;

        /// <summary>
        /// 描述
        /// </summary>
        public string Description = string.Empty;

        /// <summary>
        /// 错误邮件提醒地址
        /// </summary>
        public List<string> MailList = new List<string>();

        /// <summary>
        /// Computed on each read from UnzipFolder plus "_tbBak"; for example, "/tmp/app" gives
        /// "/tmp/app_tbBak".
        /// </summary>
        public string UnzipBakFolder
        {
            get { return UnzipFolder + "_tbBak"; }
        }

        /// <summary>
        /// 签名过程
        /// </summary>
        public string LogDir = string.Empty;

        /// <summary>
        /// 是否修改签名新建文件夹
        /// </summary>
        public bool CreateCertFolder = true;

        /// <summary>
        /// 是否是AdHoc方式
        /// </summary>
        public bool SignAdHoc;


        /// <summary>
        /// Dylib路径
        /// </summary>
        public string DylibPath = string.Empty;

        /// <summary>
        /// 是否保持源文件名不变，源文件以TEST开头则保持源文件名
        /// </summary>
        public bool KeepSourceFileName;

        /// <summary>
        /// Changing UnzipFolder also changes UnzipBakFolder, because that path is derived on read.
        /// </summary>
        public String UnzipFolder = string.Empty;

        public bool KeepTuicfPlist;
        /// <summary>
        /// 是否是Mac App
        /// </summary>
        public bool IsMacApp;


        /// <summary>
        /// 是否空权限
        /// </summary>
        public bool IsEmptyEntitlement;

        /// <summary>
        /// DirApp is not copied by Clone.
        /// </summary>
        public string DirApp = string.Empty;

        /// <summary>
        /// Copies a fixed subset of fields. Certificate and profile bytes, server paths,
        /// entitlement fields, SKUs other than ServerSKU, TaskID, SleepTime, MailList and the logs
        /// keep their defaults in the copy.
        /// </summary>
        public SignInfo Clone()
        {
            SignInfo item = new SignInfo()
            {
                SrcFileIPA = this.SrcFileIPA,
                CertName = this.CertName,
                ServerSKU = this.ServerSKU,
                ServerDisplayName = this.ServerDisplayName,
                ChanelList = this.ChanelList,
                DesPathDir = this.DesPathDir,
                SourceTrue = this.SourceTrue,
                SourceFalse = this.SourceFalse,
                InsertSyncKit = this.InsertSyncKit,
                CheckSignList = this.CheckSignList,
                IsGameChanel = this.IsGameChanel,
                AutoDeleteAfterSuccess = this.AutoDeleteAfterSuccess,
                InsertPlugin = this.InsertPlugin,
                IsShiWan = this.IsShiWan,
                VerifySignature = this.VerifySignature,
                CFBundleVersion = this.CFBundleVersion,
                CFBundleShortVersionString = this.CFBundleShortVersionString,
                CFBundleDisplayName = this.CFBundleDisplayName,
                Description = this.Description,
                TeamId = this.TeamId,
                TuiChannelContent = this.TuiChannelContent,
                GameChannelContent = this.GameChannelContent,
                InsertTBGameFlag = this.InsertTBGameFlag,
                LogDir = this.LogDir,
                CreateCertFolder = this.CreateCertFolder,
                SignAdHoc = this.SignAdHoc,
                DylibPath = this.DylibPath,
                KeepSourceFileName = this.KeepSourceFileName,
                UnzipFolder = this.UnzipFolder,
                KeepTuicfPlist = this.KeepTuicfPlist,
                IsMacApp = this.IsMacApp,
                IsEmptyEntitlement = this.IsEmptyEntitlement
            };
            return item;
        }
    }
}
