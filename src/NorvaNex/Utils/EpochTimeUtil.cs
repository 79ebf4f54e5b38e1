using System;

namespace NorvaNex.Utils
{
    /// <summary>
    /// Times as milliseconds since 1970-01-01 UTC, the unit of every analytics timestamp.
    /// </summary>
    public static class EpochTimeUtil
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long GetNowEpochUtc()
        {
            return DateToEpochUtc(DateTime.UtcNow);
        }

        /// <summary>
        /// A local or unspecified time is converted to UTC first.
        /// </summary>
        public static long DateToEpochUtc(DateTime date)
        {
            return (long)(date.ToUniversalTime() - Epoch).TotalMilliseconds;
        }
    }
}
