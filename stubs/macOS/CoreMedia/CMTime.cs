// Stand-in for the macOS CoreMedia framework: CMTime, holding only the members this program calls.
namespace CoreMedia
{
	public struct CMTime
	{
		public static readonly CMTime Zero = new CMTime (0, 1);

		public long Value;
		public int TimeScale;

		public CMTime (long value, int timescale)
		{
			Value = value;
			TimeScale = timescale;
		}

		public double Seconds => TimeScale == 0 ? double.NaN : (double) Value / TimeScale;

		public override string ToString () => $"{{{Value}/{TimeScale} = {Seconds}}}";
	}
}
