// Stands in for the app projects' ILocalize, built on the project's BaseLocalize: the device's language, region and date formats.
using System;
using System.Globalization;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Stubs.Platform
{
    public class StandInLocalize : BaseLocalize
    {
        // The device's language; changes take effect on ILocalize.UpdateLocalization(), as on a phone when the locale changes.
        public static CultureInfo Culture { get; set; } = new CultureInfo("en-US");

        // The device's region; null: the region of Culture.
        public static RegionInfo Region { get; set; }

        public override bool IsEnglishUS => CurrentCulture.Name == "en-US";

        // Short date and time in the device's time zone.
        public override string FormatUtcDate(DateTime utcDateTime) => ToDeviceTime(utcDateTime).ToString("g", CurrentCulture);

        public override string FormatUtcDateWithSeconds(DateTime utcDateTime) => ToDeviceTime(utcDateTime).ToString("G", CurrentCulture);

        protected override CultureInfo GetCurrentCulture() => Culture;

        protected override RegionInfo GetCurrentRegion() => Region ?? new RegionInfo(CultureInfo.CreateSpecificCulture(Culture.Name).Name);

        // The platform re-reads its own UI resources here; the shared resources are re-pointed by BaseLocalize.
        protected override void InnerUpdateLocalization()
        {
        }

        private static DateTime ToDeviceTime(DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.Local);
        }
    }
}
