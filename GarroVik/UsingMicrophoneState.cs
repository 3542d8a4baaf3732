/*
 * Records which device ID last claimed the microphone; setting true always takes over, while false
 * from a different device is ignored.
 */
using SeldeVia;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public class UsingMicrophoneState
	{
		public string DeviceID { get; set; }
		
		public bool IsUsing { get; set; } = false;
		
		
		public void Set(string deviceId, bool state)
		{
			if (!state)
			{
				if (DeviceID.IsNotEmpty() && !DeviceID.Compare(deviceId))
				{
					return;
				}
			}
			
			DeviceID = deviceId;
			IsUsing = state;
		}
	}
}
