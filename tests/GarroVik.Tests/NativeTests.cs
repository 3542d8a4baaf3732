using SeldeVia;
using Xunit;

namespace GarroVik.Tests
{
	// The Bluetooth service the launch starts in its native library, through the program's own class and the stand-in
	// of stubs/native built into the test output (the other native services are tried in DeviceTests and ShareTests).
	public class NativeTests
	{
		// The Bluetooth service publishes and lists no phone.
		[Fact]
		public void BluetoothServiceStartsWithNoPhone ()
		{
			Assert.Equal (0, MyBluetooth.StartService ());
			Assert.Empty (MyBluetooth.Devices);
		}
	}
}
