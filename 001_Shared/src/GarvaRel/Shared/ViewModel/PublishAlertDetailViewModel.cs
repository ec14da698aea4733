/*
 * Shows one published alert's details and its delivery summary, and keeps the summary fresh with a
 * 30-second timer. GetInitAsync checks connectivity and authenticates when the API is available,
 * resets the counts to "?" and calls GetSummaryAsync. A successful fetch fills the counts and
 * starts the timer, whose handler goes through RefreshAsync: Cancel stops the timer and the
 * in-flight request, then the summary is fetched again. IsFetchingData, the authentication flag
 * and the token source are shared between these paths to keep fetches from overlapping. Errors
 * stop the spinner and timer and are passed to the caller-supplied error handler.
 */
using System;
using System.Collections.Generic;
using Res;
using System.Threading.Tasks;
using Plugin.Connectivity;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ErrorManagement;
using System.Threading;
using GarvaRel.Shared.Network.IWSAPI;
using System.Timers;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Interface.Reporting;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.ViewModel
{
    public class PublishAlertDetailViewModel : ViewModel
    {
        /// <summary>
        /// The interval between automatic summary refreshes: 30,000 ms, or 30 seconds.
        /// </summary>
        const int DelayTimeMs = 30 * 1000;

        PublishEvent ev;
        public List<ResponseCount> ResponsesList { get; private set; }

        Action OnRefreshSuccess;
        CancellationTokenSource tokenSource;
        private System.Timers.Timer timer;

        /// <summary>
        /// Set while GetSummaryAsync runs; a second call seen while it is set stops the timer and
        /// returns without fetching.
        /// </summary>
        public bool IsFetchingData;
        /// <summary>
        /// True while GetInitAsync authenticates; RefreshAsync does nothing while it is set, so
        /// timer ticks cannot fetch mid-authentication.
        /// </summary>
        bool blsAuthenticationInProgress;

        public bool IsPullToRefreshEnabled { get; private set; }

        public string Originator { get { return ev.OriginatorText; } }
        public string Headline { get { return string.Format(strings.published_an_alert_title_format, ev.Title); } }
        public string TitleLabel { get { return strings.published_an_alert_title; } }
        public string TitleValue { get { return ev.Title; } }
        public string Time { get { return ev.Start.ToLocalizedString(); } }
        public string Body { get { return ev.Body; } }
        public string Url { get { return ev.Url; } }

        /// <summary>
        /// False both when no summary has loaded yet (null) and when the loaded list is empty.
        /// </summary>
        public bool HasResponses { get { return ResponsesList != null && ResponsesList.Count != 0; } }

        public bool HasAdditionalInfo { get { return !string.IsNullOrEmpty(Url); } }

        public string TypeLabel { get { return strings.type; } }
        public string SeverityLabel { get { return strings.severity; } }
        public string Type { get { return ev.AlertType; } }

        public string Severity { get { return ev.Severity; } }

        Action<Error> OnErrorHandler;
        Action StartLoadingSpinner;
        Action StopLoadingSpinner;
        Action HandleNavigationItems;

        public bool IsDisclosureIconFeatureSupported => ev.IsReportingApiSupported();

        public string TargetedCount { get; private set; }
        public string SentCount { get; private set; }
        public string RespondedCount { get; private set; }
        public string NotRespondedCount { get; private set; }

        public PublishAlertDetailViewModel(PublishEvent ev, Action onRefreshSuccess, Action<Error> onErrorHandler, Action startLoadingSpinner, Action stopLoadingSpinner, Action handleNavigationItems)
        {
            OnRefreshSuccess = onRefreshSuccess;
            OnErrorHandler = onErrorHandler;
            this.ev = ev;
            StartLoadingSpinner = startLoadingSpinner;
            StopLoadingSpinner = stopLoadingSpinner;
            HandleNavigationItems = handleNavigationItems;
        }

        public void SetPublishEvent(PublishEvent ev)
        {
            this.ev = ev;
        }

        /// <summary>
        /// Given to the reporting service as its error callback. It stops the spinner and the
        /// timer, updates navigation items and handles the error. A certificate authentication
        /// failure returns the fallback-authentication answer; every other error returns true.
        /// </summary>
        public async Task<bool> ExecuteOnError(Error error)
        {
            StopLoadingSpinner?.Invoke();
            StopTimer();
            HandleNavigationItems?.Invoke();

            if (error == Error.CertificateAuthenticationFails)
            {
                return await HandleCertAuthErrorAsync();
            }
            await ErrorHandler.HandleAsync(error);
            return true;
        }

        private async Task<bool> HandleCertAuthErrorAsync()
        {
            return await CheckFallbackAuthenticationPrefAsync();
        }

        public async Task GetInitAsync()
        {
            var error = Error.IWSAPIAuthenticationSuccess;
            // Offline, the handler is invoked directly rather than null-checked, so onErrorHandler
            // must not be null.
            if (!(CrossConnectivity.Current.IsConnected))
            {
                Logger.Verbose("Device is not connected, skipping Authentication request");
                OnErrorHandler(Error.CannotConnect);
                return;
            }
            // When the API is unavailable no authentication happens, error keeps its success
            // value, and the summary is fetched anyway.
            if (await APIContext.Instance.IsAPIAvailable())
            {
                blsAuthenticationInProgress = true;
                var authService = new UserAuthenticationService();
                error = await authService.PerformAuthenticationIfNeededAsync(OrganizationConnection.Instance.Configuration.Code, CheckBiometricUserPrefAsync, CheckFallbackAuthenticationPrefAsync, true);
                blsAuthenticationInProgress = false;
            }
            if (error != Error.IWSAPIAuthenticationSuccess)
            {
                OnErrorHandler?.Invoke(error);
                return;
            }
            // Shows "?" for every count and drops old responses until the fetch fills them again.
            TargetedCount = SentCount = RespondedCount = NotRespondedCount = "?";
            ResponsesList?.Clear();
            await GetSummaryAsync();
        }

        public async Task GetSummaryAsync()
        {
            // Stopping the timer here means an overlapping call ends periodic refresh until the
            // next successful fetch restarts it.
            if (IsFetchingData)
            {
                StopTimer();
                return;
            }
            IsFetchingData = true;

            var alertId = string.Empty;
            // Reporting-API alerts are looked up by Auid, all others by AlertId; a blank id shows
            // the failure dialog instead of fetching.
            if (ev.IsReportingApiSupported())
            {
                alertId = ev.Auid;
            }
            else
            {
                alertId = ev.AlertId;
            }

            if (string.IsNullOrWhiteSpace(alertId))
            {
                IsFetchingData = false;
                StopLoadingSpinner?.Invoke();
                ShowErrorDialog(errors.failed_to_get_alert_title, errors.failed_to_get_alert_message, strings.dismiss);
                return;
            }

            bool networkConnected = CrossConnectivity.Current.IsConnected;
            if (!networkConnected)
            {
                Logger.Verbose("Device is not connected, skipping Get Summary request");
                IsFetchingData = false;
                OnErrorHandler.Invoke(Error.CannotConnect);
                return;
            }

            var reportingAlertService = await OrganizationConnection.Instance.GetAlertReportingService(ev);

            if (reportingAlertService == null)
            {
                IsFetchingData = false;
                StopLoadingSpinner?.Invoke();
                OnErrorHandler?.Invoke(Error.IWSAPICancelled);
                return;
            }

            StartLoadingSpinner?.Invoke();

            // Each fetch gets a new token source; Cancel only reaches the latest one.
            tokenSource = new CancellationTokenSource();
            var responseResult = await reportingAlertService.GetAlertReportSummaryAsync(alertId, ExecuteOnError, tokenSource.Token);

            if (responseResult.IsResponseSuccess())
            {
                var deliverySummary = responseResult.Result;
                TargetedCount = deliverySummary.Targeted.ToLocalizedNumber();
                SentCount = deliverySummary.Sent.ToLocalizedNumber();
                NotRespondedCount = deliverySummary.NoResponse.ToLocalizedNumber();
                ResponsesList = deliverySummary.ResponseCounts;
                RespondedCount = deliverySummary.Responded.ToLocalizedNumber();
                StopLoadingSpinner?.Invoke();
                OnRefreshSuccess?.Invoke();
                // Only a successful fetch starts the timer, so a failure or Cancel leaves
                // auto-refresh off until the next manual refresh succeeds.
                StartTimer();
            }
            else
            {
                // Cancel also stops the timer, so a failed fetch ends periodic refresh.
                Cancel();
                StopLoadingSpinner?.Invoke();
                OnErrorHandler?.Invoke(responseResult.ErrorStatusCode);
            }
            IsFetchingData = false;
        }

        void ShowErrorDialog(string errorTitle, string errorMessage, string dismissButtonTitle)
        {
            StopLoadingSpinner?.Invoke();
            ShowDialog(errorTitle, errorMessage, dismissButtonTitle);
            // Calls the success callback even after an error dialog so the view redraws with its
            // current state.
            OnRefreshSuccess?.Invoke();
            StopTimer();
        }

        public async Task RefreshAsync()
        {
            try
            {
                if (!blsAuthenticationInProgress)
                {
                    // Cancels the pending request and stops the timer before fetching;
                    // GetSummaryAsync restarts the timer only when the fetch succeeds.
                    Cancel();
                    await GetSummaryAsync();
                }
            }
            catch (Exception ex)
            {
                StopLoadingSpinner?.Invoke();
                Cancel();
                ErrorHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Runs on a timer callback; as an async void handler it must catch here, or an exception
        /// would escape to the timer thread.
        /// </summary>
        async void PeriodicRefresh(object sender, ElapsedEventArgs args)
        {
            try
            {
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                StopLoadingSpinner?.Invoke();
                LoggingErrorHandler.Handle(ex);
            }
        }

        public void Cancel()
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }

            StopTimer();
        }

        private void StartTimer()
        {
            if (timer == null)
            {
                timer = new System.Timers.Timer();
                timer.Elapsed += PeriodicRefresh;
            }

            // AutoReset keeps the 30-second ticks repeating; each tick's RefreshAsync stops this
            // timer, and a successful fetch creates a new one.
            timer.Interval = DelayTimeMs;
            timer.Enabled = true;
            timer.AutoReset = true;
        }
        private void StopTimer()
        {
            if (timer != null)
            {
                // The timer is detached, disabled, disposed and nulled, so the next StartTimer
                // builds a new one and no stale tick reaches PeriodicRefresh.
                timer.Elapsed -= PeriodicRefresh;
                timer.Enabled = false;
                timer.Dispose();
                timer = null;
            }
        }
    }
}
