/*
 * Wraps a native device handle, supplied by code in the same assembly, behind IDevice and IUSB.
 * Location, product, type and ECID are read through AMRecoveryMode calls on every access and
 * returned as strings. Name, device type and connection state are fixed values.
 */
using System;
using DeviceType = SeldeVia.AirDeviceType;

namespace SeldeVia
{
	public class iPhoneDFUDevice : IDevice, IUSB
	{
		internal iPhoneDFUDevice(IntPtr device)
		{
			_device = device;
		}

		public String LocationID {
			get {
				uint ret = AMRecoveryMode.AMDFUModeDeviceGetLocationID (_device);
				return ret.ToString ();
			}
		}

		public String ProductID
		{
			get
			{
				uint ret = AMRecoveryMode.AMDFUModeDeviceGetProductID(_device);
				return ret.ToString();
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
				uint ret = AMRecoveryMode.AMRecoveryModeDeviceGetTypeID(_device);
				return ret.ToString();
			}
		}

		/// <summary>
		/// Formatted as uppercase hexadecimal with no padding, e.g. 6699 becomes "1A2B"; DeviceID
		/// returns this same string.
		/// </summary>
		public String ECID
		{
			get
			{
				ulong ret = AMRecoveryMode.AMDFUModeDeviceGetECID(_device);
				return ret.ToString("X");
			}
		}

		public IntPtr DevicePtr { get { return _device; } }
		public String DeviceID { get { return ECID.ToString (); } }

		public String DeviceName {
			get { return "iOS Device: Recovery"; }
			set { 
			
			}
		}
        
		public DeviceType DeviceType{ get { return DeviceType.iOS; } }
		 /// <summary>
		 /// Set once by the internal constructor and passed unchanged to every native query;
		 /// nothing in this class releases it.
		 /// </summary>
		 IntPtr _device = IntPtr.Zero;
		 String _productType = String.Empty;

		public bool IsConnected { get { return true; } }

		public System.Collections.Generic.Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType)
		{
			return null;
		}

		public System.Collections.Generic.Dictionary<string, FileSharingPackageInfo> InstalledApplications(ApplicationType appType, bool isRefresh)
		{
			return null;
		}
	}
}
