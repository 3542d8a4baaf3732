/*
 * Records one microphone device ID and whether it is in use; Set updates both together.
 */
namespace GarroVik
{
	public class UsingMicrophoneState
	{
		private string deviceID;

		private bool isUsing;

		public string DeviceID
		{
			get
			{
				return deviceID;
			}
			set
			{
				deviceID = value;
			}
		}

		public bool IsUsing
		{
			get
			{
				return isUsing;
			}
			set
			{
				isUsing = value;
			}
		}

		public void Set(string deviceId, bool state)
		{
			// A release (state false) is ignored when a device is recorded and Compare says it
			// differs from deviceId, so another device cannot clear it.
			if (!state && LocalizationExtensions.IsNotEmpty(DeviceID) && !LocalizationExtensions.Compare(DeviceID, deviceId))
			{
				return;
			}
			DeviceID = deviceId;
			IsUsing = state;
		}
	}
}
