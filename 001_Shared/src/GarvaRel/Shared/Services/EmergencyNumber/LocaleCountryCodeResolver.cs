/*
 * Supplies the country code as the current region's two-letter ISO name from the ILocalize
 * service, wrapped in an already completed task.
 */
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Services.EmergencyNumber
{
    public class LocaleCountryCodeResolver : ICountryCodeResolver
    {
        public string Type => "Locale";

        public Task<string> ResolveAsync()
        {
            var code = DiContainer.Default.Resolve<ILocalize>().CurrentRegion.TwoLetterISORegionName;
            return Task.FromResult(code);
        }
    }
}
