/*
 * Converts between Unix epoch times and DateTime. Also formats DateTime values, either in the
 * current culture after converting to local time or in a fixed invariant pattern.
 */
using System;
using System.Globalization;

namespace GarvaRel.Shared.Utils
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime MsToDateTime(long milliseconds)
        {
            // Result has Kind Utc: 86400000 ms gives 1970-01-02 00:00 UTC.
            return Epoch.AddMilliseconds(milliseconds);
        }

        public static DateTime SecToDateTime(this long seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        public static DateTime SecToDateTime(this int seconds)
        {
            return SecToDateTime((long)seconds);
        }

        public static long ToUnixTime(this DateTime dateTime)
        {
            // Unspecified and Local values are treated as local time. Fractional seconds are
            // truncated, so 00:01:30.9 UTC gives 90.
            return (long)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static string ToDateString(this DateTime dateTime)
        {
            return dateTime.ToString("d", CultureInfo.CurrentCulture);
        }

        public static string ToLongDateTimeString(this DateTime dateTime)
        {
            // Writes the value as it is, with no time zone conversion or offset.
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ToLocalizedString(this DateTime dateTime)
        {
            return dateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
        }

        public static string ToLocalizedLongString(this DateTime dateTime)
        {
            return dateTime.ToLocalTime().ToString("f", CultureInfo.CurrentCulture);
        }

        public static int GetCurrentDiffInMinutes(this DateTime dateTime)
        {
            // Truncates toward zero; a future time gives a negative count.
            return (int)(DateTime.UtcNow - dateTime.ToUniversalTime()).TotalMinutes;
        }

        public static DateTime Max(this DateTime first, DateTime second)
        {
            // Compares ticks regardless of Kind; on a tie it returns first.
            return first >= second ? first : second;
        }
    }
}
