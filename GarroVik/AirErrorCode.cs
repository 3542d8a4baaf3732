/*
 * Error codes: None is 0, Success is 1, and failures use negative codes grouped in separate
 * numeric ranges.
 */
namespace GarroVik
{
	public enum AirErrorCode
	{
		None = 0,
		Success = 1,
		Signin = -1100000,
		UserNameOrPwdError = -1120001,
		SignInOtherException = -1120002,
		UserAccountDoesNotMatch = -1120003,
		GetSession = -1120005,
		RecvWrongPushMsg = -1210001,
		GetPushAddress = -1210002,
		ConnectPushSocket = -1210003,
		PushSocketClosedOnLogin = -1210004,
		PushSocketClosedOnReconnect = -1210005,
		Knockout = -10210000,
		KnockoutByMyself = -10210001,
		UnbindByWeb = -10210002,
		ViolationsAccount = -10210003,
		SMSManageSendSMS = -50000,
		SMSNotifySendSMS = -51000,
		SMSSendSMSSucceed = -52000,
		SendEmailSuccess = -71000,
		UnSet = -9999999,
		/// <summary>
		/// LocalError takes the value after UnSet: -9999999 + 1 = -9999998.
		/// </summary>
		LocalError
	}
}
