/// <summary>
/// 代表当前登录的用户对象。涉及到用户基本信息和其他数据。
/// </summary>
using System;
using System.Text;

using Foundation;
using Serilog;

namespace GarroVik {
	public class AirUser {
		public string PersonImageFile { get; set; }

		public string SessionToken { get; set; } // 登录成功后获取，每次通讯请求都要使用

		public string AccountId{ get; set; }  // 服务器上的唯一标识，供服务器和客户端使用

		public string Name{ get; set; }

		public string NickName{ get; set; } //点名字帐户切换界面右侧的名字修改跳转的用户名

		public string Account{ get; set; }

        public bool IsRecurring{ get; set; } // 是否是订阅用户

        public bool MailVerify { get; set; } // 邮箱是否验证

        public string Logo_Url{ get; set; }  // 头像地址，desktop用
        public string DeviceID{ get; set; }

        public bool NeedPhoneVerify { get; set; } 

		public string AppLastModify{ get; set; }  // 上次修改的内容

		public string Unique_id{ get; set; }

		public string Country{ get; set; }

        /// <summary>
        /// Team accounts need VIP status and a team that is not abnormal; other accounts need only
        /// VIP. For example, a Team user with IsVip true and Team.Status Abnormal gets false.
        /// </summary>
        public bool AllowRemoteConnect {
            get {
                if (IsTeam) {
                    return IsVip && !IsTeamAbnormal;
                }
                return IsVip;
            }
        }

        public bool OutOrder { get; set; }//是否过期

        public bool IsVip { get; set; } //是否为VIP

        /// <summary>
        /// Depends only on IsVip; OutOrder and UserType do not affect it.
        /// </summary>
        public bool IsFree {
            get { return !IsVip; }
        }
        /// <summary>
        /// Team-type users count as advanced even without VIP.
        /// </summary>
        public bool IsAdvanced {
            get {
                return IsVip || UserType == UserTypeEnum.Team;
            }
        }

        public CastFeatureTypeEnum FeatureType { get; set; }

        public UserTypeEnum UserType { get; set; }

        public bool IsTeamOwner {
            // The Team getter never returns null, so a user with no assigned team data is checked
            // against a freshly constructed Team.
            get { return UserType == UserTypeEnum.Team && Team?.Role == UserRoleEnum.Owner; }
        }

        public bool IsTeamAbnormal {
            get { return UserType == UserTypeEnum.Team && IsVip && Team?.Status == TeamStatusEnum.Abnormal; }
        }

        public bool IsTeam {
            get { return UserType == UserTypeEnum.Team; }
        }

        /// <summary>
        /// Returns display text for the account type: one value for Team accounts and another for
        /// every other UserType.
        /// </summary>
        public string UserTypeValue { //账号类型值
            get {
                if (IsTeam) {
                    return "企业版";
                } else {
                    return "个人版";
                }
            }
        }

        private Team _team;
        /// <summary>
        /// Creates an empty Team on first read, and again after null is assigned, so callers can
        /// read Team properties without a null check.
        /// </summary>
        public Team Team { //团队终端属性
            get {
                if (_team == null) {
                    _team = new Team();
                }
                return _team;
            }
            set {
                _team = value;
            }
        }

        public bool HasGetTrial {
            get; set;
        }

        public int TrialDays {
            get; set;
        }

        public int LanConnTimeOut {
            get; set;
        }

        public int WanConnTimeout {
            get; set;
        }

        /// <summary>
        /// Only AccountId is copied, so every other property of the result keeps the constructor
        /// defaults; this is not a full copy.
        /// </summary>
        public AirUser Clone() {
            AirUser result = new AirUser();
            try {
                result.AccountId = this.AccountId;
            } catch (Exception ex) {
                Log.Warning(ex.ToString(), "AirUser.CLONE");
            }
            return result;
        }

		public int LastAndroidVersion{ get; set; }

        public int Left_Day { get; set; }

        public DateTime Vip_EndTime { get; set; }

        public bool IsEmpty { get; set; } // 空对象，标题界面账户显示的

