/*
 * Converts between DateTime values, Unix epoch counts and other encodings, measures spans against
 * the local clock, and renders dates, times and durations as display strings. Conversions count
 * from Epoch. The numeric-to-local converters clamp negatives to zero, fall back to DateTime.Now
 * when a conversion throws, and choose seconds or milliseconds from the length of the number's
 * text. The three display formatters read AirConfig.Shares.CurrentUILanguage and pick a format by
 * its "en", "ko" or other prefix; after logging any exception they return an empty string.
 * CurrentPid hands out increasing longs from a counter seeded with the Unix milliseconds at type
 * initialization.
 */
using System;

namespace GarroVik
{
	public struct DateTimeHelper
	{
		public static readonly DateTime Epoch = new DateTime(1970, 1, 1);

		/// <summary>
		/// Seeded once, when the type is initialized, with the current Unix milliseconds, so ids
		/// from CurrentPid start just above that moment's timestamp.
		/// </summary>
		private static long _pidCounter = CurrentUnixMilliseconds;

		public static long CurrentPid
		{
			get
			{
				// Increments before returning, so each read yields a value one higher than the
				// previous read.
				_pidCounter++;
				return _pidCounter;
			}
		}

		/// <summary>
		/// Subtracts secondDate from firstDate, so the result is positive when firstDate is later.
		/// diffType is case-insensitive, and any unit other than m, s or y returns 0.
		/// </summary>
		public static int DateDiff(DateTime firstDate, DateTime secondDate, string diffType)
		{
			TimeSpan timeSpan = firstDate.Subtract(secondDate);
			string unit = diffType.ToLower();
			if (unit == "m")
			{
				// Convert.ToInt32 rounds to the nearest integer with ties to even, so a 90-second
				// span gives 2 minutes and a 150-second span also gives 2.
				return Convert.ToInt32(timeSpan.TotalMinutes);
			}
			if (unit == "s")
			{
				return Convert.ToInt32(timeSpan.TotalSeconds);
			}
			if (unit == "y")
			{
				// Years are counted as 365-day blocks with no leap-year adjustment, then rounded
				// the same way.
				return Convert.ToInt32(timeSpan.TotalDays / 365.0);
			}
			return 0;
		}

		public static long ToUnixMilliseconds(DateTime dt)
		{
			return (long)(dt.ToUniversalTime() - Epoch).TotalMilliseconds;
		}

		public static long CurrentUnixMilliseconds => (long)(DateTime.Now.ToUniversalTime() - Epoch).TotalMilliseconds;

		public static long ToUnixSeconds(DateTime dt)
		{
			return (long)(dt.ToUniversalTime() - Epoch).TotalSeconds;
		}

		public static long CurrentUnixSeconds => (long)(DateTime.Now.ToUniversalTime() - Epoch).TotalSeconds;

		public static double CurrentTotalSeconds(DateTime dt)
		{
			return (DateTime.Now - dt).TotalSeconds;
		}

		public static DateTime ToLocaltimeFromSeconds(double seconds)
		{
			DateTime result;
			try
			{
				DateTime epoch = Epoch;
				if (seconds < 0.0)
				{
					seconds = 0.0;
				}
				// Decides the unit from the character count of the number's default text, which
				// includes any decimal separator and fraction digits. 1700000000000 has 13
				// characters and is read as milliseconds; 1700000000 has 10 and is read as
				// seconds.
				if (seconds.ToString().Length >= 13)
				{
					result = epoch.AddMilliseconds(seconds);
					result = result.ToLocalTime();
				}
				else
				{
					result = epoch.AddSeconds(seconds).ToLocalTime();
				}
			}
			catch
			{
				// Any out-of-range result lands here and yields the current local time instead of
				// an error.
				result = DateTime.Now;
			}
			return result;
		}

		public static DateTime ToLocaltimeFromMilliseconds(double milliseconds)
		{
			DateTime result;
			try
			{
				if (milliseconds < 0.0)
				{
					milliseconds = 0.0;
				}
				DateTime epoch = Epoch;
				// Mirrors the rule in ToLocaltimeFromSeconds from the other side: only text of
				// exactly 10 characters is taken as seconds, so 1700000000 is treated as seconds
				// while every other length stays milliseconds.
				if (milliseconds.ToString().Length == 10)
				{
					result = epoch.AddSeconds(milliseconds);
					result = result.ToLocalTime();
				}
				else
				{
					result = epoch.AddMilliseconds(milliseconds).ToLocalTime();
				}
			}
			catch
			{
				result = DateTime.Now;
			}
			return result;
		}

		public static double ToDifferenceFromMillSeconds(long millSeconds)
		{
			DateTime dateTime = ToLocaltimeFromMilliseconds(millSeconds);
			// Casting to long drops the fractional seconds before the value is returned as a
			// double.
			return (long)(DateTime.Now - dateTime).TotalSeconds;
		}

