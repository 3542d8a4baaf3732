/*
 * Carries window-level event data: a tag, a device, activation and direction flags, a first-load
 * flag, a wrapped AirEventArgs with its device count, and which view to refresh.
 */
using System;

namespace GarroVik
{
	public class ICWindowEventArgs : EventArgs
	{
		/// <summary>
		/// One shared instance whose properties stay settable, so any write to it is seen by every
		/// holder of Empty.
		/// </summary>
		public static readonly ICWindowEventArgs Empty = new ICWindowEventArgs();
		public int Tag { get; set; }
		public AirDevice Device { get; set; }
		public bool IsActivated { get; set; }
		public bool Downward { get; set; }
		public bool IsFirstLoad {get;set;}//是否是第一次加载

		public AirEventArgs AirEventArgs {get;set;}

		public int DeviceCount { get; set; }

		/// <summary>
		/// 需要刷新的ViewKey
		/// </summary>
		/// <value>The refresh view.</value>
		public ViewKeyEnum RefreshView {get;set;}

		public ICWindowEventArgs()
			: base()
		{

		}
		/// <summary>
		/// Reads e.DeviceCount at once, so e must be non-null, and later changes to that count are
		/// not reflected here.
		/// </summary>
		public ICWindowEventArgs(AirEventArgs e) : base()
		{
			this.AirEventArgs = e;
			this.DeviceCount = e.DeviceCount;
		}
		public ICWindowEventArgs(bool downward) : base()
		{
			this.Downward = downward;
		}
		public ICWindowEventArgs(int tag, bool isActivated)
		{
			this.Tag = tag;
			this.IsActivated = isActivated;
		}
		public ICWindowEventArgs(int tag)
		{
			this.Tag = tag;
		}
		public ICWindowEventArgs(int tag, AirDevice device)
		{
			this.Tag = tag;
			this.Device = device;
		}
	}
}
