/*
 * Backs the subscriptions screen. GetSubscriptionsAsync loads active and available subscriptions
 * into Subscriptions and then runs the completion callback given to the constructor. Add, update
 * and delete requests go through SelfServiceAPIServices while a busy indicator shows. Failures go
 * to ErrorHandler, or to a dialog with the server's first message when the call returns its own
 * failure code. TempWorkingSubscriptionList holds pending edits, IsEditing is true while it has
 * entries, and a successful save clears it. The validation helpers start their error dialogs
 * without awaiting them.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using Shared.Model.SelfService;
using Shared.Network.SelfService;
using GarvaRel.Shared.Network.IWSAPI;
using Res;

namespace Shared.ViewModel.SelfService
{
    public class SubscriptionsViewModel: GarvaRel.Shared.ViewModel.ViewModel
    {
        public ScreenType ScreenType { get; set; } = ScreenType.Default;

        /// <summary>
        /// Pending, unsaved subscription edits. Entries are matched against other subscriptions by
        /// OrgCode only.
        /// </summary>
        public List<OrgSubscription> TempWorkingSubscriptionList = new List<OrgSubscription>();

        OrganizationConnection organizationConnection; 

        SelfServiceAPIServices SelfServiceAPIServices { get; set; }

        public Subscription Subscriptions { get; set; }

        public bool IsEditing
        {
            get
            {
                if (TempWorkingSubscriptionList != null && TempWorkingSubscriptionList.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Null-safe, and false until a fetch has succeeded and returned at least one active
        /// subscription.
        /// </summary>
        public bool IsActiveSubscriptionAvailable
        {
            get
            {
                if (Subscriptions != null && Subscriptions.ActiveSubscriptions != null && Subscriptions.ActiveSubscriptions.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool ShouldShowAddSubscriptionLink
        {
            get
            {
                if (Subscriptions != null && Subscriptions.AvailableSubscriptions != null && Subscriptions.AvailableSubscriptions.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        Action OnSubscriptionFetchingCompleted;
        /// <summary>
        /// The callback runs only after a successful fetch; a failed fetch never calls it.
        /// </summary>
        public SubscriptionsViewModel(OrganizationConnection organizationConnection, Action onSubscriptionFetchingCompleted)
        {
            this.organizationConnection = organizationConnection;
            SelfServiceAPIServices = new SelfServiceAPIServices(organizationConnection);
            OnSubscriptionFetchingCompleted = onSubscriptionFetchingCompleted;
        }

        #region code related to error scenarios

        /// <summary>
        /// Passed as the error callback to every SelfServiceAPIServices call. It always returns
        /// true once the handler has finished.
        /// </summary>
        public async Task<bool> ExecuteOnError(Error error)
        {
            await ErrorHandler.HandleAsync(error);
            return true;
        }

        #endregion

        /// <summary>
        /// Returns ShowDialogAsync's result unchanged, leaving the caller to interpret it.
        /// </summary>
        public async Task<int> ShowDialogOnBackButtonTap()
        {
            return await ShowDialogAsync(Res.strings.user_profile_unsaved_changes_title, Res.strings.subscription_unsaved_changes_message,
               new string[] { Res.strings.cancel, Res.strings.continue_word });
        }

        private async Task ShowDateErrorDialogAsync()
        {
            await ShowDialogAsync("", Res.strings.start_end_error_message, new string[] { Res.strings.OK });
        }

        private async Task ShowSubscriptionStartedDialogAsync()
        {
            await ShowDialogAsync(Res.strings.subscription_started_error_title, Res.strings.subscription_started_error_message, new string[] { Res.strings.OK });
        }

        /// <summary>
        /// Returns true when endDate is null, empty or the localized none text, since there is no
        /// end to compare. Otherwise both strings go through DateTime.Parse using the current
        /// culture, which throws FormatException on unreadable text. An end one day before the
        /// start makes Compare return -1, shows the dialog and returns false; equal dates give 0
        /// and return true.
        /// </summary>
        public bool IsEndDateEqualOrLater(string startDate, string endDate)
        {
            if (!string.IsNullOrEmpty(endDate) && !endDate.Equals(Res.strings.none))
            {
                DateTime start = DateTime.Parse(startDate);
                DateTime end = DateTime.Parse(endDate);

                int result = DateTime.Compare(end, start);
                if (result < 0)
                {
                    // Not awaited, so false is returned while the dialog may still be open.
                    ShowDateErrorDialogAsync();
                }
                if (result >= 0)
                {
                    return true;
                }
                return false;

            }
            return true;
        }

        public bool IsSubscriptionStarted(DateTime start)
        {
            // CompareTo ignores DateTime.Kind, so a local start time is compared as if it were
            // UTC. A start one second in the past already counts as started and shows the dialog.
            bool result = (DateTime.UtcNow).CompareTo(start) > 0;
            if (result)
            {
                ShowSubscriptionStartedDialogAsync();
            }
            return result;
        }

        public bool IsAlreadySubscribed(OrgSubscription subscription)
        {
            // Compares OrgCode with case-sensitive Equals. It throws if Subscriptions or its
            // active list is null, so it needs a prior successful fetch.
            OrgSubscription existingSubscription = Subscriptions.ActiveSubscriptions.FirstOrDefault(s => s.OrgCode.Equals(subscription.OrgCode));

            if (existingSubscription != null)
            {
                return true;
            }
            return false;
        }

        #region methods for contraction with API calls
        public async Task GetSubscriptionsAsync()
        {
            RemoteIWSAPIResponse<Subscription> response;
            // The using block disposes the busy indicator as soon as the call returns, before any
            // error dialog appears.
            using (await CreateBusyIndicator(Res.strings.getting_subscribed_orgs))
            {
                response = await SelfServiceAPIServices.GetSubscriptionsAsync(ExecuteOnError);
            }
            if (response.IsResponseSuccess())
            {
                Subscriptions = response.Result;
                OnSubscriptionFetchingCompleted?.Invoke();
            }
            else
            {
                // Only the subscription-failure code shows the dialog with the first server
                // message; every other code goes to ErrorHandler. If APIErrorsList is null for
                // that code, nothing is shown.
                if (response.ErrorStatusCode != Error.IWSAPIOrgSubscriptionFailed)
                {
                    await ErrorHandler.HandleAsync(response.ErrorStatusCode);
                }
                else
                {
                    if (response.APIErrorsList != null)
                    {
                        await ShowDialogAsync(Res.strings.subscription_not_supported, response.APIErrorsList[0].Message, new string[] { Res.strings.dismiss });
                    }
                }
            }
        }

        public async Task<bool> AddUpdateOrganizationSubscriptionsAsync(List<OrgSubscription> subscriptions, ScreenType screenType)
        {
            // Default gives the adding text; any other screen type gives the updating text.
            var waitingMessage = screenType == ScreenType.Default ? Res.strings.adding_subscription : Res.strings.updating_subscription;
            RemoteIWSAPIResponse<bool> response;
            using (await CreateBusyIndicator(waitingMessage))
            {
                response = await SelfServiceAPIServices.AddUpdateOrganizationSubscriptionsAsync(subscriptions, ExecuteOnError);
            }
            if (response.IsResponseSuccess())
            {
                // On success the screen returns to Default and pending edits are cleared, so
                // IsEditing becomes false. The returned bool is the server's own result.
                ScreenType = ScreenType.Default;
                TempWorkingSubscriptionList.Clear();
                return response.Result;
            }
            else
            {
                if (response.ErrorStatusCode != Error.IWSAPIUpdateOrgSubscriptionFailed)
                {
                    await ErrorHandler.HandleAsync(response.ErrorStatusCode);
                }
                else
                {
                    if (response.APIErrorsList != null)
                    {
                        // The first error's Field is used as the dialog title.
                        await ShowDialogAsync(response.APIErrorsList[0].Field, response.APIErrorsList[0].Message, new string[] { Res.strings.OK });
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// An active subscription is deleted after confirmation and moved from the active list to
        /// the available list. A declined or failed delete returns false and leaves pending edits
        /// untouched. A subscription that is not yet active only resets the screen type. In both
        /// success paths, the pending entry with the same OrgCode is dropped and the callback runs.
        /// </summary>
        public async Task<bool> RemoveSubscriptionsAsync(OrgSubscription subscription, Action onSubscriptionRemove)
        {
            if (IsAlreadySubscribed(subscription))
            {
                if (await DeleteSubscripedOrganizationAsync(subscription))
                {
                    if (subscription != null)
                    {
                        Subscriptions.ActiveSubscriptions.Remove(subscription);
                        Subscriptions.AvailableSubscriptions.Add(subscription);
                    }
                    // Emptying the active list returns the screen to Default.
                    if (Subscriptions.ActiveSubscriptions.Count == 0)
                    {
                        ScreenType = ScreenType.Default;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                ScreenType = ScreenType.Default;
            }
            //It is done to prevent user from confirming changes next time. 
            OrgSubscription orgToBeRemoved = TempWorkingSubscriptionList.Find(o => o.OrgCode.Equals(subscription.OrgCode));
            // Find returns null when no pending entry matches, and Remove(null) then just returns
            // false.
            TempWorkingSubscriptionList.Remove(orgToBeRemoved);
            onSubscriptionRemove?.Invoke();
            return true;
        }

        /// <summary>
        /// Asks for confirmation first. Only a dialog result of 0 sends the delete request, with
        /// the connected org's code alongside the subscription; any other result returns false
        /// without a call.
        /// </summary>
        private async Task<bool> DeleteSubscripedOrganizationAsync(OrgSubscription subscription)
        {
            var result = await ShowDialogAsync(Res.strings.delete_subscription_title, string.Format(Res.strings.delete_subscription_confirmation_message, subscription.OrganizationName), new string[] { Res.strings.cancel, Res.strings.confirm });
            if (result == 0)
            {
                RemoteIWSAPIResponse<Dictionary<string, string>> response;

                using (await CreateBusyIndicator(Res.strings.deleting_subscription))
                {
                    response = await SelfServiceAPIServices.DeleteOrgSubscriptionAsync(ExecuteOnError, organizationConnection.Configuration.Code, subscription);
                }

                if (response.IsResponseSuccess())
                {
                    return true;
                }
                else
                {
                    // Same routing as GetSubscriptionsAsync, using the delete failure code. Either
                    // kind of failure falls through to return false.
                    if (response.ErrorStatusCode != Error.IWSAPIDeleteOrgSubscriptionFailed)
                    {
                        await ErrorHandler.HandleAsync(response.ErrorStatusCode);
                    }
                    else
                    {
                        if (response.APIErrorsList != null)
                        {
                            await ShowDialogAsync(Res.strings.delete_subscription_title, response.APIErrorsList[0].Message, new string[] { Res.strings.OK });
                        }
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
