using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using Foundation;

namespace quameVik.CoreModule
{
    /// <summary>
    /// Reads the keychain's signing certificates and the cached provisioning profiles into static
    /// tables shared by every caller, and pairs each profile with its certificate.
    /// </summary>
    public class CertHelper
    {
        #region Const Field

        /// <summary>
        /// 证书状态
        /// </summary>
        private static Dictionary<string, bool> dictCertState = new Dictionary<string, bool>();

        private static Dictionary<string, CertInfo> dictCert = new Dictionary<string, CertInfo>();

        private static Dictionary<string, CertInfo> dictProvision = new Dictionary<string, CertInfo>();

        #endregion

        #region Constructor

        public CertHelper()
        {
        }

        #endregion

        #region Public Properties

        public static Dictionary<string, bool> DictCertState
        {
            get
            {
                return dictCertState;
            }
        }

        public static Dictionary<string, CertInfo> DictCert
        {
            get
            {
                return dictCert;
            }
        }

        public static Dictionary<string, CertInfo> DictProvision
        {
            get
            {
                return dictProvision;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the distinct certificate names in shell output order, and rebuilds DictCertState
        /// from the same output.
        /// </summary>
        private static List<string> InnerLoadCert()
        {
            List<string> listCert = new List<string>();

            string strResult = CertProfile.ShellFindCerts();

            string[] infos = strResult.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            dictCertState.Clear();

            foreach (string info in infos)
            {
                // The name is the second piece when the line is split on double quotes, so lines
                // with fewer than two pieces are skipped.
                string[] tmpResult = info.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);

                if (tmpResult.Length >= 2)
                {
                    string key = tmpResult[1];
                    if (!listCert.Contains(key))
                    {
                        listCert.Add(tmpResult[1]);
                    }

                    // True means this line lacks the revoked marker.
                    bool blnRevoked = !info.Contains("CSSMERR_TP_CERT_REVOKED");

                    // Once any line for a name is true, later lines cannot set it back to false,
                    // so one unrevoked entry wins over revoked duplicates.
                    if (!dictCertState.ContainsKey(key) || !dictCertState[key])
                    {
                        dictCertState[key] = blnRevoked;
                    }
                }
            }

            return listCert;
        }

        /// <summary>
        /// Returns one entry per certificate name, keyed by that name. DictProvision keeps every
        /// parsed profile, keyed by file path.
        /// </summary>
        public static Dictionary<string, CertInfo> GetProvisions(List<string> listCert)
        {
            Dictionary<string, CertInfo> dict = new Dictionary<string, CertInfo>();

            dictProvision.Clear();

            string strDirectory = Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.LibraryDirectory, NSSearchPathDomain.User, true)[0], "com.apple.dt.xcode/Provisioning Profiles");
            if (Directory.Exists(strDirectory))
            {
                string[] files = Directory.GetFiles(strDirectory);

                foreach (string file in files)
                {
                    string strXML = File.ReadAllText(file, Encoding.UTF8);

                    string teamName = CoreFoundation.Utility.SearchXmlByKeyAsString(strXML, "TeamName");
                    // Files without a TeamName are skipped and never reach DictProvision.
                    if (!string.IsNullOrEmpty(teamName))
                    {
                        CertInfo cert = new CertInfo();

                        cert.TeamName = teamName;
                        cert.ProvisonFilePath = file;
                        cert.ProvisonName = CoreFoundation.Utility.SearchXmlByKeyAsString(strXML, "Name");
                        cert.TeamIdentifier = CoreFoundation.Utility.SearchXmlByKeyAsArray(strXML, "TeamIdentifier", "string")[0];
                        cert.Entitlements = CoreFoundation.Utility.SearchXmlByKeyAsString(strXML, "Entitlements", "ApplicationIdentifierPrefix");
                        cert.CreationDate = CoreFoundation.Utility.SearchXmlByKeyAsDateTime(strXML, "CreationDate");
                        cert.ExpirationDate = CoreFoundation.Utility.SearchXmlByKeyAsDateTime(strXML, "ExpirationDate");
                        cert.CertContent = CoreFoundation.Utility.SearchXmlByKeyAsArray(strXML, "DeveloperCertificates", "data");

                        cert.ProvisionsAllDevices = CoreFoundation.Utility.SearchXmlByKeyAsBoolean(strXML, "ProvisionsAllDevices");
                        cert.ProvisionedDevices = CoreFoundation.Utility.SearchXmlByKeyAsArray(strXML, "ProvisionedDevices", "string");
                        cert.ApplicationIdentifier = CoreFoundation.Utility.SearchXmlByKeyAsString(strXML, "application-identifier");

                        cert.ExistMC = true;

                        // A profile may embed several certificates. The first one found in the
                        // keychain list becomes its certificate.
                        List<string> internalName = QueryCertName(cert.CertContent);
                        if (internalName.Count == 0)
                        {
                            continue;
                        }
                        foreach (string name in internalName)
                        {
                            if (listCert.Contains(name))
                            {
                                cert.CertName = name;
                                cert.ExistP12 = true;
                                break;
                            }
                        }

                        //未找到，证书已删除
                        if (string.IsNullOrEmpty(cert.CertName))
                        {
                            //取最后一个
                            cert.CertName = internalName[internalName.Count - 1];
                            cert.ExistP12 = false;
                        }

                        dictProvision[file] = cert;

                        // On a clash, the non-AdHoc profile is the primary entry and the AdHoc
                        // profile hangs off it through AdHoc.
                        if (dict.ContainsKey(cert.CertName))
                        {
                            CertInfo existCert = dict[cert.CertName];

                            if (existCert.IsAdHoc && !cert.IsAdHoc)
                            {
                                dict[cert.CertName] = cert;

                                cert.ProvisonFilePathAdHoc = existCert.ProvisonFilePath;
                                cert.AdHoc = existCert;
                            }
                            else if (!existCert.IsAdHoc && cert.IsAdHoc)
                            {
                                if (existCert.AdHoc == null)
                                {
                                    existCert.ProvisonFilePathAdHoc = cert.ProvisonFilePath;
                                    existCert.AdHoc = cert;
                                }
                                else
                                {
                                    // Between AdHoc profiles, the later CreationDate is attached.
                                    // The other one is flagged not newest only if the application
                                    // identifiers match.
                                    if (existCert.AdHoc.CreationDate >= cert.CreationDate)
                                    {
                                        if (cert.ApplicationIdentifier == existCert.ApplicationIdentifier)
                                        {
                                            cert.IsNewest = false;
                                        }
                                    }
                                    else
                                    {
                                        if (cert.ApplicationIdentifier == existCert.ApplicationIdentifier)
                                        {
                                            existCert.AdHoc.IsNewest = false;
                                        }
                                        existCert.ProvisonFilePathAdHoc = cert.ProvisonFilePath;
                                        existCert.AdHoc = cert;
                                    }
                                }
                            }
                            else
                            {
                                // Both profiles are of the same kind. With a matching identifier,
                                // the later ExpirationDate stays in the table, and a tie goes to
                                // the newer file. With different identifiers, the first one read
                                // is kept.
                                if (cert.ApplicationIdentifier == existCert.ApplicationIdentifier)
                                {
                                    if (existCert.ExpirationDate <= cert.ExpirationDate)
                                    {
                                        dict[cert.CertName] = cert;
                                    }
                                    else
                                    {
                                        // Points existCert at the loser so the next line flags the
                                        // right object.
                                        existCert = cert;
                                    }
                                    existCert.IsNewest = false;
                                }
                            }
                        }
                        else
                        {
                            dict.Add(cert.CertName, cert);
                        }
                    }
                }
            }

