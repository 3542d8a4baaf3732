using System;
using System.Collections.Generic;
using System.Linq;

namespace GarroVik
{
    /// <summary>
    /// Class containing Java compatibility code
    /// </summary>
    static class CompatibilityExtensions
    {
        /// <summary>
        /// Emulates the implementation of LinkedList.splice() in .NET
        /// </summary>
        /// <param name="input"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="objects"></param>
        /// <returns></returns>
        public static List<T> Splice<T>(List<T> input, int start, int count, params T[] objects)
        {
            // Removes count items at start, inserts objects there and returns what was removed.
            // [a,b,c,d] with start 1, count 2 and object x becomes [a,x,d] and returns [b,c]. A
            // range past the list end throws.
            List<T> result=input.GetRange(start, count);
            input.RemoveRange(start, count);
            input.InsertRange(start, objects);

            return result;
        }

        /// <summary>
        /// Emulates the implementation of Java's String.subString(begin, end), which differs
        /// from .NET's implementation.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static string JavaSubstring(string s, int begin, int end)
        {
            // end is exclusive: ("abcdef", 1, 4) gives "bcd". end before begin throws.
            return s.Substring(begin, end - begin);
        }
    }
}
