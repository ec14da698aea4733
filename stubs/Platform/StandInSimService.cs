// Stands in for the app projects' ISimService: the country of the SIM card.
using GarvaRel.Shared.Utils;

namespace GarvaRel.Stubs.Platform
{
    public class StandInSimService : ISimService
    {
        // ISO 3166 two-letter code of the SIM's country; null: no SIM card.
        public static string CountryCode { get; set; }

        public string GetCountryCode() => CountryCode;
    }
}
