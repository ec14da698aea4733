/*
 * Sets the emergency number in Settings from the device's country code. Resolve runs the work on a
 * thread-pool task. GetCountryCodeAsync tries the resolvers in order, and the first one that
 * returns without throwing supplies the code, which UpdateEmergencyNumber looks up in
 * EmergencyNumbers. When no resolver succeeds or the code has no entry, the stored number is kept
 * and only a log line records the outcome.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Services.EmergencyNumber
{
    public class EmergencyNumberResolver
    {
        private readonly ICountryCodeResolver[] resolvers;

        public EmergencyNumberResolver()
        {
            // The order sets priority: location services, then SIM, then locale. All three are
            // built here, so their constructors run even when an earlier resolver succeeds.
            resolvers = new ICountryCodeResolver[]
            {
                new LocationServicesCountryCodeResolver(),
                new SimCountryCodeResolver(),
                new LocaleCountryCodeResolver()
            };
        }

        public static void Resolve()
        {
            // The instance, and so every resolver constructor, is created on the caller's thread
            // before Task.Run. The returned task is dropped, and ResolveAsync catches its own
            // failures.
            Task.Run(new EmergencyNumberResolver().ResolveAsync);
        }

        private async Task ResolveAsync()
        {
            try
            {
                Logger.Info("EmergencyNumberResolver - initializing emergency number");
                var countryCode = await GetCountryCodeAsync();
                // Reached only when a resolver returned null without throwing; when every resolver
                // fails, the exception thrown below lands in the catch instead.
                if (countryCode == null)
                {
                    Logger.Error("Failed to get country code, emergency number not initialized");
                    return;
                }
                UpdateEmergencyNumber(countryCode);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to initialize emergenecy number", ex);
            }
        }

        private void UpdateEmergencyNumber(string countryCode)
        {
            if (EmergencyNumbers.TryGetNumber(countryCode, out string number))
            {
                Settings.Instance.EmergencyNumber = number;
                Logger.Info($"Initialized emergency number to {number} using country code {countryCode}");
            }
            else
            {
                Logger.Warn($"Failed to find emergency number for country code {countryCode}. Keeping current emergency number {Settings.Instance.EmergencyNumber}");
            }
        }

        private async Task<string> GetCountryCodeAsync()
        {
            // A resolver that throws is logged and skipped; the first value returned ends the
            // search, whatever it is.
            foreach (var resolver in resolvers)
            {
                try
                {
                    var countryCode = await resolver.ResolveAsync();
                    Logger.Info($"EmergencyNumberResolver - country code {countryCode} detected using {resolver.Type}");
                    return countryCode;
                }
                catch (Exception ex)
                {
                    Logger.Warn($"EmergencyNumberResolver - Failed to get location using {resolver.Type}: {ex.Message}");
                }
            }
            throw new InvalidOperationException("EmergencyNumberResolver - Failed to get country code");
        }
    }
}
