/*
 * Converts between DateTime values and Unix-style timestamps, measures elapsed time, formats
 * dates, times and durations for the UI language, and validates date strings. The Unix timestamp
 * methods count from Epoch, which is treated as UTC midnight. Inputs are converted with
 * ToUniversalTime, and the ToLocaltime* methods convert their results back with ToLocalTime.
 * FromUnixEpoch, FromMilliseconds and FromSeconds return the raw offset with no local conversion.
 * The Format* methods read the current language from AirConfig.Shares on each call, pick a culture
 * from its prefix, and return an empty string after logging when anything throws. _pid is the only
 * mutable state.
 */
using System;
using Serilog;

namespace GarroVik
{
	public struct DateTimeHelper
	{
		/// <summary>
		/// Kind is Unspecified, so subtracting it from a UTC value gives time since the Unix epoch,
		/// and ToLocalTime on results built from it treats them as UTC.
		/// </summary>
		public readonly static DateTime Epoch = new DateTime (1970, 1, 1);

		/// <summary>
		/// Subtracts secondDate from firstDate and converts the chosen unit with Convert.ToInt32,
		/// which rounds to even: a 90-second gap with "m" gives 1.5, returned as 2. The type letter
		/// is case-insensitive: "m" is minutes, "s" seconds and "y" 365-day years, and any other
		/// letter returns 0. A negative result means firstDate is the earlier one.
		/// </summary>
		public static int DateDiff (DateTime firstDate, DateTime secondDate, string diffType)
		{
			var ts = firstDate.Subtract(secondDate);
			string type = diffType.ToLower();
			switch(type)
			{
			case "m":return Convert.ToInt32(ts.TotalMinutes);
			case "s":return Convert.ToInt32(ts.TotalSeconds);
			case "y":return Convert.ToInt32(ts.TotalDays / 365.00);
			}
			return 0;
		}

		/// <summary>
		/// Seeded once, when the type is first used, with the Unix milliseconds of that moment; all
		/// callers share it.
		/// </summary>
		static long _pid = DateTimeHelper.CurrentUnixMilliseconds;
		/// <summary>
		/// Each read increments the seed and returns it, so successive reads give consecutive
		/// values starting one above the seed time.
		/// </summary>
		public static long CurrentPid
		{
			get
			{
				_pid++;
				return _pid;
			}
		}

		/// <summary>
		/// Local or Unspecified inputs are first converted from local time; the cast truncates
		/// fractional milliseconds.
		/// </summary>
		public static long ToUnixMilliseconds(DateTime dt)
		{
			return (long)(dt.ToUniversalTime() - Epoch).TotalMilliseconds;
		}

		public static long CurrentUnixMilliseconds
		{
			get
			{
				return (long)(DateTime.Now.ToUniversalTime() - Epoch).TotalMilliseconds;
			}
		}

		public static long ToUnixSeconds(DateTime dt)
		{
			return (long)(dt.ToUniversalTime() - Epoch).TotalSeconds;
		}

		public static long CurrentUnixSeconds
		{
			get
			{
				return (long)(DateTime.Now.ToUniversalTime() - Epoch).TotalSeconds;
			}
		}

        /// <summary>
        /// Positive when dt is in the past; fractional seconds are kept.
        /// </summary>
        public static double CurrentTotalSeconds(DateTime dt)
        {
            return ((DateTime.Now - dt).TotalSeconds);
        }

        /// <summary>
        /// Negative input is clamped to 0. A value whose default string has 13 or more characters,
        /// such as 1234567890123, is read as milliseconds instead of seconds. An out-of-range
        /// result returns DateTime.Now instead of throwing.
        /// </summary>
        public static DateTime ToLocaltimeFromSeconds(double seconds)
		{
			DateTime dtStart;
			DateTime dtResult;
			try
			{
				dtStart = Epoch;
				if (seconds < 0)
					seconds = 0;
				if (seconds.ToString ().Length >= 13) {
					dtResult = dtStart.AddMilliseconds (seconds);
					dtResult = dtResult.ToLocalTime ();
				} else {
					dtResult = dtStart.AddSeconds(seconds).ToLocalTime();
				}
			}
			catch
			{
				dtResult = DateTime.Now;
			}
			return dtResult;
		}

