/*
 * Holds one history entry for a screenshot draw item. The constructor sets Type to Create and
 * stamps Pid from DateTimeHelper.CurrentPid, and Dispose disposes the held Object when one is set.
 */
using System;
using System.Runtime.CompilerServices;

namespace GarroVik
{

	public class DrawItemHitHistory: IDisposable
	{

		public DrawItemHitHistory ()
		{
			Type = DrawItemHistoryType.Create;
			Pid = DateTimeHelper.CurrentPid;
		}

		public DrawItemHistoryType Type
		{
			get;
			set;
		}

		public string Identify{ get; set; }

		public bool IsClosed { get; set; }

		public long Pid { get; set; }

		public ScreenshotImageDrawItem Object
		{
			get;
			set;
		}

		public void Dispose ()
		{
			if (Object != null) {
				Object.Dispose ();
			}
		}
	}
}