        /// <summary>
        /// Sets every string property to empty so callers can compare or join them without null
        /// checks. Bools, ints, enums and the DateTime keep their type defaults.
        /// </summary>
        public AirUser() {
			this.PersonImageFile = string.Empty;
            this.SessionToken = string.Empty;
            this.AccountId = string.Empty;
            this.Name = string.Empty;
            this.NickName = string.Empty;
            this.Account = string.Empty;
            this.Logo_Url = string.Empty;
            this.DeviceID = "";
            this.AppLastModify = string.Empty;
            this.Unique_id = string.Empty;
            this.Country = "";
		}

        /// <summary>
        /// Chains to the parameterless constructor so every string starts empty before
        /// UpdateUserInfo applies dict.
        /// </summary>
        public AirUser(SeldeVia.JsonObject dict) : this() {
            this.UpdateUserInfo(dict, true);
        }

        static NSObject ins_Thread = new NSObject(); // 对象线程

        /// <summary>
        /// Returns a new placeholder on each call, not a shared instance, marked by IsEmpty.
        /// </summary>
        public static AirUser Empty() {
            return new AirUser {
                IsEmpty = true,
                AccountId = "-.-" // 跳过HTTP 离线计算
            };
        }
        // 用户信息转换，一般在登录后执行一次，刷SessionToken会导致个人信息被重新拉取
        public static AirUser Convert(SeldeVia.JsonObject dict) {
            // Returns null when dict is null or when any step throws, because the exception is
            // only logged; callers must handle a null user.
            AirUser user = null;
            try {
                if(dict != null) {
                    // The token is parsed and saved before the user is built, so a later failure
                    // in this method still leaves the new token stored.
                    AirConfig.Shares.MainToken.Parse(dict);
                    AirConfig.Shares.SaveSetting(false);//保存Token信息因为共享存储的原因必须修改后立即保存

                    user = new AirUser(dict);
                    AirConfig.Shares.AccountID = user.AccountId; // Passport 失效器，存储于 config.plist中
                    AirConfig.Shares.UserAccount = user.Account; // Passport email， 存储于 config.plist中
                                                                 //此处避免云端Unique_id返回空的时候 ,AirHelper.AuthenDevice方法第一次注册会用到原有的Unique_id receiverId

                    if(dict.ContainsKey("unique_id")) {
                        // Unique_id and AppLastModify are overwritten only when their keys exist,
                        // so an absent key leaves whatever UpdateUserInfo set.
                        user.Unique_id = dict.GetString("unique_id", false);
                    }

                    if(dict.ContainsKey("app_last_modify")) {
                        user.AppLastModify = dict.GetString("app_last_modify", false);
                    }

                    if(dict.ContainsKey("url_post_base")) {
                        // These server URLs and the timestamp are global AirSetting values rather
                        // than per-user data. Each Convert overwrites them, and Dispose clears the
                        // URLs.
                        AirSetting.UrlPostBase = dict.GetString("url_post_base", false);
                    }

                    if(dict.ContainsKey("url_push")) {
                        AirSetting.UrlPush = dict.GetString("url_push", false);
                    }

                    if(dict.ContainsKey("url_push_back")) {
                        AirSetting.UrlPushBack = dict.GetString("url_push_back", false);
                    }

                    if(dict.ContainsKey("server_timestamp")) {
                        AirSetting.ServerTimeStamp = dict.GetLong("server_timestamp");
                    }

                    // The image download is queued as a job keyed "userImage", so Convert returns
                    // without waiting. The delegate captures user and dict for later use.
                    ThreadManager.Shares.Add("userImage", delegate {
                        AirHelper.DownloadPersonImage(user, dict.GetObject("logo_url"));
                    }, null);
                }
            } catch(Exception ex) {
                Log.Warning(ex, "  AirUser.CvtToUser fail! ", new object[0]);
            }

            return user;
        }

        /// <summary>
        /// Clears only the three global server URLs set by Convert. ServerTimeStamp and this user's
        /// own properties are left unchanged.
        /// </summary>
        public void Dispose() {
            try {
                AirSetting.UrlPush = "";
                AirSetting.UrlPushBack = "";
                AirSetting.UrlPostBase = "";
            } catch (Exception ex) {
                Log.Warning(ex, "Stop user module fail! ", new object[0]);
            }
        }

		public bool IsCN {
			get {
				return Country.Compare("CN");
			}
		}
	}
}
