/*
 * Defines event argument types. EventBus delivers an event only to OnEvent methods whose single
 * parameter is exactly that type, so each class works as an event key.
 */
namespace GarroVik
{
    public class UnbindDeviceEventArgs
    {
        public AirDevice Device { get; set; }
        public UnbindDeviceEventArgs(AirDevice device) {
            this.Device = device;
        }
    }

    public class BindNewDeviceEventArgs
    {
        public AirDevice Device { get; set; }
        public BindNewDeviceEventArgs(AirDevice device)
        {
            this.Device = device;
        }
    }

    /// <summary>
    /// Carries no data; its type alone tells handlers which event occurred.
    /// </summary>
    public class KnockoutEventArgs
    {
        public KnockoutEventArgs()
        {
        }
    }

	public class TerminateEventArgs
	{
		public TerminateEventArgs()
		{
		}
	}
}