		public static DateTime FromUnixEpoch(int seconds)
		{
			// Builds the span from seconds alone, so a negative argument gives a moment before
			// Epoch.
			return Epoch.Add(new TimeSpan(0, 0, seconds));
		}

		public static DateTime FromMilliseconds(double milliseconds)
		{
			try
			{
				if (milliseconds < 0.0)
				{
					milliseconds = 0.0;
				}
				DateTime epoch = Epoch;
				return epoch.AddMilliseconds(milliseconds);
			}
			catch
			{
				return DateTime.Now;
			}
		}

		public static DateTime FromSeconds(long seconds)
		{
			return Epoch.AddSeconds(seconds);
		}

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

		public static DateTime FromOADate(double date)
		{
			// FromOADate yields a value whose Kind is unspecified, and ToLocalTime treats such
			// values as UTC before converting.
			return DateTime.FromOADate(date).ToLocalTime();
		}

		public static int GetDayWithToDay(DateTime dt)
		{
			// Rounds partial days up. A moment 1.2 days ahead gives 2, and one half a day ago
			// gives ceiling(-0.5), which is 0, so only moments at least a full day in the past
			// reach the -1 branch.
			int days = (int)Math.Ceiling((dt - DateTime.Now).TotalDays);
			if (days < 0)
			{
				days = -1;
			}
			return days;
		}

		public static int GetDiffDayWithToDay(DateTime dt)
		{
			// Round-tripping through the short date string drops the time of day, so the result
			// counts calendar days and is positive when dt falls before today.
			DateTime today = Convert.ToDateTime(DateTime.Now.ToShortDateString());
			DateTime day = Convert.ToDateTime(dt.ToShortDateString());
			TimeSpan timeSpan = today.Subtract(day);
			return timeSpan.Days;
		}

		public static double GetCostSeconds(DateTime startTime)
		{
			return (DateTime.Now - startTime).TotalSeconds;
		}

		public static string FormatDate(long timestamp)
		{
			// The timestamp passes through ToLocaltimeFromMilliseconds, so a 10-character value is
			// read as seconds.
			return FormatDate(ToLocaltimeFromMilliseconds(timestamp));
		}