		/// <summary>
		/// Mirror of ToLocaltimeFromSeconds: a value whose string is exactly 10 characters, such as
		/// 1234567890, is read as seconds and everything else as milliseconds. Negative input
		/// becomes 0, and overflow falls back to DateTime.Now.
		/// </summary>
		public static DateTime ToLocaltimeFromMilliseconds(double milliseconds)
		{
			DateTime dtStart;
			DateTime dtResult;
			try
			{
				if (milliseconds < 0)
					milliseconds = 0;
				dtStart = Epoch;
				if (milliseconds.ToString ().Length == 10) {
					dtResult = dtStart.AddSeconds (milliseconds);
					dtResult = dtResult.ToLocalTime ();
				} else {
					dtResult = dtStart.AddMilliseconds (milliseconds).ToLocalTime ();
				}
			}
			catch
			{
				dtResult = DateTime.Now;
			}
			return dtResult;
		}

		/// <summary>
		/// Gives elapsed whole seconds since the timestamp, truncated by the long cast; because it
		/// goes through ToLocaltimeFromMilliseconds, a 10-digit value is taken as seconds.
		/// </summary>
		public static double ToDifferenceFromMillSeconds(long millSeconds)
		{
			var dnow = DateTimeHelper.ToLocaltimeFromMilliseconds(millSeconds);
			return (long)(DateTime.Now - dnow).TotalSeconds;
		}

		/// <summary>
		/// Returns an Unspecified-kind value with no local conversion, unlike the ToLocaltime*
		/// methods.
		/// </summary>
		public static DateTime FromUnixEpoch (int seconds)
		{
			return Epoch.Add(new TimeSpan(0, 0, seconds));
		}

		/// <summary>
		/// Same as ToLocaltimeFromMilliseconds without the 10-digit check or the local conversion;
		/// negatives clamp to 0 and failures return DateTime.Now.
		/// </summary>
		public static DateTime FromMilliseconds (double milliseconds)
		{
			try {
				if (milliseconds < 0)
					milliseconds = 0;
				DateTime dtStart = Epoch;
				return dtStart.AddMilliseconds (milliseconds);
			} catch {
				return DateTime.Now;
			}
		}

		public static DateTime FromSeconds(long seconds)
		{
			return Epoch.AddSeconds(seconds);
		}

		/// <summary>
		/// Parses with the current culture and throws on input it cannot read; IsDate runs the same
		/// parse without throwing.
		/// </summary>
		public static DateTime FromString(string dateString)
		{
			return DateTime.Parse(dateString);
		}

		public static DateTime FromBinary(long dateData)
		{
			return DateTime.FromBinary(dateData);
		}

		public static DateTime FromFileTime(long fileTime)
		{
			return DateTime.FromFileTime(fileTime);
		}

		//	 fromOADate(double d) 方法将指定的 OLE 自动化日期转换为其等效的 .Net Framework  System.DateTime。
		public static DateTime FromOADate(double date)
		{
			// FromOADate yields an Unspecified value, which ToLocalTime converts as if it were
			// UTC.
			return DateTime.FromOADate(date).ToLocalTime();
		}

		/// <summary>
		/// Whole days until dt, rounded up: 1.2 days ahead gives 2 and half a day ago gives 0,
		/// while a day or more in the past collapses to -1.
		/// </summary>
		public static int GetDayWithToDay(DateTime dt)
		{
			int r = (int)Math.Ceiling((dt - DateTime.Now).TotalDays);
			if (r < 0)
				r = -1;
			return r;
		}

		public static int GetDiffDayWithToDay(DateTime dt)
		{
			// Round-trips both values through the current culture's short date string to drop the
			// time of day, so the result counts calendar days: dt late yesterday gives 1, and
			// future dates give negative values.
			DateTime a = Convert.ToDateTime(DateTime.Now.ToShortDateString());
			DateTime b = Convert.ToDateTime(dt.ToShortDateString());
			TimeSpan t = a.Subtract(b);
			return t.Days;
		}

		public static double GetCostSeconds(DateTime startTime)
		{
			return (DateTime.Now - startTime).TotalSeconds;
		}

		public static string FormatDate(long timestamp)
		{
			// The timestamp goes through ToLocaltimeFromMilliseconds, so a 10-digit value is
			// treated as seconds.
			return DateTimeHelper.FormatDate(DateTimeHelper.ToLocaltimeFromMilliseconds (timestamp));
		}

