/*
 * Loads the users who gave one response to an alert and holds them for a searchable list screen.
 * The org devices are fetched first, and their common names are joined into the property list
 * requested with the user details. Success stores the response text, count and users and publishes
 * them through WorkingUserList. Changing SearchString rebuilds WorkingUserList from the stored
 * users, and each rebuild calls OnSuccessHandler so the UI can refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface.Reporting;
using GarvaRel.Shared.Model.Common;
using GarvaRel.Shared.Model.Reporting;
using GarvaRel.Shared.Services.Reporting;

namespace GarvaRel.Shared.ViewModel.Reporting
{
    public class AlertSummaryUsersListViewModel : ViewModel
    {
        private Action StopLoadingSpinner;
        private IAlertReportingService alertReportingService;
        private Action OnSuccessHandler;
        private Action<Error> OnErrorHandler;
        public List<RespondedUser> WorkingUserList { get; private set; }

        private string responseText;
        private int count;

        public string ActionBarTitle
        {
            get
            {
                // For example, a response text of "Yes" and a count of 5 gives "Yes (5)". The
                // count is the one reported by the service, not the number of users currently
                // filtered.
                return responseText + " (" + count.ToString() + ")";
            }
        }

        private List<RespondedUser> users = new List<RespondedUser>();

        private string searchString = string.Empty;

        public AlertSummaryUsersListViewModel(Action stopLoadingSpinner, Action onSuccessHandler, Action<Error> onErrorHandler)
        {
            StopLoadingSpinner = stopLoadingSpinner;
            OnSuccessHandler = onSuccessHandler;
            OnErrorHandler = onErrorHandler;
            alertReportingService = new APIAlertReportingService();
        }

        /// <summary>
        /// A new list is built each time instead of clearing the old one, so a list a caller got
        /// earlier is not changed.
        /// </summary>
        private void WorkingUserListOfRespondedUser(List<RespondedUser> searchResult)
        {
            WorkingUserList = null;
            WorkingUserList = new List<RespondedUser>();
            WorkingUserList.AddRange(searchResult);
            OnSuccessHandler?.Invoke();
        }

        private void UpdateUIWithSearchResult()
        {
            // Matches a case-insensitive substring of the display name against the trimmed search
            // text, so an empty or all-space search keeps every user.
            var searchResult = users
              .Where(l => l.DisplayName.ToLower().Contains(searchString.ToLower().Trim()))
              .ToList();
            WorkingUserListOfRespondedUser(searchResult);

        }

        public string SearchString
        {
            get
            {
                return searchString;
            }
            set
            {
                // Setting the same value again does not rerun the filter or notify the UI.
                if (searchString == value)
                    return;
                searchString = value;
                UpdateUIWithSearchResult();
            }
        }

        /// <summary>
        /// Stops the external spinner before reporting the error, so the spinner does not stay over
        /// the error dialog.
        /// </summary>
        public async Task<bool> ExecuteOnError(Error error)
        {
            this.StopLoadingSpinner?.Invoke();
            await ErrorHandler.HandleAsync(error);
            return true;
        }
        public async Task GetAlertSummaryUsersDetailsAsync(string alertUID, string responseId)
        {
            using (await CreateBusyIndicator(Res.strings.getting_user_list))
            {
                // The user request goes out only when the devices request succeeds. Either failure
                // goes to OnErrorHandler with its status code, and the stored users are left
                // unchanged.
                var OrgDeviceResponse = await alertReportingService.GetOrgDevicesDetailAsync(ExecuteOnError);
                if (OrgDeviceResponse.IsResponseSuccess())
                {
                    var devicesString = GetUserPropertyParamaters(OrgDeviceResponse.Result);
                    var result = await alertReportingService.GetAlertReportSummaryUsersDetailsAsync(alertUID, responseId, devicesString, ExecuteOnError);
                    if (result.IsResponseSuccess())
                    {
                        this.responseText = result.Result.ResponseText;
                        this.count = result.Result.ResponseCount;
                        this.users = result.Result.Users;
                        WorkingUserListOfRespondedUser(users);
                    }
                    else
                    {
                        OnErrorHandler?.Invoke(result.ErrorStatusCode);
                    }
                }
                else
                {
                    OnErrorHandler?.Invoke(OrgDeviceResponse.ErrorStatusCode);
                }
            }
        }

        /// <summary>
        /// A null list gives an empty string, and an empty list gives just "DisplayName". For
        /// example, devices named A and B give "DisplayName,A,B".
        /// </summary>
        private string GetUserPropertyParamaters(List<Devices> deviceDetailModel)
        {
            if (deviceDetailModel == null) return string.Empty;
            var param = "DisplayName";
            foreach (var property in deviceDetailModel)
            {
                param = String.Format(param + ",{0}", property.CommonName);
            }
            return param;
        }
        /// <summary>
        /// Sorts a copy by display name. WorkingUserList is only set after a load or search, so
        /// this should not be called before one.
        /// </summary>
        public List<RespondedUser> GetUserList()
        {
            return WorkingUserList.OrderBy((o) => o.DisplayName).ToList();
        }

        public string GetResponseText()
        {
            return this.responseText;
        }

        public int GetCount()
        {
            return this.count;
        }
    }
}
