/*
 * Converts between .NET ticks and Unix time, with EPOCH as the tick count of the Unix epoch.
 */
using System;

namespace Cometan2
{
    public class UnixEpochTime
    {
        public static long now()
        {
            return (DateTime.Now.ToUniversalTime().Ticks - EPOCH) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Expects UTC ticks and gives milliseconds; for example, EPOCH + 20,000 ticks gives 2.
        /// </summary>
        public static long toUnixEpochTime(long time)
        {
            return (time - EPOCH) / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Unix seconds as local time.
        /// </summary>
        public static DateTime FromUnixTime(long seconds)
        {
            // Takes seconds, not milliseconds as the methods above return.
            return new DateTime(EPOCH + seconds * TimeSpan.TicksPerSecond, DateTimeKind.Utc).ToLocalTime();
        }

        public const long EPOCH = 621355968000000000L;  // UNIXエポック時刻 (Ticks)
    }
}
