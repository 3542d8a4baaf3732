/*
 * Bundles a device, an event-type string and a running flag into one event payload; the
 * two-argument constructor leaves IsRunning at its default, false.
 */
namespace GarroVik
{
	public class AirMirrorEventBusArgs
	{
		public AirDevice Device { get; set; }
		public string EventType { get; set; }
		public bool IsRunning { get; set; }

		public AirMirrorEventBusArgs(AirDevice device, string eventType, bool isRunning)
		{
			Device = device;
			EventType = eventType;
			IsRunning = isRunning;
		}

        public AirMirrorEventBusArgs(AirDevice device, string eventType)
        {
            Device = device;
            EventType = eventType;
        }
    }
}
