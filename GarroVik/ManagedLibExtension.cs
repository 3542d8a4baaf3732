/*
 * ReplaceRange swaps count items at index for the given objects and returns the removed ones.
 * Substring takes an end index instead of a length.
 */
using System.Collections.Generic;

namespace GarroVik
{
    static class ManagedLibExtension
    {
        public static List<T> ReplaceRange<T>(this List<T> source, int index, int count, params T[] objects)
        {
			List<T> ret = source.GetRange(index,count);
			
            source.RemoveRange(index, count);
            source.InsertRange(index, objects);

			return ret;
        }

		public static string Substring(this string source,int index, int lastIndex){

			return source.Substring(index,lastIndex - index);
		}
    }
}
