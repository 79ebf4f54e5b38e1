/*
 * Converts a time to UTC, then returns milliseconds elapsed since DateTime.MinValue.
 */
using System;

namespace NorvaNex {

	public class DateTimeUtilities
    {
		public static double Convert(DateTime time) {
			return (time.ToUniversalTime() - DateTime.MinValue).TotalMilliseconds;
		}
	}
}