		public static string FormatDate(DateTime dtArrive)
		{
			string formatted = string.Empty;
			try
			{
				// A null language makes StartsWith throw. The inner catch swallows that first
				// throw, the next check throws again, and the outer catch logs it and returns the
				// empty string.
				string currentUILanguage = AirConfig.Shares.CurrentUILanguage;
				System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					if (!currentUILanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase))
					{
						if (currentUILanguage.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
						{
							// The chosen culture only affects the last branch below, since the
							// "en" and "ko" formats use the thread's current culture. A failed
							// culture lookup leaves that current culture in place.
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh-Hans");
						}
						else if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("ko");
						}
						else
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
						}
					}
				}
				catch
				{
				}
				if (currentUILanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase))
				{
					formatted = dtArrive.ToString("MMM dd yyyy");
				}
				else if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
				{
					formatted = dtArrive.ToString("yyyy-MM-dd");
				}
				else
				{
					formatted = dtArrive.ToString("MM-dd-yyyy", cultureInfo);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FormatDate Exception");
			}
			return formatted;
		}

		public static string FormatDateTime(DateTime dtArrive)
		{
			string formatted = string.Empty;
			try
			{
				string currentUILanguage = AirConfig.Shares.CurrentUILanguage;
				System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					if (!currentUILanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase))
					{
						if (currentUILanguage.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh-Hans");
						}
						else if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("ko");
						}
						else
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
						}
					}
				}
				catch
				{
				}
				if (currentUILanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase))
				{
					// hh with tt gives a 12-hour clock with an AM/PM marker for English, while the
					// other branches use the 24-hour HH.
					formatted = dtArrive.ToString("MMM dd yyyy hh:mm:ss tt");
				}
				else if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
				{
					formatted = dtArrive.ToString("yyyy-MM-dd HH:mm:ss");
				}
				else
				{
					formatted = dtArrive.ToString("MM-dd-yyyy HH:mm:ss", cultureInfo);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FormatDate Exception");
			}
			return formatted;
		}

		public static string FormatTime(long timestamp)
		{
			return FormatTime(ToLocaltimeFromMilliseconds(timestamp));
		}

		public static string FormatTime(DateTime dtArrive)
		{
			string formatted = string.Empty;
			try
			{
				string currentUILanguage = AirConfig.Shares.CurrentUILanguage;
				System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					if (!currentUILanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase))
					{
						if (currentUILanguage.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("zh-Hans");
						}
						else if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("ko");
						}
						else
						{
							cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
						}
					}
				}
				catch
				{
				}
				// Compares year, month and day against the local clock one field at a time. The
				// same-year branch covers any other day of this year, and other years fall to the
				// full-date formats.
				if (dtArrive.Year == DateTime.Now.Year && dtArrive.Month == DateTime.Now.Month && dtArrive.Day == DateTime.Now.Day)
				{
					if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
					{
						// Quoted formatted in the format string is copied out literally, so only the
						// time part comes from the date.
						formatted = dtArrive.ToString("'오늘' HH:mm:ss");
					}
					else
					{
						formatted = dtArrive.ToString("'Today' HH:mm:ss");
					}
				}
				else if (dtArrive.Year == DateTime.Now.Year)
				{
					if (currentUILanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase))
					{
						// The month-day pattern comes from a resource string, so its layout is set
						// outside this method.
						formatted = dtArrive.ToString(ResourcesHelper.GetString("timeStringFormatInMonthDay"));
					}
					else if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
					{
						formatted = dtArrive.ToString("M월 d일 HH:mm:ss", cultureInfo);
					}
					else
					{
						formatted = dtArrive.ToString(ResourcesHelper.GetString("timeStringFormatInMonthDay"), cultureInfo);
					}
				}
				else if (currentUILanguage.StartsWith("en", StringComparison.OrdinalIgnoreCase))
				{
					formatted = dtArrive.ToString("MMM dd yyyy");
				}
				else if (currentUILanguage.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
				{
					formatted = dtArrive.ToString("yyyy-MM-dd");
				}
				else
				{
					formatted = dtArrive.ToString("MM-dd-yyyy", cultureInfo);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FormatDate Exception");
			}
			return formatted;
		}

		public static string FormatDuration(long timeSeconds, bool longTimeFormat = false)
		{
			string formatted = string.Empty;
			// Splits the seconds by integer division, so 3725 gives 1 hour, 2 minutes and 5
			// seconds.
			long hours = timeSeconds / 3600;
			long minutes = (timeSeconds - hours * 3600) / 60;
			long seconds = timeSeconds - hours * 3600 - minutes * 60;
			if (longTimeFormat)
			{
				formatted = $"{hours.ToString().PadLeft(2, '0')}:{minutes.ToString().PadLeft(2, '0')}:{seconds.ToString().PadLeft(2, '0')}";
			}
			else if (hours > 0L && (minutes > 0L || seconds > 0L))
			{
				// Hours are printed here only alongside nonzero minutes or seconds, so 3725 gives
				// "01:02:05". Hours are not capped, so 360005 gives "100:00:05".
				formatted = $"{hours.ToString().PadLeft(2, '0')}:{minutes.ToString().PadLeft(2, '0')}:{seconds.ToString().PadLeft(2, '0')}";
			}
			else if (minutes > 0L || seconds > 0L)
			{
				// Under an hour the hours field is dropped, so 65 gives "01:05".
				formatted = $"{minutes.ToString().PadLeft(2, '0')}:{seconds.ToString().PadLeft(2, '0')}";
			}
			else if (hours > 0L)
			{
				// A whole number of hours prints just the count, so 7200 gives "2" with no padding
				// or colons.
				formatted = hours.ToString();
			}
			else if (hours == 0L)
			{
				formatted = "00";
			}
			return formatted;
		}

		public static string FormatHours(int value)
		{
			// Takes a count of minutes. 125 gives "2h 5m", 120 gives "2h" and 5 gives "5m", while
			// zero or negative input falls through to "0m".
			long hours = value / 60;
			long minutes = value - hours * 60;
			if (hours > 0 && minutes > 0)
			{
				return $"{hours}h {minutes}m";
			}
			if (hours > 0)
			{
				return hours + "h";
			}
			if (minutes > 0)
			{
				return minutes + "m";
			}
			return "0m";
		}

		public static bool IsDate(string StrSource)
		{
			bool result = false;
			try
			{
				if (DateTime.TryParse(StrSource, out var _))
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
			// Matches exactly eight digits and nothing else, with no check that they form a valid
			// time.
			return System.Text.RegularExpressions.Regex.IsMatch(StrSource, "^([0-9]){8}$");
		}

		public static bool IsDateTime(string StrSource)
		{
			IFormatProvider provider = new System.Globalization.CultureInfo("en-US", useUserOverride: true);
			// Requires this exact pattern: day, month, four-digit year, then a 12-hour hh with no
			// AM/PM marker, so hours above 12 fail.
			return DateTime.TryParseExact(StrSource, "dd/MM/yyyy hh:mm:ss", provider, System.Globalization.DateTimeStyles.None, out var _);
		}
	}
}