		public static string FormatDate(DateTime dtArrive)
		{
			string dtString = string.Empty;

			try
			{
				// If the language is null, both try blocks fail and the method returns an empty
				// string after logging.
				string currentLanguage = AirConfig.Shares.CurrentUILanguage;
				System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					// Chinese keeps the current culture; "pt_pt" is tested before "pt" because
					// every pt_pt value also starts with "pt".
					if (!currentLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
						if (currentLanguage.StartsWith ("pt_pt", StringComparison.OrdinalIgnoreCase)) {
							cult = System.Globalization.CultureInfo.CreateSpecificCulture ("pt-PT");
						} else if (currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
							cult = System.Globalization.CultureInfo.CreateSpecificCulture ("pt");
						} else {
							cult = System.Globalization.CultureInfo.CreateSpecificCulture ("en-us");
						}
					}
				}
				catch {
					cult = System.Globalization.CultureInfo.CurrentCulture;
				}
				// Only the last branch passes cult; the zh and pt patterns format with the current
				// culture.
				if (currentLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {//zh
					dtString = dtArrive.ToString ("yyyy-MM-dd");
				} else if(currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
					dtString = dtArrive.ToString ("dd/MM/yyyy");
				}
				else {
					dtString = dtArrive.ToString ("MMM dd, yyyy", cult);
				}
			} catch(Exception ex) {
				Log.Warning (ex, "DateTimeHelper.FormatDate");
			}
            return dtString;
        }

		/// <summary>
		/// Makes the same language and culture choice as FormatDate and appends the time in 24-hour
		/// form; the pt pattern puts a literal h between hours and minutes, as in 14h05.
		/// </summary>
		public static string FormatDateTime(DateTime dtArrive)
		{
			string dtString = string.Empty;

			try
			{
				string currentLanguage = AirConfig.Shares.CurrentUILanguage;
				System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					if (!currentLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
                        if (currentLanguage.StartsWith ("pt_pt", StringComparison.OrdinalIgnoreCase)) {
                            cult = System.Globalization.CultureInfo.CreateSpecificCulture ("pt-PT");
                        } else if (currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
                            cult = System.Globalization.CultureInfo.CreateSpecificCulture ("pt");
                        } else {
                            cult = System.Globalization.CultureInfo.CreateSpecificCulture ("en-us");
                        }
					}
				}
				catch {
					cult = System.Globalization.CultureInfo.CurrentCulture;
				}
				if (currentLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {//zh
					dtString = dtArrive.ToString ("yyyy-MM-dd HH:mm");
				} else if(currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
					dtString = dtArrive.ToString ("dd/MM/yyyy HH\\hmm");
				}
				else {
					dtString = dtArrive.ToString ("MMM dd, yyyy HH:mm", cult);
				}
			}
			catch(Exception ex) {
				Log.Warning (ex, "DateTimeHelper.FormatDate");
			}
            return dtString;
        }

        public static string FormatTime(long timestamp)
		{
			return DateTimeHelper.FormatTime(DateTimeHelper.ToLocaltimeFromMilliseconds (timestamp));
		}

