/*
 * Turns a past moment into a short relative label: minutes under an hour, whole hours under a day,
 * and after that the localized date and time.
 */
using System;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared
{
    public static class TimeSinceExtensions
    {
        public static string ToTimeSinceString(this DateTime dateTime)
        {
            var since = DateTime.UtcNow - dateTime.ToUniversalTime();
            if (since < TimeSpan.FromMinutes(1))
            {
                return Res.strings.just_now;
            }
            if (since < TimeSpan.FromHours(1))
            {
                return string.Format(Res.strings.minutes_ago, (int)since.TotalMinutes);
            }
            if (since < TimeSpan.FromDays(1))
            {
                // Truncated, so 90 minutes ago gives 1 hour. A future time falls under the first
                // check and shows the just_now text.
                return string.Format(Res.strings.hours_ago, (int)since.TotalHours);
            }
            return dateTime.ToLocalizedString();
        }
    }
}
