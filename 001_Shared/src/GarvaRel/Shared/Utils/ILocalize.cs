/*
 * Localization: the current culture and region, resource setup and refresh, a US-English flag, and
 * formatting of UTC dates, with or without seconds, and of whole numbers.
 */
using System;
using System.Globalization;

namespace GarvaRel.Shared.Utils
{
    public interface ILocalize
    {
        CultureInfo CurrentCulture { get; }
        RegionInfo CurrentRegion { get; }
        void InitializeResx();
        bool IsEnglishUS { get; }
        String FormatUtcDate(DateTime utcDateTime);
        String FormatNumber(long number);
        void UpdateLocalization();
        String FormatUtcDateWithSeconds(DateTime dateTime);
    }
}