            return dict;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the cached table unless blnReload is true or the cache is empty.
        /// </summary>
        public static Dictionary<string, CertInfo> LoadCert(bool blnReload = false)
        {
            if (!blnReload && dictCert.Count > 0)
            {
                return dictCert;
            }

            List<string> listCert = InnerLoadCert();

            // Sorting makes the added profile-less entries follow name order.
            listCert.Sort();

            Dictionary<string, CertInfo> dict = GetProvisions(listCert);

            foreach (string cert in listCert)
            {
                // Keychain certificates with no profile get an entry with ExistMC false.
                if (!dict.ContainsKey(cert))
                {
                    CertInfo item = new CertInfo();

                    item.CertName = cert;
                    item.ExistMC = false;
                    item.ExistP12 = true;

                    dict[cert] = item;
                }
            }

            dictCert.Clear();
            dictCert = dict;

            return dict;
        }

        /// <summary>
        /// Each base64 certificate is written to a temp file so the shell tool can read its name.
        /// The first failure is logged and stops the loop, so the names read so far are returned
        /// and the list may be short.
        /// </summary>
        public static List<string> QueryCertName(List<string> listCert)
        {
            List<string> certs = new List<string>();
            try
            {
                foreach (string cert in listCert)
                {
                    byte[] bytes = Convert.FromBase64String(cert);

                    string tmpFile = CoreFoundation.Folder.GetTempFilePath();

                    File.WriteAllBytes(tmpFile, bytes);

                    certs.Add(CertProfile.ShellQueryCert(tmpFile));

                    File.Delete(tmpFile);
                }
            }
            catch (Exception ex)
            {
                CoreFoundation.Common.LogException(ex.ToString(), "CertHelper.QueryCertName");
            }

            return certs;
        }

        /// <summary>
        /// Names already starting with "iPhone " are returned as they are. For example, "Team X"
        /// becomes "iPhone Distribution: Team X", or "iPhone Developer: Team X" when
        /// blnDistribution is false.
        /// </summary>
        public static string ConvertToCertName(string teamName, bool blnDistribution = true)
        {
            string certName = string.Empty;
            if (teamName.StartsWith("iPhone "))
            {
                certName = teamName;
            }
            else
            {
                certName = (blnDistribution ? "iPhone Distribution: " : "iPhone Developer: ") + teamName;
            }

            return certName;
        }

        #endregion
    }
}
