using Shared.Interface;
using System;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Location;
using System.Threading.Tasks;

namespace GarvaRel.Shared.ViewModel.MapModel
{
    /// <summary>
    /// Methods used for showing locations on the map
    /// </summary>
    public class MapViewModel : ViewModel
    {
        /// <summary>
        /// Action for the button to open location settings.
        /// </summary>
        /// <value>The open location settings.</value>
        public virtual Action OpenLocationSettings { get; set; }

        public virtual void RefreshSsaObjectsAsync(Action onFinish)
        {

        }

        public virtual void Init()
        {

        }
        /// <summary>
        /// Shows the settings dialog to enable location.
        /// </summary>
        /// <returns>The settings dialog.</returns>
        public virtual async Task ShowSettingsDialog()
        {
            // Exact, case-sensitive comparison with "iOS". Any other platform name uses the async
            // dialog variant.
            var platform = DiContainer.Default.Resolve<IEnvironment>().PlatformName();
            if (platform.Equals("iOS"))
            {
                // The iOS variant takes an explicit cancel text; null is passed as its second
                // argument.
                await ShowLocationServicesDisabledDialog(Res.strings.cancel, null);
            }
            else
            {
                await ShowLocationServicesDisabledDialogAsync(null);
            }
        }

        public virtual void DrawSsaObjects()
        {

        }

        public virtual void OnResume()
        {

        }

        public virtual void OnPause()
        {

        }

        public virtual bool ShowButtons()
        {
            return true;
        }

        public virtual bool ShowNoObjectMessage()
        {
            return true;
        }

        public virtual bool ShowPressAndHoldText()
        {
            return true;
        }
    }
}
