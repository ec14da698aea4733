/*
 * Keeps the user list for one event status up to date by paging it in and refreshing it on a
 * timer. RefreshAsync records the event and selected status, cancels earlier work, fetches the
 * status summary and, if that succeeds, reloads the list from offset zero. GetAOUserListAsync
 * fetches pages of 50 recursively, merging them into eventUserListModel until its count reaches
 * the selected status's UsersCount, then starts a 60-second timer unless the event has ended. The
 * timer calls RefreshAsync again with the stored values. The flags isUserListFetching and
 * isLoadingMoreRecords, plus a replaceable cancellation source, coordinate overlapping fetches and
 * cancellation.
 */
using System;
using System.Collections.Generic;
using GarvaRel.Shared.Model.AO;
using System.Timers;
using GarvaRel.Shared.Model;
using System.Threading.Tasks;
using GarvaRel.Shared.Services.AO;
using System.Linq;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Network.IWSAPI;
using System.Threading;
using System.Net.Http;

namespace GarvaRel.Shared.ViewModel.AO
{
    /// <summary>
    /// AO User Summary View model
    /// </summary>
    public class APIAOUserSummaryViewModel : ViewModel
    {
        /// <summary>
        /// Predefined method that will be called from viewmodel when it is required to update main UI
        /// </summary>
        private Action OnSuccessHandler { get; set; }

        /// <summary>
        /// Predefined action that will be called from viewmodel when error occurs
        /// </summary>
        private Action<Error> OnErrorHandler { get; set; }

        /// <summary>
        /// New Event ID
        /// </summary>
        public String EventId { get; private set; }

        /// <summary>
        /// Selected status
        /// </summary>
        public APIEventSummary SelectedStatus { get; private set; }

        public APIEventSummaryModel eventSummaryModel = null;
        public APIUserListModel eventUserListModel = null;
        /// <summary>
        /// True while further pages are being requested; CancelRequest cancels the token only in
        /// that state.
        /// </summary>
        private bool isLoadingMoreRecords = false;
        /// <summary>
        /// Offset of the next page, advanced by 50 per page and reset to 0 by ClearUsersData; it is
        /// sent to the server as text.
        /// </summary>
        private int UserListPage = 0;
        private bool IsEventEnded { get; set; }
        /// <summary>
        /// Index into eventSummaryModel.eventSummaryList for the selected status; -1 selects the
        /// synthetic all-users entry.
        /// </summary>
        private int SelectedIndex = -1;

        private Action StopLoadingSpinner;
        private Action StartLoadingSpinner;
        public bool SessionExpiredMessage = false;

        private System.Timers.Timer timer;
        /// <summary>
        /// Sixty seconds between periodic refreshes.
        /// </summary>
        private const int DelayTimeMs = 60 * 1000;

        /// <summary>
        /// Replaced with a new source after each observed cancellation, since a cancelled source
        /// stays cancelled.
        /// </summary>
        CancellationTokenSource cancellationToken = new CancellationTokenSource();
        private string EventOrgCode;
        private APIUsersSummaryService service;
        /// <summary>
        /// Blocks a second GetAOUserListAsync from starting while one runs. It is cleared by
        /// ExecuteOnError, CancelRequest, the finally block of RefreshAsync and before each page
        /// recursion.
        /// </summary>
        private bool isUserListFetching = false;
        /// <summary>
        /// is Event Refresh In Process
        /// </summary>
        public bool isEventRefreshInProcess = false;

        #region Constructor

