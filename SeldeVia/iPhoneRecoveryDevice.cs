/*
 * Wraps a native device handle behind IDevice and IUSB. Numeric values are read from
 * AMRecoveryMode on every access. Serial number and IMEI are converted with
 * CoreFoundation.ManagedTypeFromCFType and cached in string fields, and DeviceID is derived from
 * the cached serial number. ExitRecoveryMode chains SetAutoBoot and Reboot, and Reboot runs only
 * if the first call reports success.
 */
using System;
using System.Collections.Generic;
using DeviceType = SeldeVia.AirDeviceType;

namespace SeldeVia
{
    public class iPhoneRecoveryDevice : IDevice, IUSB
    {
        internal iPhoneRecoveryDevice (IntPtr device)
        {
            _device = device;
        }

        public IntPtr RecoveryDevicePtr => _device;
		 IntPtr _device;
		 String _serialNumber = String.Empty;
		 String _iMEI = String.Empty;
		 String _productType = String.Empty;
		 String _deviceid = String.Empty;

		public object AuthlnstallPreflightOptions
		{
			get
			{
				object options = null;
				try
				{
					// Both extra arguments are passed as zero handles. A zero result leaves
					// options null, and an exception is logged and also yields null; nothing is
					// cached, so each access queries the device again.
					IntPtr modePtr = AMRecoveryMode.AMRecoveryModeDeviceCopyParameters(_device, IntPtr.Zero, IntPtr.Zero);
					if (modePtr != IntPtr.Zero)
					{
						options = CoreFoundation.ManagedTypeFromCFType(modePtr);
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), "iPhoneRecoveryDevice::AuthlnstallPreflightOptions");
				}
				return options;
			}
		}

        public string SerialNumber
		{
			get
			{
				// An empty cache means either not yet fetched or fetched with no result, so a
				// failed or zero read is tried again on the next access.
				if (_serialNumber.Length == 0)
				{
					IntPtr modePtr = IntPtr.Zero;
					try
					{
						modePtr = AMRecoveryMode.AMRecoveryModeDeviceGetSerialNumber(_device);
					}
					catch (Exception ex)
					{
						Common.LogException(ex.ToString(), "iPhoneRecoveryDevice::SerialNumber");
					}
					finally
					{
						// Runs after a logged exception too; modePtr is then still zero, so the
						// cache stays empty instead of holding a partial value.
						if (modePtr != IntPtr.Zero)
						{
							_serialNumber = CoreFoundation.ManagedTypeFromCFType(modePtr).ToString();
						}
						else
						{
							_serialNumber = "";
						}
					}
				}
				return _serialNumber;
			}
		}

		public String IMEI
		{
			get
			{
				// Uses the same fetch-once caching as SerialNumber: an empty result is retried on
				// each later access.
				if (_iMEI.Length == 0)
				{
					IntPtr modePtr = IntPtr.Zero;
					try
					{
						modePtr = AMRecoveryMode.AMRecoveryModeDeviceCopyIMEI(_device);
					}
					catch (Exception ex)
					{
						Common.LogException(ex.ToString(), "iPhoneRecoveryDevice::IMEI");
					}
					finally
					{
						if (modePtr != IntPtr.Zero)
						{
							_iMEI = CoreFoundation.ManagedTypeFromCFType(modePtr).ToString();
						}
						else
						{
							_iMEI = "";
						}
					}
				}
				return _iMEI;
			}
		}

		public String LocationID
		{
			get
			{
				uint modePtr = AMRecoveryMode.AMRecoveryModeDeviceGetLocationID(_device);
				return modePtr.ToString();
			}
		}

		public String ProductID
		{
			get
			{
				uint modePtr = AMRecoveryMode.AMRecoveryModeDeviceGetProductID(_device);
				return modePtr.ToString();
			}
		}

		public String ProductType
		{
			get
			{
				_ = _productType.Length;
				return _productType;
			}
		}

		public String TypeID
		{
			get
			{
				uint modePtr = AMRecoveryMode.AMRecoveryModeDeviceGetTypeID(_device);
				return modePtr.ToString();
			}
		}

		public String Version
		{
			get
			{
				uint modePtr = AMRecoveryMode.AMRecoveryModeDeviceGetInternalVersion(_device);
				return modePtr.ToString();
			}
		}

		public String ECID
		{
			get
			{
				ulong modePtr = AMRecoveryMode.AMRecoveryModeDeviceGetECID(_device);
				// Uppercase hexadecimal with no padding, e.g. 6699 becomes "1A2B".
				return modePtr.ToString("X");
			}
		}

		/// <summary>
		/// Returns true only when SetAutoBoot yields 0. The reboot is then issued, but its result
		/// is not checked. On any other code the device is left untouched.
		/// </summary>
		public bool ExitRecoveryMode()
		{
			if ((int)SetAutoBoot(value: true) == 0)
			{
				Reboot();
				return true;
			}
			return false;
		}

		public void Reboot()
		{
			AMRecoveryMode.AMRecoveryModeDeviceReboot(_device);
		}

		public kAMDError SetAutoBoot(bool value)
		{
			// The flag is sent as byte 1 or 0, and the native int result is cast to kAMDError.
			return (kAMDError)AMRecoveryMode.AMRecoveryModeDeviceSetAutoBoot(_device, Convert.ToByte(value ? 1 : 0));
		}
		public String DeviceID
		{
			get
			{
				// If SerialNumber is empty, the ID stays empty and is computed again on the next
				// access.
				if (string.IsNullOrEmpty(_deviceid))
				{
					// Looks for "IMEI:", then any non-word characters, then exactly 15 digits. For
					// example, "IMEI: 123456789012345" gives "123456789012345". Without a match,
					// the whole serial number becomes the ID.
					System.Text.RegularExpressions.Match match = new System.Text.RegularExpressions.Regex("IMEI:\\W*(\\d{15})", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace).Match(SerialNumber);
					if (match.Success)
						_deviceid = match.Groups[1].Value ?? "";
					else
						_deviceid = SerialNumber;
				}

				return _deviceid;
			}
		}

		public String DeviceName
		{
			get { return "iOS Device: Recovery"; }
			set
			{

			}
		}

		public DeviceType DeviceType
		{
			get { return DeviceType.iOS; }
		}

		public Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType)
		{
			return null;
		}

		public Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType, bool isRefresh)
		{
			return null;
		}

		public bool IsConnected
		{
			get
			{
				return true;
			}
		}
    }
}
