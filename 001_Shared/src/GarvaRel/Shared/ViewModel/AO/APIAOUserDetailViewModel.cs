/*
 * Loads and updates one user's details within an event for a detail screen. GetAOOrgDevicesAsync
 * is the entry point and runs a fixed chain under one busy indicator. It fetches the
 * organization's devices, then GetAOUserDetailAsync uses them to request the matching user
 * properties and sets TimeStamp, then GetAOEventSummaryAsync fetches the event summary and invokes
 * the success callback. Results stay in public fields that the view reads afterwards, for example
 * through GetAvailableDeviceInformation. Service errors are routed through ExecuteOnError and
 * unsuccessful results go to the error callback; UpdateUserStatus separately sends a status change
 * with a trimmed comment.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model.AO;
using GarvaRel.Shared.Model.Common;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Services.AO;
using GarvaRel.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace GarvaRel.Shared.ViewModel.AO
{
    public class APIAOUserDetailViewModel : ViewModel
    {
        /// <summary>
        /// Set a predefined action to be called on stop loading spinner
        /// </summary>
        private Action StopLoadingSpinner;

        /// <summary>
        /// Set a predefined action to be called on success
        /// </summary>
        private Action OnSuccessHandler;

        /// <summary>
        /// Filled by the fetch chain in this order: deviceDetailModel, then userDetailModel, then
        /// eventSummaryModel. Each stays null until its request succeeds, and
        /// GetUserPropertyParamaters and GetAvailableDeviceInformation need them set.
        /// </summary>
        public UserHistoryDetails userDetailModel = null;
        public APIEventSummaryModel eventSummaryModel = null;
        public List<Devices> deviceDetailModel = null;

        /// <summary>
        /// Predefined action that will be called from viewmodel when error occurs
        /// </summary>
        private Action<Error> OnErrorHandler { get; set; }

        /// <summary>
        /// APIUsersSummaryService object
        /// </summary>
        private APIUsersSummaryService service;

        /// <summary>
        /// Comment Maximum Length
        /// </summary>
        public int CommentMaxLength
        {
            get
            {
                return 500;
            }
        }

        /// <summary>
        /// TimeStamps
        /// </summary>
        private string timeStamp = string.Empty;
        /// <summary>
        /// Holds the update time as a localized display string. The setter parses the raw server
        /// value, so a null or empty value, or one matching neither format, leaves the stored text
        /// as it was; a parse failure is only logged.
        /// </summary>
        public string TimeStamp
        {
            get
            {
                return timeStamp;
            }

            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    DateTime dateTime;
                    // Both formats end with a literal GMT followed by an offset such as +05:30,
                    // and the first also has a two-digit fraction after a colon, as in
                    // 10:15:30:25. Parsing uses the current culture.
                    string[] dateTimeFormats = { "yyyy-MM-dd HH:mm:ss:ff 'GMT'zzz", "yyyy-MM-dd HH:mm:ss 'GMT'zzz" };
                    if (DateTime.TryParseExact(value, dateTimeFormats, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTime))
                        timeStamp = dateTime.ToLocalizedString();
                    else
                        Logger.Error(string.Format("{0} is not in a valid dateTime format", value));
                }
            }
        }

        private string trimComment = "";

        #region Constructor
        /// <summary>
        /// Each callback may be null; every call site invokes them with ?. so a missing one is
        /// skipped.
        /// </summary>
        public APIAOUserDetailViewModel(Action stopLoadingSpinner, Action onSuccessHandler, Action<Error> onErrorHandler)
        {
            StopLoadingSpinner = stopLoadingSpinner;
            OnSuccessHandler = onSuccessHandler;
            OnErrorHandler = onErrorHandler;
            service = new APIUsersSummaryService();
        }
        #endregion

        private async System.Threading.Tasks.Task<bool> HandleCertAuthErrorAsync()
        {
            return await CheckFallbackAuthenticationPrefAsync();
        }

        /// <summary>
        /// Method to handle api call errors.
        /// </summary>
        /// <param name="error">Type of error.</param>
        /// <returns>return false if error cannot be handled.</returns>
        public async Task<bool> ExecuteOnError(Error error)
        {
            // Passed as the error callback to every service request. It stops the spinner first so
            // a failed request does not leave the screen busy.
            StopLoadingSpinner?.Invoke();

            // A certificate failure is handed to the base fallback check and its result returned
            // as is, so false here means the error was not handled; any other error is reported
            // through ErrorHandler and counted as handled.
            if (error == Error.CertificateAuthenticationFails)
            {
                return await HandleCertAuthErrorAsync();
            }

            await ErrorHandler.HandleAsync(error);

            return true;
        }

        /// <summary>
        /// Method to get AO user detail
        /// </summary>
        /// <param name="eventOrgCode"></param>
        /// <param name="eventId"></param>
        /// <param name="loginId"></param>
        /// <returns></returns>
        private async Task GetAOUserDetailAsync(string eventOrgCode, string eventId, string loginId)
        {
            // deviceDetailModel must already be set, which GetAOOrgDevicesAsync ensures before
            // calling here. The parameter list asks for exactly the properties that
            // GetAvailableDeviceInformation later maps back to devices.
            string userPropertyParams = GetUserPropertyParamaters();
            var restResult = await service.ProcessAPIRequest(service.GetAOAPIUserDetailAsync, ExecuteOnError, eventOrgCode, eventId, loginId, userPropertyParams);

            if (restResult.IsResponseSuccess())
            {
                userDetailModel = restResult.Result;
                if (userDetailModel != null)
                {
                    Logger.Info("Get AO Users Details Success");
                    // Only a present update time is parsed; otherwise the setter receives an empty
                    // string.
                    if (userDetailModel.EventUserStatus != null && !string.IsNullOrEmpty(userDetailModel.EventUserStatus.UpdatedOn))
                    {
                        TimeStamp = userDetailModel.EventUserStatus.UpdatedOn;
                    }
                    else
                    {
                        TimeStamp = string.Empty;
                    }

                    // The event summary is fetched only after a non-null user detail, so
                    // OnSuccessHandler fires only when the whole chain succeeds.
                    await GetAOEventSummaryAsync(eventOrgCode, eventId);
                }
                else
                {
                    // A successful response without a body is treated as a generic error and the
                    // success callback is not invoked.
                    await ErrorHandler.HandleAsync(Error.UnknownGeneric);
                }

            }
            else
            {
                // Unsuccessful responses go to the screen's error callback with the returned
                // status code.
                OnErrorHandler?.Invoke(restResult.ErrorStatusCode);
            }
        }

        /// <summary>
        /// Method to get User Property Paramaters
        /// </summary>
        /// <returns></returns>
        private string GetUserPropertyParamaters()
        {
            // Starts with DisplayName and appends each device's CommonName after a comma; devices
            // with common names Email and Phone give DisplayName,Email,Phone. With no devices the
            // result is just DisplayName.
            string paramString = "DisplayName";
            foreach (Devices device in deviceDetailModel)
            {
                paramString = string.Format(paramString + ",{0}", device.CommonName);
            }
            return paramString;
        }

        /// <summary>
        /// Method to get available device information
        /// </summary>
        /// <returns>Dictionary Object</returns>
        public Dictionary<string, string> GetAvailableDeviceInformation()
        {
            // Maps each returned user property except DisplayName to the Name of the device whose
            // CommonName equals its key, skipping empty values. For example, a non-empty Email
            // property with an Email device named Work email yields the entry Work email mapped to
            // that value. Needs both models from a completed GetAOOrgDevicesAsync.
            Dictionary<string, string> avaibleDeviceDetail = new Dictionary<string, string>();

            foreach (var item in userDetailModel.UserProperties)
            {
                //Include all except DisplayName
                if (item.Key != "DisplayName")
                {
                    Devices device = deviceDetailModel.Find(obj => obj.CommonName == item.Key);
                    if (!string.IsNullOrEmpty(item.Value))
                        avaibleDeviceDetail.Add(device.Name, item.Value);
                }
            }
            return avaibleDeviceDetail;
        }

        /// <summary>
        /// Method to get AO Org Devices detail
        /// </summary>
        /// <param name="eventOrgCode"></param>
        /// <param name="eventId"></param>
        /// <param name="loginId"></param>
        /// <returns></returns>
        public async Task GetAOOrgDevicesAsync(string eventOrgCode, string eventId, string loginId)
        {
            // The busy indicator is disposed only after the whole chain returns, so it covers the
            // device, user detail and event summary requests.
            using (await CreateBusyIndicator(Res.strings.getting_user_details))
            {
                var restResult = await service.ProcessAPIRequest(service.GetAOAPIOrgDevicesDetailAsync, ExecuteOnError, eventOrgCode);

                if (restResult.IsResponseSuccess())
                {
                    deviceDetailModel = restResult.Result;
                    // Devices are stored before the user detail call because that call builds its
                    // property list from them.
                    await GetAOUserDetailAsync(eventOrgCode, eventId, loginId);
                }
                else
                {
                    OnErrorHandler?.Invoke(restResult.ErrorStatusCode);
                }
            }
        }

        /// <summary>
        /// Method to get AO Users Summary List
        /// </summary>
        /// <param name="eventOrgCode"></param>
        /// <param name="eventId"></param>
        /// <returns></returns>
        private async Task GetAOEventSummaryAsync(string eventOrgCode, string eventId)
        {
            var restResult = await service.ProcessAPIRequest(service.GetAOUsersSummaryAsync, ExecuteOnError, eventOrgCode, eventId);

            if (restResult.IsResponseSuccess())
            {
                // Stored before the success callback so the view can read it when notified.
                eventSummaryModel = restResult.Result;
                OnSuccessHandler?.Invoke();
            }
            else
            {
                OnErrorHandler?.Invoke(restResult.ErrorStatusCode);
            }
        }

        /// <summary>
        /// Trim Comment
        /// </summary>
        /// <param name="comment">comment</param>
        /// <returns></returns>
        private string TrimComment(string comment)
        {
            // Comments over 500 characters are cut to the first 499 plus an ellipsis, so a
            // 600-character comment becomes 502 characters; shorter ones pass through unchanged.
            // The trimmed text is also kept in trimComment.
            if (comment.Length > CommentMaxLength)
                return trimComment = comment.Substring(0, (CommentMaxLength - 1)) + "...";
            else
                return comment;
        }

        /// <summary>
        /// Method to update users status
        /// </summary>
        /// <param name="eventOrgCode"></param>
        /// <param name="eventId"></param>
        /// <param name="loginId"></param>
        /// <param name="statusCommonName"></param>
        /// <param name="comments"></param>
        /// <returns></returns>
        public async Task<bool> UpdateUserStatus(string eventOrgCode, string eventId, string loginId, string statusCommonName, string comments)
        {
            RemoteIWSAPIResponse<List<APIUpdateStatusModel>> restResult = null;
            using (await CreateBusyIndicator(Res.strings.updating_status))
            {
                // The comment is trimmed before it is sent.
                restResult = await service.ProcessAPIRequest(service.UpdateUserStatus, ExecuteOnError, eventOrgCode, eventId, loginId, statusCommonName, TrimComment(comments));
                if (restResult.IsResponseSuccess())
                {
                    // Returning inside the using block still disposes the busy indicator; a failed
                    // request falls through to false after the error callback.
                    return true;  
                }
                else
                {
                    OnErrorHandler?.Invoke(restResult.ErrorStatusCode);
                }
            }
            return false;
        }
    }
}
