/*
 * Holds one certificate's provisioning-profile data, optionally paired with an ad hoc variant held
 * in AdHoc. Setting ExistP12 also sets it on AdHoc when one is attached, so the pair stays in
 * step. The constructor gives a fresh instance empty strings, DateTime.MinValue dates and new
 * empty lists, so none of these start out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace quameVik.CoreModule
{
    public class CertInfo
    {
        public string CertName; //显示在表格中的cert名字.并不一定是证书名称
        public string ProvisonFilePath;
        public string ProvisonFilePathAdHoc; //adhoc的profile文件
        public bool ExistP12 {
            get {
                return _existP12;
            }
            set {
                if (AdHoc != null) {
                    // Each AdHoc's setter does the same, so the value travels down the whole AdHoc
                    // chain.
                    AdHoc.ExistP12 = value;
                }
                _existP12 = value;
            }
        }
        public string ProvisonName; //描述文件名称
        public string TeamName;  //证书名称,证书描述中显示的全名
        public string TeamIdentifier;
        public string ApplicationIdentifier; //描述文件的bundleID
        public string Entitlements; //描述文件中的Entitlements
        public bool IsAdHoc //是否用adhoc授权
        {
            get
            {
                bool isAdhoc = false;
                // Both tests must pass, and the text match is case-sensitive: CertName "Dist Ad
                // Hoc" with no provisioned devices gives false, and "Dist ad hoc" with devices
                // also gives false.
                if (CertName.Contains("Ad Hoc") && ProvisionedDevices.Count > 0)
                {
                    isAdhoc = true;
                }
                return isAdhoc;
            }
        }
        public DateTime ExpirationDate;
        public DateTime CreationDate;
        public bool ProvisionsAllDevices;
        public List<string> ProvisionedDevices;
        public List<string> CertContent;
        public string Channel;
        public string Description;
        public bool Updatesku;
        public bool ResignAddSyncKit;
        public bool addGameTipValue;
        public bool IsGameChanel;
        public bool ExistMC;
        public bool IsNewest;
        private bool _existP12;
        public CertInfo AdHoc;

        public CertInfo()
        {
            CertName = string.Empty;
            ProvisonFilePath = string.Empty;
            ProvisonFilePathAdHoc = string.Empty;
            ProvisonName = string.Empty;
            TeamName = string.Empty;
            TeamIdentifier = string.Empty;
            ApplicationIdentifier = string.Empty;
            Entitlements = string.Empty;
            ExpirationDate = DateTime.MinValue;
            CreationDate = DateTime.MinValue;
            ProvisionedDevices = new List<string>();
            CertContent = new List<string>();
            Channel = string.Empty;
            Description = string.Empty;
            // These two flags start true, while the other bools keep the default false.
            ExistMC = true;
            IsNewest = true;
        }
    }
}
