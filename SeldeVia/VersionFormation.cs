/*
 * Turns a version string into one long so that versions can be compared as numbers. FormatVersion
 * splits the string into up to four parts, passes each through filterString to keep only its
 * digits, and weights each by its position. Any failure or a zero result falls back to a fixed
 * value.
 */
using System;
using System.Linq;
using System.Text;

namespace SeldeVia
{
    public class VersionFormation
    {
        public static long FormatVersion(string strVersion)
        {
            long lngVersion = 0;

            try
            {
                // "V1.2.3" becomes ".1.2.3" and splits into "1", "2" and "3". Only uppercase V is
                // replaced, but a part such as "v1" still keeps its digits through filterString.
                string[] arrVersion = strVersion.Replace("V", ".").Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                if (arrVersion != null)
                {

                    int partCount = arrVersion.Length;
                    if (partCount >= 1)
                    {
                        // The weights 10^12, 10^8, 10^4 and 1 give each later part four digits, so
                        // "V1.2.3" gives 1000200030000. Parts after the fourth are ignored, and a
                        // part of 10000 or more spills into the slot above it.
                        lngVersion += Convert.ToInt64(filterString(arrVersion[0])) * 1000000000000;
                    }
                    if (partCount >= 2)
                    {
                        lngVersion += Convert.ToInt64(filterString(arrVersion[1])) * 100000000;
                    }
                    if (partCount >= 3)
                    {
                        lngVersion += Convert.ToInt64(filterString(arrVersion[2])) * 10000;
                    }
                    if (partCount >= 4)
                    {
                        lngVersion += Convert.ToInt64(filterString(arrVersion[3]));
                    }
                }
            }
            catch (Exception ex)
            {
                // A part with no digits filters to "" and Convert.ToInt64 throws; a null input
                // also throws. The whole string is then parsed as a plain number, and a failed
                // parse leaves 0.
                Console.WriteLine(ex.ToString());
                long.TryParse(strVersion, out lngVersion);
            }
            
            // Zero, whether from a failure or from "0.0.0", is raised to 10^12, the same value as
            // version 1.
            if (lngVersion == 0)
            {
                lngVersion = 1000000000000;
            }
            return lngVersion;

        }

        /// <summary>
        /// Keeps only characters for which char.IsNumber is true, so "3b" gives "3".
        /// </summary>
        private static string filterString(string text)
        {
            var builder = new StringBuilder();
            foreach ( var item in text)
            {
                if (char.IsNumber(item))
                {
                    builder.Append(item);
                }
            }
            return builder.ToString();
        }
    }
}
