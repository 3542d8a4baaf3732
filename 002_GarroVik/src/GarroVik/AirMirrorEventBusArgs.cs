/*
 * Carries one event-bus message: the device it concerns, a free-form event type string, and
 * whether casting is running.
 */
namespace GarroVik
{
	public class AirMirrorEventBusArgs
	{
		private AirDevice mDevice;
		/// <summary>
		/// 设备
		/// </summary>
		public AirDevice Device
		{
			get
			{
				return mDevice;
			}
			set
			{
				mDevice = value;
			}
		}

		private string mEventType;
		/// <summary>
		/// 事件类型
		/// </summary>
		public string EventType
		{
			get
			{
				return mEventType;
			}
			set
			{
				mEventType = value;
			}
		}

		private bool mIsRunning;
		/// <summary>
		/// 是否正在投屏（当设备锁屏了，可以设置此字段）
		/// </summary> true 正在投屏 false 没有投屏
		public bool IsRunning
		{
			get
			{
				return mIsRunning;
			}
			set
			{
				mIsRunning = value;
			}
		}

		public AirMirrorEventBusArgs(AirDevice device, string eventType, bool isRunning)
		{
			Device = device;
			EventType = eventType;
			IsRunning = isRunning;
		}

		/// <summary>
		/// This overload leaves IsRunning unassigned, so it keeps the bool default of false.
		/// </summary>
		public AirMirrorEventBusArgs(AirDevice device, string eventType)
		{
			Device = device;
			EventType = eventType;
		}
	}
}
