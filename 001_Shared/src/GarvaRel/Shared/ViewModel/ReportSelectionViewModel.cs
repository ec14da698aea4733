/*
 * Backs the report-type picker. It lists report categories from the shared organization connection
 * and refreshes them in the background or with refresh callbacks around the call. It also shows
 * location-disabled dialogs that record whether a settings prompt was displayed.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Res;
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.ViewModel
{
    public class ReportSelectionViewModel : ViewModel
    {
        public string Title { get; set; }

        public bool IsRefreshing { get; private set; }
        public bool IsLocationSettingsDialogDisplayed { get; private set; }
        public IReadOnlyList<EventCategory> EventCategories => OrganizationConnection.Instance.EventCategories.Reports;

        protected OrganizationConnection connection = OrganizationConnection.Instance;

        public void RefreshCategories(Action onFinish)
        {
            // Runs on the thread pool and is not awaited, so onFinish runs on a background thread
            // after both success and a handled failure.
            Task.Run(async () =>
            {
                try
                {
                    await OrganizationConnection.Instance.RefreshCategoriesAsync();
                }
                catch (Exception ex)
                {
                    ErrorHandler.Handle(ex, Error.MobileNotifierGenericAlertsFetch);
                }
                onFinish();
            });
        }

        public async void RefreshCategoriesEvents(Action onRefreshStarted, Action onRefreshFinished)
        {
            try
            {
                IsRefreshing = true;
                onRefreshStarted();
                await OrganizationConnection.Instance.RefreshCategoriesAsync();
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex, Error.MobileNotifierGenericAlertsFetch);
            }
            finally
            {
                // The finally block clears IsRefreshing and calls onRefreshFinished even when the
                // refresh fails.
                IsRefreshing = false;
                onRefreshFinished();
            }
        }

        public async Task<bool> LocationDisabledSettingsDialog()
        {
            GeolocatorWrapper locatorWrapper = new GeolocatorWrapper();
            // The dialog appears only when device geolocation is off; with location on, this
            // returns true at once.
            if (!locatorWrapper.IsGeolocationEnabled)
            {
                var result = await ShowLocationServicesDisabledDialogReport(strings.location_permission_report_template_device_level, strings.dismiss);
                // Result 0 opens the settings dialog and returns false. Any other answer records
                // that the dialog was shown and returns true.
                if (result == 0)
                {
                    showSettingsDialog();
                    return false;
                }
                IsLocationSettingsDialogDisplayed = true;
            }

            return true;
        }

        public async Task<int> LocationDisabledSettingsDialog(bool isDeviceLevelPermissionDisable)
        {
            string alertMesg = "";
            if (isDeviceLevelPermissionDisable)
            {
                alertMesg = strings.location_permission_report_template_device_level;
            }
            else
            {
                alertMesg = strings.location_permission_report_template_app_level;
            }
            var result = await ShowLocationServicesDisabledDialogReport(alertMesg, strings.dismiss);
            // Here the flag is set only for result 1, and the raw dialog result goes back to the
            // caller.
            if (result == 1)
            {
                IsLocationSettingsDialogDisplayed = true;
            }
            return result;
        }
    }
}
