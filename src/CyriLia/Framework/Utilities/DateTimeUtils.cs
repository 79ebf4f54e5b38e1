/*
 * Converts between DateTime values and Unix timestamps in seconds, and parses strings without
 * throwing.
 */
using System;

namespace CyriLia.Framework.Utilities
{
    public static class DateTimeUtils
    {
        public static DateTime SafeParse(string input)
        {
            DateTime parsedDate;
            // On failure TryParse leaves parsedDate at its default, so null or unparseable input
            // returns DateTime.MinValue.
            DateTime.TryParse(input, out parsedDate);
            return parsedDate;
        }

        public static DateTime ConvertFromTimestamp(long timestamp, bool inMilliSeconds = false)
        {
            // Integer division drops the fraction, so 1500 ms becomes 1 s.
            if (inMilliSeconds)
                timestamp = timestamp / 1000;
            DateTime datetime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // The UTC instant is returned as local time.
            datetime = datetime.AddSeconds(timestamp).ToLocalTime();
            return datetime;
        }

        public static long Timestamp(this DateTime time)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // A local-kind time is converted to UTC before subtraction; other kinds are used as given.
            return (long)((time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time) - epoch).TotalSeconds;
        }
    }
}
