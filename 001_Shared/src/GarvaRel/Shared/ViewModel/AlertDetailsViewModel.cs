/*
 * Drives an alert's detail screen by marking the alert read on creation, deciding whether the
 * reply button shows, and sending an acknowledgement or a chosen response through AlertUpdater.
 * The view supplies callbacks for the response popup, refreshing and reply-in-progress, and every
 * call site tolerates a null callback. On Android a reply first passes through a location-disabled
 * dialog, which can lead to settings instead of a reply. Location goes with a reply only when both
 * the configuration and the user's preference allow it.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;

namespace GarvaRel.Shared.ViewModel
{
	public class AlertDetailsViewModel : BaseEventDetailViewModel<Alert>
	{
		protected OrganizationConnection connection;
		/// <summary>
		/// ReplyClicked awaits this on Android, and a false result cancels the reply.
		/// </summary>
		protected Func<Task<bool>> locationDisabledSettingsDialog;

		readonly Action<Alert> popResponsesPopup;
		readonly Action closeResponsesPopup;
		readonly Action updateView;
		readonly Action updateReplyInProgress;

		public AlertDetailsViewModel(Alert ev,
			Action<Alert> popResponsesPopup,
			Action closeResponsesPopup,
			Action updateView,
			Action updateReplyInProgress) : base(ev)
		{
			this.popResponsesPopup = popResponsesPopup;
			this.closeResponsesPopup = closeResponsesPopup;
			this.updateView = updateView;
			this.updateReplyInProgress = updateReplyInProgress;
			connection = OrganizationConnection.Instance;
			locationDisabledSettingsDialog = LocationDisabledSettingsDialogAsync;
		}

		public string AccessiblityLabelReply { get; set; }

		public string PAEventOrgCode => ev.OrgCode;

		/// <summary>
		/// The getter also sets AccessiblityLabelReply, so read this before reading the label.
		/// </summary>
		public virtual string ReplyButtonText
		{
			get
			{
				if (ev.HasResponseOptions)
				{
					AccessiblityLabelReply = Res.accessibility.alert_reply_button_reply_auto;
					return Res.strings.reply;
				}
				AccessiblityLabelReply = Res.accessibility.alert_reply_button_ack_auto;
				return Res.strings.acknowledge;
			}
		}

		/// <summary>
		/// ReplyClicked checks this again, so a tap while a response is sending or after replying
		/// does nothing.
		/// </summary>
		public virtual bool ShouldShowReplyButton => !ev.HasEnded && !ev.HasReplied && !ev.IsSendingResponse;

		public void OnCreate()
		{
			MarkAlertAsRead();
		}

		/// <summary>
		/// Failures are only logged and are never shown to the user.
		/// </summary>
		protected virtual async void MarkAlertAsRead()
		{
			try
			{
				await new AlertUpdater(connection, ev).MarkAsReadAsync();
			}
			catch (Exception ex)
			{
				ErrorManagement.ErrorHandler.LoggingErrorHandler.Handle("Mark alert as read", ex);
			}
		}

		public virtual async void ReplyClicked()
		{
			if (!ShouldShowReplyButton)
				return;

			var isShow = true;
			if (DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().PlatformName().Equals("Android"))
			{
				isShow = await locationDisabledSettingsDialog();
				// This is cleared whatever the dialog returned, so later taps skip the dialog
				// until it is set back.
				Settings.Instance.canShowDevicePopUp = false;
			}
			if (!isShow)
				return;

			if (ev.HasResponseOptions)
				PopResponseOptionsPopup(ev);
			else
				await SendReplyAsync((updater, locationRequest) => updater.AcknowledgeAsync(locationRequest));
		}

		public async void ResponseOptionSelected(ResponseOption responseOption)
		{
			closeResponsesPopup?.Invoke();
			await SendReplyAsync((updater, locationRequest) => updater.RespondAsync(responseOption, locationRequest));
		}

		protected void PopResponseOptionsPopup(Alert ev)
		{
			popResponsesPopup?.Invoke(ev);
		}

		/// <summary>
		/// The send task is created first, updateReplyInProgress runs while it is pending, and the
		/// view is refreshed on the UI thread on both success and failure.
		/// </summary>
		async Task SendReplyAsync(Func<AlertUpdater, SingleLocationRequest, Task> send)
		{
			try
			{
				// A null request means the reply carries no location.
				var locationRequest = ShouldSendLocation ? new SingleLocationRequest(connection.Configuration.AlertResponseLocationDesiredAccuracy, connection.Configuration.AlertResponseLocationTimeout) : null;
				var sending = send(new AlertUpdater(connection, ev), locationRequest);
				updateReplyInProgress?.Invoke();
				await sending;
			}
			catch (Exception ex)
			{
				await ErrorHandler.HandleAsync(ex, Error.PssFailUserResponse);
			}
			finally
			{
				RunOnUiThread(() => updateView?.Invoke());
			}
		}

		bool ShouldSendLocation => connection.Configuration.ShouldSendLocationWithResponse && connection.Configuration.UserLocationPreference;

		/// <summary>
		/// Returns true, letting the reply go on, when no location is needed, the popup is
		/// disallowed or geolocation is on. When the second button is pressed, it records
		/// isSettingsClicked, calls showSettingsDialog and returns false, so nothing is sent.
		/// </summary>
		async Task<bool> LocationDisabledSettingsDialogAsync()
		{
			if (!ShouldSendLocation || !Settings.Instance.canShowDevicePopUp || new GeolocatorWrapper().IsGeolocationEnabled)
				return true;

			if (await ShowLocationDisabledDialogAsync() == DialogModel.SecondButtonPressed)
			{
				connection.Configuration.isSettingsClicked = true;
				showSettingsDialog();
				return false;
			}
			return true;
		}
	}
}
