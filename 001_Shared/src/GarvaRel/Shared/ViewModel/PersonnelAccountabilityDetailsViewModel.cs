using System;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Utils;
using Xamarin.Auth;


namespace GarvaRel.Shared.ViewModel
{
	public class PersonnelAccountabilityDetailsViewModel : AlertDetailsViewModel
	{
		private PersonnelAccountabilityEvent paEvent;

		private bool isShow = false;

		/// <summary>
		/// Construct Personnel Accountability Details view model
		/// </summary>
		/// <param name="ev"> Event to display on details page</param>
		/// <param name="popResponsesPopup">Function to display response option popup</param>
		/// <param name="closeResponsesPopup">Function to close response option popup</param>
		/// <param name="updateView">Function to call when info about current reply should be updated</param>
		/// <param name="updateReplyInProgress">Function to call when reply is in progress</param>
		public PersonnelAccountabilityDetailsViewModel(PersonnelAccountabilityEvent ev,
			Action<Alert> popResponsesPopup,
			Action closeResponsesPopup,
			Action updateView,
			Action updateReplyInProgress) : base(ev,
			popResponsesPopup,
			closeResponsesPopup,
			updateView,
			updateReplyInProgress)
		{
			paEvent = ev;
		}

		public new System.Collections.Generic.IReadOnlyList<PersonnelAccountabilityInfo> Reminders => paEvent.Reminders;
		/// <summary>
		/// The target comparison ignores case, so "OPR" or "Opr" also mark the user as officer.
		/// </summary>
		public bool IsPersonnelAccountabilityOfficer
		{
			get
			{
				if (!paEvent.PersonnelAccountabilityInfo.Target.ToLower().Equals("opr"))
					return false;
				return true;
			}
		}

		/// <summary>
		/// True only for an officer whose event has either type "close" (any case) or has ended.
		/// </summary>
		public bool IsPaOfficerEventEnded
		{
			get
			{
				if (IsPersonnelAccountabilityOfficer && (paEvent.PersonnelAccountabilityInfo.Type.ToLower().Equals("close") ||paEvent.HasEnded))
				{
					return true;
				}
				return false;
			}
		}



		/// <summary>
		/// User friendly string to show on reply button
		/// </summary>
		public override string ReplyButtonText
		{
			// Reading this text also sets AccessiblityLabelReply, so the label only matches once
			// the text has been read.
			get
			{
				if (IsPersonnelAccountabilityOfficer)
				{
					if (IsPaOfficerEventEnded)
					{
						AccessiblityLabelReply = Res.accessibility.pa_view_user_auto;
						return Res.strings.view_users_status;
					}
					else if (paEvent.HasResponseOptions && !paEvent.HasReplied)
					{
						AccessiblityLabelReply = Res.accessibility.alert_reply_button_reply_auto;
						return Res.strings.reply;
					}
					else
					{
						AccessiblityLabelReply = Res.accessibility.pa_manage_user_auto;
						return Res.strings.update_users_status.ToUpperInvariant();
					}


				}
				else // current user is responder 
				{
					AccessiblityLabelReply = Res.accessibility.pa_update_status_auto;
					return Res.strings.update_status;
				}
			}
		}

		/// <summary>
		/// String if number of ralated messages
		/// </summary>
		public string RelatedMessages => IsPersonnelAccountabilityOfficer ? string.Empty : string.Format(Res.strings.related_messages_format, Reminders.Count);

		/// <summary>
		/// URL to accountability control, accessed by link
		/// </summary>
		public string ManageUsersLink => IsPersonnelAccountabilityOfficer ? paEvent.Url : string.Empty;

		protected override async void MarkAlertAsRead()
		{
			try
			{
				await connection.Events.MarkAlertAsReadAsync(this.paEvent);
			}
			catch (Exception ex)
			{
				ErrorManagement.ErrorHandler.LoggingErrorHandler.Handle("Mark alert as read", ex);
			}
		}

		/// <summary>
		/// Closes the base reply button on HasEnded alone; whether the user has already replied is
		/// not considered here.
		/// </summary>
		public override bool ShouldShowReplyButton => !ev.HasEnded;
		public string GetPAEventID => ((PersonnelAccountabilityEvent)ev).PersonnelAccountabilityInfo.RemoteId;
		/// <summary>
		/// Handler of reply button pressed event
		/// </summary>
		public override async void ReplyClicked()
		{
			if (!ev.HasEnded)
			{
                // On Android the popup opens only if the location dialog returns true. The device
                // popup flag is cleared whatever the dialog returns.
                if (DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().PlatformName().Equals("Android"))
                {
                    isShow = await locationDisabledSettingsDialog();
                    Settings.Instance.canShowDevicePopUp = false;
                }
                else
                {
                    isShow = true;
                }
                if (isShow)
				    PopResponseOptionsPopup(ev);
			}
		}

		public async void LaunchUserList(Action OpenUsersList, Action<Error> onError)
		{
			UserAuthenticationService serv = new UserAuthenticationService();
			// Only a successful authentication opens the list; any other result is passed to
			// onError.
			var error = await serv.PerformAuthenticationIfNeededAsync(this.PAEventOrgCode, null, CheckFallbackAuthenticationPrefAsync, false);
			if (error == Error.IWSAPIAuthenticationSuccess)
				OpenUsersList?.Invoke();
			else
				onError?.Invoke(error);
			}
	}
}
