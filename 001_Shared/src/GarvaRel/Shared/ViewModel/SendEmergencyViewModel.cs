/*
 * Waits for an emergency event, looked up by eventId among the organization's events, to finish
 * sending, then opens its details screen with a busy indicator shown meanwhile. Both entry points
 * warn when location services are off. When offline they report CannotConnect instead of waiting.
 * Any exception, including a missing event, goes to ErrorHandler as EventGenericSendEmergency, and
 * close is called in finally. OnCreate runs this flow only on iOS and otherwise just invokes
 * checkLocationPermissions; OpenDetailsScreen runs it on any platform and shows the location
 * warning only while a settings flag allows it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;

namespace GarvaRel.Shared.ViewModel
{
    public class SendEmergencyViewModel : ViewModel
    {
        private readonly Action close;
        private readonly int eventId;
        private readonly Action<int> openEmergencyDetails;
        /// <summary>
        /// Captured once in the constructor, so every lookup uses the connection that existed when
        /// this view model was built.
        /// </summary>
        private readonly OrganizationConnection orgConnection;
        private object ctx;

        public SendEmergencyViewModel(int eventId, Action<int> openEmergencyDetails, Action close)
        {
            this.close = close;
            this.openEmergencyDetails = openEmergencyDetails;
            this.eventId = eventId;
            orgConnection = OrganizationConnection.Instance;
        }

        private void OnBackPressed()
        {

        }

        private async Task NotifyIfLocationServicesNotAvailable()
        {
            var geoLocator = new GeolocatorWrapper();
            if (!geoLocator.IsGeolocationEnabled)
                await ShowLocationServicesDisabledDialogAsync(OnBackPressed);
        }

        /// <summary>
        /// async void, so callers cannot await it; exceptions from the lookup and the send are
        /// caught and reported, and close still runs after a failure.
        /// </summary>
        public async void OnCreate(object context, bool connectedtoNetwork, Action checkLocationPermissions = null)
        {
            var env = DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>();
            if (env.PlatformName().Equals("iOS"))
            {
                try
                {
                    // The using block disposes the busy indicator before the catch and finally
                    // run, so it is gone before any error dialog and before close.
                    using (await CreateBusyIndicator(""))
                    {
                        // SingleOrDefault returns null when no event matches and throws
                        // InvalidOperationException when more than one does; both cases end in the
                        // catch below.
                        var emergencyEvent = orgConnection.Events.All.OfType<EmergencyEvent>().SingleOrDefault(e => e.Id == eventId);
                        if (emergencyEvent == null)
                            throw new InvalidOperationException("Failed to find emergency event with id=" + eventId);

                        await NotifyIfLocationServicesNotAvailable();

                        if (connectedtoNetwork)
                        {
                            // A fault from SendTask also lands in the catch; the details screen
                            // opens only after it completes.
                            await emergencyEvent.SendTask;
                            openEmergencyDetails(eventId);
                        }
                        else
                        {
                            await ErrorHandler.HandleAsync(Error.CannotConnect);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await ErrorHandler.HandleAsync(ex, Error.EventGenericSendEmergency);
                }
                finally
                {
                    close();
                }
            }
            else
            {
                checkLocationPermissions?.Invoke();
            }
        }

        public async Task OpenDetailsScreen(bool connectedtoNetwork)
        {
            try
            {
                using (await CreateBusyIndicator(Res.strings.emergency_sending))
                {
                    var emergencyEvent = orgConnection.Events.All.OfType<EmergencyEvent>().SingleOrDefault(e => e.Id == eventId);
                    if (emergencyEvent == null)
                        throw new InvalidOperationException("Failed to find emergency event with id=" + eventId);

                    if (Settings.Instance.canShowDevicePopUpEmergency)
                    {
                        await NotifyIfLocationServicesNotAvailable();
                        // Cleared after the first warning, so later calls skip the location check
                        // until the flag is set again.
                        Settings.Instance.canShowDevicePopUpEmergency = false;
                    }

                    if (connectedtoNetwork)
                    {
                        await emergencyEvent.SendTask;
                        openEmergencyDetails(eventId);
                    }
                    else
                    { await ErrorHandler.HandleAsync(Error.CannotConnect); }
                }
            }
            catch (Exception ex)
            {
                await ErrorHandler.HandleAsync(ex, Error.EventGenericSendEmergency);
            }
            finally
            {
                close();
            }
        }
    }
}
