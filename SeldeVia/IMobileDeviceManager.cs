/*
 * Tracks iPhoneDevice instances, looked up or removed by string identifier, by native device
 * reference (nint) or by instance, with each removal returning a bool.
 */
using System;
using System.Collections.Generic;

namespace SeldeVia
{
    public interface IMobileDeviceManager
    {
        List<iPhoneDevice> ConnectedDevices
        {
            get;
        }

        iPhoneDevice DeviceWithIdentifier(string identifier);

        iPhoneDevice DeviceWithDeviceRef(nint deviceRef);

        bool RemoveDeviceWithIdentifier(string identifier);

        bool RemoveDeviceWithDeviceRef(nint deviceRef);
        bool RemoveDeviceWithDeviceInstance(iPhoneDevice deviceInstance);
    }
}
