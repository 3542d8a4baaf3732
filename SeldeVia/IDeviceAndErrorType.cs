/*
 * Declares the contracts for a USB-attached device and the error codes the program reports. IUSB
 * gives a read-only identifier and type plus a settable name, and IDevice adds connection state
 * and lookups of installed applications, returned as dictionaries keyed by string. The DeviceType
 * alias points at AirDeviceType, so that name in this file is that enum. ErrorType mixes file and
 * connection failures (0 to 2, -2 to -6) with account, certificate and provisioning failures
 * (-1001 and below).
 */
using System.Collections.Generic;
using DeviceType = SeldeVia.AirDeviceType;

namespace SeldeVia
{
	/// <summary>
	/// Interface definition for USB connected device.
	/// </summary>
	public interface IUSB
	{
		/// <summary>
		/// Gets the device id
		/// </summary>
		string DeviceID { get; }

		/// <summary>
		/// Gets / Sets the device name
		/// </summary>
		/// <value>The name of the device</value>
		string DeviceName { get; set; }

		/// <summary>
		/// Gets the type of the device.
		/// </summary>
		/// <value>The type of the device.</value>
		DeviceType DeviceType { get; }
	}

	/// <summary>
	/// Apple device interface include USB connected device is installed
	/// </summary>
	public interface IDevice : IUSB
    {
        bool IsConnected { get; }

        Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType);

        Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType, bool isRefresh);

    }

    /// <summary>
    /// Handlers get only the event arguments, with no sender parameter as in EventHandler.
    /// </summary>
    public delegate void FileDeleteHandler(FileDeleteEventArgs e);
    public enum ErrorType
    {
        Unknown = 0,
        DiskIsFull = 1,
        OpenFileFail = 2,
        eConnectedFailture = -2,
        eReadedFailture = -3,
        eWritedFailture = -4,
        eLongPath = -5,
        eOverrunBuffer = -6,
        /// <summary>
        /// Unknown, not None, is the zero value, so an unset ErrorType field reads as Unknown; None
        /// sits at -1000 between the two groups.
        /// </summary>
        None = -1000,
        GetClientDAWError = -1001,
        GetClientDAWErrorNoMyacInfo = -1002,
        GetListTeamsError = -1003,
        GetListTeamsErrorVerifyEmail = -1004,
        GenerateCSRError = -1005,
        GetAddDevelopmentCertError = -1006,
        GetAddDevelopmentCertErrorAlreadyHaveCert = -1007,
        GetListAllDevelopmentCertsError = -1008,
        GetListAllDevelopmentCertsErrorNoCert = -1009,
        GetAddAppIdError = -1010,
        GetListAppIdsError = -1011,
        GetListAppIdsErrorNoAppIdId = -1012,
        GetAddDeviceError = -1013,
        GetAddDeviceErrorNoDevice = -1014,
        GetTeamProvisioningProfileError = -1015,
        GetTeamProvisioningProfileErrorNoProfile = -1016,
        GetAddDeviceErrorUDIDIncorrect = -1017,
        GetClientDAWErrorAppleIdOrPasswordIncorrect = -1018,
        GetClientDAWErrorResponseIsNull = -1019,
        GetAddDeviceErrorHasReachedMaximumDevices = -1020,
        GetListTeamsErrorNoTeamId = -1021,
        GetDownloadDistributionCertsError = -1022,
        GetDownloadDistributionCertsErrorNoCert = -1023,
        GetSubmitDistributionCSRError = -1024,
        GetSubmitDistributionCSRErrorAlreadyHaveCert = -1025,
        GetSubmitDistributionCSRErrorAlreadyHaveCSR = -1026,
        /// <summary>
        /// Numbering jumps here from -1026 to -1202, so the codes are not contiguous and range
        /// checks must not assume they are.
        /// </summary>
        GetCheckCertError = -1202,
        ErrorWithReviewAgreement = -1203,
        ErrorWithNotAllowOperation = -1204,
        ErrorWithAppleWebsiteMaintenance = -1205,
        ErrorWithRevokeDevelopmentCertNoSN = -1206,
        ErrorWithRevokeDevelopmentCert = -1207,
        ErrorWithUnableToProcess=-1208,
        GetListCloudContainersError = -1209,
        GetAddCloudContainersError = -1210,
        GetAddContainersForAppIdError = -1211,
        GetSecurityCodeTimeOut = -1212,
    }
}
