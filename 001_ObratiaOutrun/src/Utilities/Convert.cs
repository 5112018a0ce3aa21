/*
 * Turns a DateTime into whole Unix seconds; the cast truncates toward zero, so 1.9 seconds after
 * the epoch gives 1.
 */
using System;

namespace Obratia.Outrun.Utilities.Time
{
    public static class Convert
    {
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ConvertToTimestamp(DateTime value)
        {
            return (long)(value.ToUniversalTime() - epoch).TotalSeconds;
        }
    }
}