        /// <summary>
        /// Create new instance of AO User Summary View model.
        /// </summary>
        /// <param name="onSuccessHandler"></param>
        /// <param name="onErrorHandler"></param>
        public APIAOUserSummaryViewModel(Action startLoadingSpinner, Action stopLoadingSpinner, Action onSuccessHandler, Action<Error> onErrorHandler)
        {
            StartLoadingSpinner = startLoadingSpinner;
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

        #region OnError

        /// <summary>
        /// Method to handle api call errors.
        /// </summary>
        /// <param name="error">Type of error.</param>
        /// <returns>return false if error cannot be handled.</returns>
        public async Task<bool> ExecuteOnError(Error error)
        {
            // Same handling as the detail view model, but it also clears isUserListFetching so
            // that a failed request does not block later list fetches.
            bool executionSucceeded = false;
            StopLoadingSpinner?.Invoke();

            if (error == Error.CertificateAuthenticationFails)
            {
                executionSucceeded = await HandleCertAuthErrorAsync();
            }
            else
            {
                await ErrorHandler.HandleAsync(error);
                executionSucceeded = true;
            }

            isUserListFetching = false;
            return executionSucceeded;
        }
        #endregion

        #region GetAOUsersStatusSummaryAsync

        /// <summary>
        /// Get Users AOUsersStatusSummaryAsync 
        /// </summary>
        /// <param name="eventOrgCode"></param>
        /// <param name="eventId"></param>
        /// <returns></returns>
        private async Task<bool> GetAOUsersStatusSummaryAsync(string eventOrgCode, string eventId)
        {
            // Returns whether the summary loaded; RefreshAsync reloads the user list only when it
            // did.
            var restResult = await service.ProcessAPIRequest(service.GetAOUsersSummaryAsync, ExecuteOnError, eventOrgCode, eventId);

            if (restResult.IsResponseSuccess())
            {
                eventSummaryModel = restResult.Result;
                return true;
            }
            else
            {
                OnErrorHandler?.Invoke(restResult.ErrorStatusCode);
                return false;
            }
        }
        #endregion

        #region GetEventSummaryItem
        
        private APIEventSummary GetEventSummaryItem(int selectedIndex)
        {
            APIEventSummary eventSummaryItem = null;
            // For -1 a synthetic ALL entry is built whose UsersCount is the event total from the
            // summary, so paging for all users stops at that total. Any other index must be valid
            // for eventSummaryList.
            if (selectedIndex == -1)
            {
                eventSummaryItem = new APIEventSummary() { CommonName = Res.strings.all.ToUpper(), StatusDescription = Res.strings.all, UsersCount = eventSummaryModel.UsersCount };
            }
            else
            {
                eventSummaryItem = eventSummaryModel.eventSummaryList[selectedIndex];
            }
            return eventSummaryItem;
        }
        #endregion

        #region GetAOUserListAsync

        /// <summary>
        /// Method to get Event Summary User List
        /// </summary>
        /// <param name="eventOrgCode"></param> 
        /// <param name="eventId"></param>
        /// <param name="selectedStatus"></param>
        /// <param name="isEventEnded"></param>
        /// <returns></returns>
        public async Task GetAOUserListAsync(string eventOrgCode, string eventId, APIEventSummary selectedStatus, bool isEventEnded)
        {
            // A call arriving while another fetch is in progress returns without doing anything.
            if (isUserListFetching)
                return;

            isUserListFetching = true;

            IsEventEnded = isEventEnded;
            EventOrgCode = eventOrgCode;            
            // Sends the status's CommonName and the current page offset; the shared token lets
            // CancelRequest abort the paging request.
            var restResult = await service.ProcessAPIRequest(service.GetAOUserListAsync, ExecuteOnError, eventOrgCode, eventId, selectedStatus.CommonName, UserListPage.ToString(), null, cancellationToken.Token);

            if (restResult.IsResponseSuccess())
            {               
                if (eventUserListModel != null)
                {
                    // Appends the new page and removes repeats with Distinct, which uses the item
                    // type's default equality, then sets TotalRecords to the merged count.
                    eventUserListModel.UserList.AddRange(restResult.Result.UserList);                    
                    var userListData = eventUserListModel.UserList.Distinct().ToList();
                    eventUserListModel.TotalRecords = userListData.Count;
                    eventUserListModel.UserList = userListData;
                }
                else
                {
                    eventUserListModel = restResult.Result;
                }

                isLoadingMoreRecords = false;

                // A cancellation that arrived during the request discards all loaded users and
                // prepares a fresh token, without notifying success.
                if (cancellationToken.IsCancellationRequested)
                {
                    ResetCancellationToken();
                    ClearUsersData();
                    StopLoadingSpinner?.Invoke();
                    return;
                }
                else
                {
                    if (eventUserListModel != null && eventUserListModel.UserList.Count > 0)
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            //get the total records from available list
                            eventUserListModel.TotalRecords = eventUserListModel.UserList.Count;

                            Logger.Info("Get AO User List Success");
                            OnSuccessHandler?.Invoke();
                            // Example with UsersCount 120: offsets 0 and 50 give 100 users, still
                            // below 120, so offset 100 is fetched; once 120 are held paging ends
                            // and the timer starts. The success callback runs after every page, so
                            // the list grows on screen.
                            if (selectedStatus.UsersCount > eventUserListModel.TotalRecords)
                            {
                                // isLoadingMoreRecords marks that paging continues, and the fetch
                                // guard is cleared so the recursive call below is not turned away.
                                isLoadingMoreRecords = true;
                                //fetch remaining data
                                isUserListFetching = false;
                                UserListPage += 50;
                                await GetAOUserListAsync(eventOrgCode, eventId, selectedStatus, isEventEnded);
                            }
                            else if (!isEventEnded)
                            {
                                // The timer starts only once all users are loaded and the event is
                                // still running.
                                StartTimer();
                            }
                        }
                    }
                    else
                    {
                        if (eventUserListModel == null)
                            Logger.Info("Get AO User List Failed");
                        else
                            Logger.Info("Get AO User List Success");

                        // An empty or missing list still notifies success, and the timer starts
                        // for a running event.
                        OnSuccessHandler?.Invoke();
                        if (!isEventEnded)
                        {
                            StartTimer();
                        }
                    }
                    StopLoadingSpinner?.Invoke();
                }
            }
            else
            {
                // if request is cancelled, no need to show error message.
                if (restResult.ErrorStatusCode != Error.UnknownGeneric && cancellationToken.IsCancellationRequested)
                {
                    //Avoid showing another alert message
                }
                else
                {
                    // Reached for every failure except a cancelled request whose code is something
                    // other than UnknownGeneric.
                    OnErrorHandler?.Invoke(restResult.ErrorStatusCode);
                }

                // A cancelled token is replaced whatever the error, so later requests are not
                // cancelled at once.
                if (cancellationToken.IsCancellationRequested)
                {
                    ResetCancellationToken();
                }
            }
        }
        #endregion
     
