/*
 * Connection error codes spread over negative values, small positive values and the 20000 range.
 */
namespace GarroVik
{
	public enum AirConnectError
	{
		userNetworkFail = -1005,
		userCancel = -1004,
		live_timeout = -1003,
		maxConcurrent = -1002,
		refuse = -1001,
		localOnly = -1000,
		connectcode_error = -3,
		params_error = -2,
		offline = -1,
		/// <summary>
		/// network_fail is 0, so a default AirConnectError value reads as network_fail.
		/// </summary>
		network_fail = 0,
		fail = 1,
		reject = 2,
		takeup = 3,
		timeout = 4,
		usbPlayFailed = 5,
		cameraAccessFailed = 6,
		unknow = 20001,
		tokenIdInvalid = 20002,
		createRoomFail = 20004
	}
}
