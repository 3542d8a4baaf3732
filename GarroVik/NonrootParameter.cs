/*
 * Plain holder for a timestamp and global and local ports.
 */
namespace GarroVik
{
	public class NonrootParameter
	{
		public int Timestamp { get; set; }
		public int GlobalPort { get; set; }
		public int LocalPort { get; set; }

		public NonrootParameter()
		{

		}

	}
}
