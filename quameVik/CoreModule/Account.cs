using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace quameVik.CoreModule
{
    public class AccountInfo : IComparer<AccountInfo>
    {
        public string Account = string.Empty, Password = string.Empty, Url = string.Empty;
        public bool InChina = true;
        public ResultCode Code = ResultCode.Success;
        public long Num;
        public long MaxNum;
        public Int32 IsActive = 2;
        public string ErrorMsg = string.Empty;

        public bool HasCheckAgreement = false, HasCheckMemberShip = false;

        public DateTime PayExpiry = DateTime.MinValue;

        public bool UpdatePayExpiry = false;

        public bool hasAddFrameListener = false;
        public bool isDeveloperHomePageLoaded = false, isLoadPageLoaded = false, reviewAgreementPageLoaded = false, reviewAgreeed = false;
        public bool dalay10s = false;
        public bool hasAddFramcompletedeListener = false;

        public List<string> ListVerifyCode = new List<string>();

        /// <summary>
        /// Orders by Code, with higher values first. Ties are broken by PayExpiry, earlier first,
        /// counted in whole days. Convert.ToInt32 rounds half to even, so a 0.5-day gap counts as
        /// equal and 1.6 days counts as 2.
        /// </summary>
        public int Compare(AccountInfo x, AccountInfo y)
        {
            int result = -(x.Code - y.Code);
            if (result == 0)
            {
                result = Convert.ToInt32(x.PayExpiry.Subtract(y.PayExpiry).TotalDays);
            }

            return result;
        }
    }

    public class AccountInfoCompare : IComparer<AccountInfo>
    {
        public int Compare(AccountInfo x, AccountInfo y)
        {
            int result = -(x.Code - y.Code);
            if (result == 0)
            {
                // An account with IsActive -1203 sorts after the other one. When both have it, x
                // is placed after y.
                if (x.IsActive == -1203)
                {
                    result = 1;
                }
                else if (y.IsActive == -1203)
                {
                    result = -1;
                }
                else
                {
                    // Same day-based tie-break as AccountInfo.Compare.
                    result = Convert.ToInt32(x.PayExpiry.Subtract(y.PayExpiry).TotalDays);
                }
            }

            return result;
        }
    }
}
