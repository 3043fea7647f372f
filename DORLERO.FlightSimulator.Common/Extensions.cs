/*
 * Holds small extension helpers: date formatting for display, plus internal helpers that read a
 * numeric flag as a boolean, test inclusive ranges, convert between degrees and radians, and
 * insert-or-replace dictionary entries. GeoPosition relies on ToRadians and ToDegrees in its
 * distance and bearing calculations.
 */
using System;
using System.Collections.Generic;

namespace DORLERO.FlightSimulator.Common
{
    /// <summary>
    /// Simulator-specific extension methods to the builtin Types.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Converts DateTime to a formatted string, e.g. "2016-05-30 09:11:13".
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ToLongString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// Converts DateTime to a formatted string, e.g. "2016-05-30".
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string ToShortString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd");

        /// <summary>
        /// Only exactly 1 counts as true; 0, 2 or any other value is false, so a flag stored as
        /// some other non-zero value reads as false.
        /// </summary>
        internal static bool IsTrue(this byte value)
        {
            return value == 1;
        }

        internal static bool IsTrue(this short value)
        {
            return value == 1;
        }

        internal static bool IsTrue(this ushort value)
        {
            return value == 1;
        }

        internal static bool IsTrue(this uint value)
        {
            return value == 1;
        }

        /// <summary>
        /// Both ends are inclusive, so 5.Between(1, 5) is true; if v1 is greater than v2, no value
        /// passes.
        /// </summary>
        internal static bool Between(this int value, int v1, int v2)
        {
            return value >= v1 && value <= v2;
        }

        internal static bool Between(this byte value, byte v1, byte v2)
        {
            return value >= v1 && value <= v2;
        }

        internal static double ToRadians(this double input)
        {
            return input * (Math.PI / 180);
        }

        internal static double ToDegrees(this double angle)
        {
            return angle * (180 / Math.PI);
        }

        /// <summary>
        /// Overwrites the value for an existing key and adds a new key otherwise, so a duplicate
        /// key never reaches Add and never makes it throw.
        /// </summary>
        internal static void UpdateDictionary<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                dictionary[key] = value;
            else
                dictionary.Add(key, value);
        }
    }
}
