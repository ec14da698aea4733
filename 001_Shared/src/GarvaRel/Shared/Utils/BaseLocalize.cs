/*
 * Base for platform localizers. Subclasses supply the culture, the region and date formatting,
 * while this class sets that culture on the Res.strings, Res.errors and Res.faqs resources. The
 * constructor reads the culture and region and applies them at once. UpdateLocalization repeats
 * this on a locale change, then lets the subclass refresh and finally posts a LocalizationEvent.
 */
using System.Globalization;
using DSoft.Messaging;

namespace GarvaRel.Shared.Utils
{
    public abstract class BaseLocalize : ILocalize
    {
        private CultureInfo currentCulture;
        private RegionInfo currentRegion;

        public CultureInfo CurrentCulture { get => currentCulture; }
        public RegionInfo CurrentRegion { get => currentRegion; }

        public BaseLocalize()
        {
            // The abstract getters run here, before any derived constructor body, so overrides can
            // use only state that already exists by then.
            this.currentCulture = GetCurrentCulture();
            this.currentRegion = GetCurrentRegion();
            this.InitializeResx();
        }

        public void InitializeResx()
        {
            Res.strings.Culture = CurrentCulture;
            Res.errors.Culture = CurrentCulture;
            Res.faqs.Culture = CurrentCulture;
        }

        public void UpdateLocalization()
        {
            var oldLocaleDescription = $"Language: {currentCulture}, Region: {currentRegion.DisplayName}";
            currentCulture = GetCurrentCulture();
            currentRegion = GetCurrentRegion();
            Logger.Info($"Locale changed from {oldLocaleDescription} to Language: {currentCulture}, Region: {currentRegion.DisplayName}");

            InitializeResx();
            InnerUpdateLocalization();

            // Posted last, so listeners see the new culture both in the resources and in the
            // subclass.
            MessageBus.Default.Post(new LocalizationEvent());
        }

        public string FormatNumber(long number)
        {
            // N0 groups digits with no decimals, so 1234567 becomes 1,234,567 under en-US.
            return number.ToString("N0", CurrentCulture);
        }

        protected abstract void InnerUpdateLocalization();
        public abstract bool IsEnglishUS { get; }
        public abstract string FormatUtcDate(System.DateTime utcDateTime);

        protected abstract CultureInfo GetCurrentCulture();
        protected abstract RegionInfo GetCurrentRegion();
        public abstract string FormatUtcDateWithSeconds(System.DateTime utcDateTime);
    }
}
