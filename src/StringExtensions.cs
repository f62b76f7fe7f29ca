/*
 * String helpers: culture-independent formatting and a null-or-empty check callable as an
 * extension.
 */
using System;
using System.Globalization;

namespace StarTaker.Utility
{
    public static class StringExtensions
    {
        /// <summary>
        /// The invariant culture keeps number formatting the same on every locale.
        /// </summary>
        public static string FormatInvariant(this string format, params object[] arguments)
        {
            return string.Format(CultureInfo.InvariantCulture, format, arguments);
        }
		
        public static bool IsNullOrEmpty(this string s)
        {
            return String.IsNullOrEmpty(s);
        }
    }
}
