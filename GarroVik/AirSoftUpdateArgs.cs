/*
 * Describes one update offer: versions, download, log and navigation links, a hash, an inner
 * version, and whether it can be ignored or is forced.
 */
using System;
namespace GarroVik
{
	public class AirSoftUpdateArgs :EventArgs
	{
		public String CurrentVersion { get; set; }
		public String NewVersion { get;set; }
		public String FileDownloadUrl { get; set; }
		public String UpdateLogUrl { get;set; }
		public String NavigateUrl { get; set; }
		public String HashCode { get; set; }
		public int InnerVersion { get; set; }
		public bool CanIgnore { get; set; }
		public bool IsForce { get; set; }
		public AirSoftUpdateArgs():base()
		{
		}
	}
}
