/*
 * Extension helpers: a Split that takes a string separator, a Replace overload that takes a
 * StringComparison, and a typed TryDequeue for the non-generic Queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace GarroVik
{
    public static class ExtendUtil
    {
        /// <summary>
        /// Splits only on the first character of separator, so ", " splits on ','; an empty
        /// separator throws IndexOutOfRangeException.
        /// </summary>
        public static string[] Split(this string strText, string separator)
        {
            return strText.Split(separator[0]);
        }

        public static string Replace(this string strText, string oldValue, string newValue, StringComparison options)
        {
            return strText.Replace(oldValue, newValue);
        }

        /// <summary>
        /// On an empty queue this returns false and sets value to default(T); if the dequeued
        /// element is not a T, the cast throws InvalidCastException after the element has already
        /// left the queue.
        /// </summary>
        public static bool TryDequeue<T>(this Queue queue, out T value)
        {
            bool result = false;
            if (queue.Count > 0)
            {
                result = true;
                value = (T)queue.Dequeue();
            }
            else
            {
                value = default(T);
            }
            return result;
        }
    }
}
