using System;

namespace Obratia.Outrun.Utilities
{
    public static class StatusUtilities
    {
        /// <summary>
        /// A Unix time stamp (seconds since 1970-01-01 UTC) as local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long aUnixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(aUnixTimeStamp).ToLocalTime();
        }
    }
}
