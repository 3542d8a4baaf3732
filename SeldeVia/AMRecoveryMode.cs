using System;
using System.Runtime.InteropServices;

namespace SeldeVia
{
    /// <summary>
    /// Recovery-mode and DFU-mode device calls of Apple's MobileDevice framework.
    /// </summary>
    public static class AMRecoveryMode
    {
        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AMRecoveryModeDeviceCopyParameters(nint device, nint options, nint unknown);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AMRecoveryModeDeviceGetSerialNumber(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern nint AMRecoveryModeDeviceCopyIMEI(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint AMRecoveryModeDeviceGetLocationID(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint AMRecoveryModeDeviceGetProductID(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint AMRecoveryModeDeviceGetTypeID(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint AMRecoveryModeDeviceGetInternalVersion(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong AMRecoveryModeDeviceGetECID(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceReboot(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceSetAutoBoot(nint device, byte autoBoot);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint AMDFUModeDeviceGetLocationID(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint AMDFUModeDeviceGetProductID(nint device);

        [DllImport(MobileDevice.DllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong AMDFUModeDeviceGetECID(nint device);
    }
}