        #region CancelRequest
        public void CancelRequest()
        {
            // Stops periodic refresh, cancels an in-flight paging request only while more records
            // were loading, then empties the list and releases the fetch guard.
            StopTimer();
            if (isLoadingMoreRecords)
            {
                StopLoadingSpinner?.Invoke();
                cancellationToken.Cancel();
            }

            ClearUsersData();
            isUserListFetching = false;
        }
        #endregion

        #region ClearUsersData
        private void ClearUsersData()
        {
            UserListPage = 0;
            if (eventUserListModel != null)
            {
                eventUserListModel.UserList.Clear();
                eventUserListModel.TotalRecords = 0;
            }
            isLoadingMoreRecords = false;
        }
        #endregion

        #region ResetCancellationToken
        private void ResetCancellationToken()
        {
            // A cancelled source cannot be reset, so a new one replaces it for the next request.
            cancellationToken = null;
            cancellationToken = new CancellationTokenSource();
        }
        #endregion

        #region StartTimer
        private void StartTimer()
        {
            // The Elapsed handler is attached only when a new timer is created, so repeated starts
            // do not add handlers.
            if (timer == null)
            {
                timer = new System.Timers.Timer();
                timer.Elapsed += PeriodicRefresh;
            }
            timer.Interval = DelayTimeMs;
            timer.Enabled = true;
            // With AutoReset the timer fires every DelayTimeMs until StopTimer disposes it.
            timer.AutoReset = true;
        }
        #endregion

        #region StopTimer
        private void StopTimer()
        {
            if (timer != null)
            {
                // Disposing and nulling the timer means the next StartTimer builds a new one.
                timer.Enabled = false;
                timer.Dispose();
                timer = null;
            }
        }
        #endregion

        #region PeriodicRefresh
        /// <summary>
        /// Timer events arrive on a thread-pool thread, and RefreshAsync catches and logs its own
        /// exceptions. Because RefreshAsync begins with CancelRequest, each refresh stops the
        /// timer, and a successful reload starts it again.
        /// </summary>
        private async void PeriodicRefresh(object sender, ElapsedEventArgs args)
        {
            Logger.Info("AO Event Periodic Refresh started");
            await RefreshAsync(EventOrgCode, EventId, SelectedIndex, IsEventEnded);
        }
        #endregion

        #region RefreshAsync
        /// <summary>
        /// Method to refresh both summary count and user list.
        /// </summary>
        /// <param name="eventOrgCode">The Organization Code.</param>
        /// <param name="eventId">The event id.</param>
        public async Task RefreshAsync(string eventOrgCode, string eventId, int selectedIndex, bool isEventEnded)
        {            
            StartLoadingSpinner?.Invoke();

            Logger.Info(string.Format("User list update started for event : " + eventId));
            isEventRefreshInProcess = true;
            EventOrgCode = eventOrgCode;
            EventId = eventId;
            SelectedIndex = selectedIndex;
            try
            {
                // Stops the timer and any paging in progress before the new summary request, so an
                // older fetch cannot keep adding to the list.
                CancelRequest();
                if (await GetAOUsersStatusSummaryAsync(eventOrgCode, EventId))
                {
                    // Clears again after the summary so the reload starts at offset 0.
                    ClearUsersData();
                    await GetAOUserListAsync(eventOrgCode, EventId, GetEventSummaryItem(selectedIndex), isEventEnded);
                }   
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            finally
            {
                // Runs after success, failure and exception alike, resetting the spinner and both
                // flags.
                StopLoadingSpinner?.Invoke();
                isUserListFetching = false;
                isEventRefreshInProcess = false;
            }
        }

        #endregion
    }
}
