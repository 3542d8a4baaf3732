// Stand-in for the macOS Foundation framework: NSDate (a point in time, seconds since 2001-01-01 UTC), holding only the members this program calls.
using System;

namespace Foundation
{
	public class NSDate : NSObject
	{
		static readonly DateTime reference = new DateTime (2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		NSDate (double seconds) { SecondsSinceReferenceDate = seconds; }

		internal double SecondsSinceReferenceDate { get; }

		public static NSDate FromTimeIntervalSinceNow (double secs) => new NSDate ((DateTime.UtcNow - reference).TotalSeconds + secs);

		public static explicit operator DateTime (NSDate d) => reference.AddSeconds (d.SecondsSinceReferenceDate);

		public static explicit operator NSDate (DateTime dt)
		{
			if (dt.Kind == DateTimeKind.Unspecified)
				dt = DateTime.SpecifyKind (dt, DateTimeKind.Local);
			return new NSDate ((dt.ToUniversalTime () - reference).TotalSeconds);
		}

		public override bool Equals (object obj) => obj is NSDate o && o.SecondsSinceReferenceDate == SecondsSinceReferenceDate;
		public override int GetHashCode () => SecondsSinceReferenceDate.GetHashCode ();
		public override string Description => ((DateTime) this).ToString ("yyyy-MM-dd HH:mm:ss +0000");
	}
}