		public static string FormatTime(DateTime dtArrive)
		{
			string dtString = string.Empty;

			try
			{
				string currentLanguage = AirConfig.Shares.CurrentUILanguage;
				System.Globalization.CultureInfo cult = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					if (!currentLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {
						
						if (currentLanguage.StartsWith ("pt_pt", StringComparison.OrdinalIgnoreCase)) {
							cult = System.Globalization.CultureInfo.CreateSpecificCulture ("pt-PT");
						} else if (currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
							cult = System.Globalization.CultureInfo.CreateSpecificCulture ("pt");
						} else {
							cult = System.Globalization.CultureInfo.CreateSpecificCulture ("en-us");
						}
					}
				}
				catch {
					cult = System.Globalization.CultureInfo.CurrentCulture;
				}

				// Three tiers against the current local date: the same day shows only the time,
				// the same year shows a short day-and-month form, and other years show the full
				// date exactly as FormatDate does.
				if (dtArrive.Year == DateTime.Now.Year
					&& dtArrive.Month == DateTime.Now.Month
					&& dtArrive.Day == DateTime.Now.Day) {
					if (currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
						dtString = dtArrive.ToString ("HH\\hmm");
					} else {
						dtString = dtArrive.ToString ("HH:mm");
					}
				} else if (dtArrive.Year == DateTime.Now.Year) {
					if (currentLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {//zh
						// "Common_Date" is a format pattern taken from the resource strings; zh
						// applies it with the current culture, and other non-pt languages apply it
						// with cult.
						dtString = dtArrive.ToString (ResourcesHelper.GetString ("Common_Date"));
					} else if (currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
						// The escaped d makes "de" literal, so the result is the day, "de" and the
						// month abbreviation in pt or pt-PT.
						dtString = dtArrive.ToString ("dd \\de MMM", cult);
					}
					else {
						dtString = dtArrive.ToString (ResourcesHelper.GetString ("Common_Date"), cult);
					}
				}
				else {
					if (currentLanguage.StartsWith ("zh", StringComparison.OrdinalIgnoreCase)) {//zh
						dtString = dtArrive.ToString ("yyyy-MM-dd");
					} else if(currentLanguage.StartsWith ("pt", StringComparison.OrdinalIgnoreCase)) {
						dtString = dtArrive.ToString ("dd/MM/yyyy");
					}
					else {
						dtString = dtArrive.ToString ("MMM dd, yyyy", cult);
					}
				}

			}
			catch(Exception ex) {
				Log.Warning (ex, "DateTimeHelper.FormatDate");
			}

			return dtString;
		}

		/// <summary>
		/// Splits seconds into hours, minutes and seconds: 3725 gives 1, 2 and 5. The long format
		/// always prints "01:02:05". The short format drops zero hours (65 gives "01:05"), prints
		/// only the hour count when minutes and seconds are both zero (3600 gives "1"), and returns
		/// "00:00" for 0. PadLeft never truncates, so 100 hours or more print three digits.
		/// </summary>
		public static string FormatDuration(long timeSeconds, bool longTimeFormat = false)
		{
			string data = string.Empty;
			long hour = timeSeconds / 3600;
			long minute = (timeSeconds - hour * 3600) / 60;
			long second = timeSeconds - hour * 3600 - minute * 60;
			if (longTimeFormat)
			{
				data = string.Format("{0}:{1}:{2}",
					hour.ToString().PadLeft(2, '0'),
					minute.ToString().PadLeft(2, '0'),
					second.ToString().PadLeft(2, '0'));
			}
			else
			{
				if (hour > 0 && (minute > 0 || second > 0))
				{
					data = string.Format("{0}:{1}:{2}",
					hour.ToString().PadLeft(2, '0'),
					minute.ToString().PadLeft(2, '0'),
					second.ToString().PadLeft(2, '0'));
				}
				else if (minute > 0 || second > 0)
				{
					data = string.Format("{0}:{1}", minute.ToString().PadLeft(2, '0'), second.ToString().PadLeft(2, '0'));
				}
				else if (hour > 0)
				{
					data = hour.ToString();
				}
				else if (hour == 0)
				{
					data = "00:00";
				}
			}
			return data;
		}

		/// <summary>
		/// Takes minutes: 90 gives "1h30m", 60 gives "1h", 45 gives "45m", and 0 or any negative
		/// value gives "0h".
		/// </summary>
		public static string FormatHours(int value)
		{
			long hour = value / 60;
			long minute = value - hour * 60;
			if (hour > 0 && minute > 0)
			{
				return string.Format("{0}h{1}m", hour, minute);
			}
			else if (hour > 0)
			{
				return hour.ToString() + "h";
			}
			else if (minute > 0)
			{
				return minute.ToString() + "m";
			}
			else
			{
				return "0h";
			}
		}

		/// <summary>
		/// Uses the current culture's parsing rules; null or empty input returns false.
		/// </summary>
		public static bool IsDate(string StrSource)
		{
			bool result = false;
			try
			{
				DateTime dt;
				if (DateTime.TryParse(StrSource, out dt))
				{
					result = true;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static bool IsTime(string StrSource)
		{
			// Accepts H:M:S with hours 0 to 23 and one- or two-digit parts, so "9:5:7" passes and
			// "24:00:00" fails; null input throws from Regex.IsMatch.
			return System.Text.RegularExpressions.Regex.IsMatch(StrSource, @"^((20|21|22|23|[0-1]?\d):[0-5]?\d:[0-5]?\d)$");
		}

		public static bool IsDateTime(string StrSource)
		{
			// Requires the exact pattern with zero-padded parts, so a single-digit month or hour
			// without its leading zero fails.
			System.IFormatProvider cultureProvider = new System.Globalization.CultureInfo("zh-CN", true);
			DateTime dt;
			return DateTime.TryParseExact(StrSource, "yyyy-MM-dd HH:mm:ss", cultureProvider, System.Globalization.DateTimeStyles.None, out dt);
		}
	}
}
