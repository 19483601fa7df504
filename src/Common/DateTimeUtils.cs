using System;

namespace ZALRELIN.Common
{
    public static class DateTimeUtils
    {
        /// <summary>
        /// The local time that lies the given number of seconds after 1970-01-01 UTC.
        /// </summary>
        public static DateTime DateTimeFrom1970(double seconds)
        {
            return DateTime.UnixEpoch.AddSeconds(seconds).ToLocalTime();
        }
    }
}
