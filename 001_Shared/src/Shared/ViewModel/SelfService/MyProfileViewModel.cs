/*
 * A view model for viewing and editing the signed-in user's self-service profile. It talks to the
 * profile service through a connection given at construction. Results go back to the screen
 * through the callbacks passed in: list ready, connection error, field-level update errors, open
 * home and save success. The profile is loaded by GetSelfServiceProfileAsync, and ProfileData,
 * validation and update all work on that loaded profile.
 */
using Res;
using GarvaRel.Shared.ErrorManagement;
using System;
using GarvaRel.Shared.Network.IWSAPI;
using System.Collections.Generic;
using Shared.Model.SelfService;
using Shared.Network.SelfService;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Interface;

namespace Shared.ViewModel.SelfService
{
    public class MyProfileViewModel : GarvaRel.Shared.ViewModel.ViewModel
    {
        public string MyProfileNavigationTitle { get => strings.my_profile; }
        private readonly Action onListReady;
        private readonly Action<Error> OnErrorHandler;
        private readonly Action<List<IWSAPIError>> OnProfileUpdateErrorHandler;
        private OrganizationConnection organizationConnection;
        /// <summary>
        /// Null until a fetch succeeds. ProfileData and the IsEdited setter dereference it, so they
        /// are usable only once IsSelfServiceProfileDataAvailable is true.
        /// </summary>
        private SelfServiceProfile selfServiceProfile { get; set; }
        private Action openHome;
        private Action onSuccess;

        public MyProfileViewModel(Action onListReady, Action<Error> onErrorHandler, Action<List<IWSAPIError>> onProfileUpdateErrorHandler, 
            OrganizationConnection organizationConnection, Action openHome, Action onSuccess)
        {
            this.onListReady = onListReady;
            this.OnErrorHandler = onErrorHandler;
            this.OnProfileUpdateErrorHandler = onProfileUpdateErrorHandler;
            this.organizationConnection = organizationConnection;
            this.openHome = openHome;
            this.onSuccess = onSuccess;
        }

        public async Task GetSelfServiceProfileAsync()
        {
            SelfServiceAPIServices selfServiceAPIService = new SelfServiceAPIServices(organizationConnection);
            RemoteIWSAPIResponse<SelfServiceProfile> remoteIWSAPIResponse;

            // The busy indicator is disposed as soon as the response arrives, before any dialog or
            // callback below runs.
            using (await CreateBusyIndicator(strings.getting_user_profile_details))
            {
                // ExecuteOnError is handed to the service as its error callback. It routes errors
                // through the shared ErrorHandler.
                remoteIWSAPIResponse = await selfServiceAPIService.GetSelfServiceProfileAsync(ExecuteOnError, organizationConnection.Configuration.Code);
            }

            if (remoteIWSAPIResponse.IsResponseSuccess())
            {
                DiContainer.Default.Resolve<IAppCenter>().SendAnalyticsEvent("User_Profile_Viewed");
                selfServiceProfile = remoteIWSAPIResponse.Result as SelfServiceProfile;
                onListReady?.Invoke();
            }
            else if (remoteIWSAPIResponse.ErrorStatusCode == Error.CannotConnect)
            {
                OnErrorHandler?.Invoke(remoteIWSAPIResponse.ErrorStatusCode);
            }
            else
            {
                var index = await ShowDialogAsync(errors.iwsapi_retrieving_profile_data_failed_title,
                                errors.iwsapi_retrieving_profile_data_failed_message,
                                 new[] { strings.OK, strings.try_again });
                // Index 0 is the first button in the array. Choosing it clears the cached
                // self-service data, so the repeated fetch goes back to the service. Any other
                // choice opens home.
                if (index == 0)
                {
                    organizationConnection.SelfServiceCache.Clear();
                    GetSelfServiceProfileAsync();
                }
                else
                {
                    openHome?.Invoke();
                }
            }
        }

        /// <summary>
        /// Sends the whole ProfileData list, edited or not. Call ValidateUpdatedRecords first to
        /// check the edited items.
        /// </summary>
        public async Task UpdateSelfServiceProfileAsync()
        {
            SelfServiceAPIServices selfServiceAPIService = new SelfServiceAPIServices(organizationConnection);
            RemoteIWSAPIResponse<Dictionary<string, string>> remoteIWSAPIResponse;

            using (await CreateBusyIndicator(strings.updating_user_profile_details))
            {
                remoteIWSAPIResponse = await selfServiceAPIService.UpdateSelfServiceProfileAsync(ExecuteOnError, organizationConnection.Configuration.Code, ProfileData);
            }

            if (remoteIWSAPIResponse.IsResponseSuccess())
            {
                // Clearing every item's IsEdited flag after a successful save means later
                // validation and unsaved-change checks treat the saved values as clean.
                HandleIsEditedInProfileItemPostSuccess();
                onSuccess?.Invoke();
                DiContainer.Default.Resolve<IAppCenter>().SendAnalyticsEvent("User_Profile_Updated");
            }
            else if (remoteIWSAPIResponse.ErrorStatusCode == Error.IWSAPIUpdateUserProfileFailed)
            {
                // Only the first API error is examined. When its code matches this one, its
                // message is shown in a dialog. Otherwise the full error list goes to the screen
                // for field-level display.
                if (remoteIWSAPIResponse.APIErrorsList[0].Code == "INVVAL1281")
                {
                    ShowDialogAsync(strings.invalid_payload, remoteIWSAPIResponse.APIErrorsList[0].Message, new[] { strings.dismiss });
                }
                else
                {
                    OnProfileUpdateErrorHandler?.Invoke(remoteIWSAPIResponse.APIErrorsList);
                }
            }
            else
            {
                await ErrorHandler.HandleAsync(remoteIWSAPIResponse.ErrorStatusCode);
            }
        }

        private void HandleIsEditedInProfileItemPostSuccess()
        {
            foreach (ProfileItem profileItem in ProfileData)
            {
                profileItem.IsEdited = false;
            }
        }

        /// <summary>
        /// Checks only items marked as edited and stops at the first one whose validator rejects
        /// its value. For example, if item 1 is unedited and item 2 is edited but invalid, the
        /// result is false without checking any later items. An empty list gives true.
        /// </summary>
        public bool ValidateUpdatedRecords()
        {
            foreach (ProfileItem profileItem in ProfileData)
            {
                {
                    if (profileItem.IsEdited)
                    {
                        if (!profileItem.validator.Validate(profileItem.Value).IsValid)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public async Task<bool> ExecuteOnError(Error error)
        {
            await ErrorHandler.HandleAsync(error);
            // Always reports the error as handled once ErrorHandler has finished.
            return true;
        }

        public List<ProfileItem> ProfileData => selfServiceProfile.ProfileItems;

        public bool IsEdited
        {
            // Reads as false while no profile is loaded. The setter has no such guard.
            get => selfServiceProfile != null && selfServiceProfile.IsEdited;
            set => selfServiceProfile.IsEdited = value;
        }

        public bool IsSelfServiceProfileDataAvailable => selfServiceProfile != null;

        public async Task ShowDialogOnBackButtonTap()
        {
            if (IsEdited)
            {
                // The buttons are cancel at index 0 and continue at index 1. Only index 0 opens
                // home. With no unsaved edits, home opens without a dialog.
                var index = await ShowDialogAsync(strings.user_profile_unsaved_changes_title, strings.user_profile_unsaved_changes_message, new[] { strings.cancel, strings.continue_word });
                if (index == 0)
                {
                    openHome?.Invoke();
                }
            }
            else
            {
                openHome?.Invoke();
            }
        }
    }
}
