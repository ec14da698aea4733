/*
 * Takes the country code from the SIM through the ISimService resolved at construction.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Services.EmergencyNumber
{
    public class SimCountryCodeResolver : ICountryCodeResolver
    {
        private readonly ISimService simService;

        public string Type => "SIM";

        public SimCountryCodeResolver()
        {
            simService = DiContainer.Default.Resolve<ISimService>();
        }

        public Task<string> ResolveAsync()
        {
            var code = simService.GetCountryCode();
            // Only null is turned into an exception, which makes GetCountryCodeAsync fall through
            // to the locale resolver.
            if (code == null)
            {
                throw new InvalidOperationException("SIM returned empty country code");
            }

            return Task.FromResult(code);
        }
    }
}
