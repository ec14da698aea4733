/*
 * Backs the home event list. It keeps a snapshot of all organization events, derives the All or
 * Inbox list from it, and tells the view through OnNewDataReady. Each reload also checks whether
 * an event named by a push message has arrived, and opens it once found. While resumed it listens
 * for event updates, reloads on a 10-second timer and handles version-expiry messages. OnPause
 * undoes this, so OnResume and OnPause must be paired. Collaboration auto-enrolment is triggered
 * at most once per instance.
 */
namespace GarvaRel.Shared.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using GarvaRel.Shared.ErrorManagement;
    using GarvaRel.Shared.Interface;
    using GarvaRel.Shared.Location;
    using GarvaRel.Shared.Model;
    using GarvaRel.Shared.Services;
    using GarvaRel.Shared.Services.EmergencyNumber;
    using GarvaRel.Shared.Utils;
    using Plugin.Connectivity;
    using Res;
    using Shared.Utils;

	public class HomeViewModel : ViewModel
	{
		const int DelayTimeMs = 10000;
        readonly Action<IEvent, bool> openDetailView;
		readonly Action openSwitchOrganization;
        readonly Action scrollToTop;
        readonly Action openCollabView;
		Events events;
        List<IEvent> filteredList;
        Timer timer;
		/// <summary>
		/// Static, so the chosen filter outlives this instance; EventDetailViewModel also reads it.
		/// </summary>
		public static FilterType Filter { get; set; }
		public System.Action OnNewDataReady { get; set; }
        public bool IsRefreshing { get; private set; }
		public List<IEvent> AllEvents { get; private set; }

		/// <summary>
		/// Returns a copy, so callers cannot change the filtered list itself.
		/// </summary>
		public List<IEvent> GetEventList()
		{
			return new List<IEvent>(this.filteredList);
		}

		public LocationPod UserCurrentLocation { get; private set; }
        private readonly SemaphoreSlim semaphoreAutoEnroll = new SemaphoreSlim(1, 1);
        System.Action AutoEnrollUserForCollaboration;
        bool isAutoEnrollmentStarted;
        string idForwaitingForEventFromPush;
        /// <summary>
        /// Set at the end of OnResume and cleared in OnPause. Expiry messages arriving while it is
        /// false are only stored in ExpirationDate.
        /// </summary>
        bool HomeScreenIsUp;

        /// <summary>
        /// MaxValue means no pending expiry. A stored date is acted on in the next OnResume.
        /// </summary>
        public static DateTime ExpirationDate { get; set; } = DateTime.MaxValue;

        public HomeViewModel(Action newDataReady, Action<IEvent, bool> openDetailView, Action openSwitchOrganization, Action scrollToTop, Action openCollabView,System.Action AutoEnrollUserForCollaboration = null)
		{
			this.scrollToTop = scrollToTop;
			this.OnNewDataReady = newDataReady;
			this.openDetailView = openDetailView;
			this.openSwitchOrganization = openSwitchOrganization;
            this.openCollabView = openCollabView;
            this.AutoEnrollUserForCollaboration = AutoEnrollUserForCollaboration;
			this.events = OrganizationConnection.Instance.Events;
			UpdateAllEvents();
			// The timer starts here, before OnResume. Its callback runs on a thread-pool thread.
			timer = new Timer(RefreshCells, null, DelayTimeMs, DelayTimeMs);
            Settings.Instance.ShouldReadAppConfiguration = false;
            EmergencyNumberResolver.Resolve();
        }

		public void OnCreate()
		{
            ListenToVersionExpiery();

            if (Settings.Instance.EmailUnderVerification != null)
            {
                openSwitchOrganization();
                return;
            }
        }

		public bool IsEmergencyEnabled => OrganizationConnection.Instance.Configuration.IsEmergencyEnabled;

		public bool IsReportsEnabled => OrganizationConnection.Instance.Configuration.IsReportsEnabled;

        public bool IsCheckInEnabled => OrganizationConnection.Instance.Configuration.IsCheckInEnabled;

        public bool IsTrackMeEnabled => OrganizationConnection.Instance.Configuration.IsTrackMeEnabled;

        public void WaitForEvent(string remoteId)
		{
            idForwaitingForEventFromPush = remoteId;
			CheckIfWaitingForEventFromPush();
		}

        /// <summary>
        /// The semaphore serialises overlapping calls, and the flag lets only the first call run
        /// the check. Later calls, and a negative result, reset the organization's auto-enrolment
        /// flag. Failures are logged, not rethrown, and the semaphore is always released.
        /// </summary>
        public async void CheckAndAutoEnrollUserForCollaboration()
        {
            await semaphoreAutoEnroll.WaitAsync();
            try
            {
                if (!isAutoEnrollmentStarted)
                {
                    isAutoEnrollmentStarted = true;
                    var collaborationViewModel = new Collaboration.CollaborationViewModel(null, null);
                    if (await collaborationViewModel.ShouldStartAutoEnrollmentAsync(OrganizationConnection.Instance.IsCollaborationEnabled))
                    {
                        AutoEnrollUserForCollaboration?.Invoke();
                    }
                    else {
                        OrganizationConnection.Instance.IsCollaborationAutoEnrolmentStarted = false;
                    }
                }
                else {
                    OrganizationConnection.Instance.IsCollaborationAutoEnrolmentStarted = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Info("CheckAndAutoEnrollUserForCollaboration failed: " + ex);
            }
            finally
            {
                semaphoreAutoEnroll.Release();
            }
        }
        void CheckIfWaitingForEventFromPush()
        {
            // Falls back to the push message id kept in settings when no id was passed in
            // directly.
            if (string.IsNullOrEmpty(idForwaitingForEventFromPush) && !string.IsNullOrEmpty(Settings.Instance.MessageIdFromPush))
            {
                idForwaitingForEventFromPush = Settings.Instance.MessageIdFromPush;
            }
            Logger.Verbose("CheckIfWaitingForEventFromPush:" + idForwaitingForEventFromPush + "_" + Settings.Instance.MessageIdFromPush);
            if (idForwaitingForEventFromPush == null)
                return;
            var ev = OrganizationConnection.Instance.Events.FindAlert(idForwaitingForEventFromPush);
            // Both the field and the setting are cleared before opening, so the same push cannot
            // open the detail view again.
            if (ev != null)
            {
                idForwaitingForEventFromPush = null;
                Settings.Instance.MessageIdFromPush = null;
                openDetailView(ev, true);
            }
        }

        public void CheckIfEventAvailable(int eventId, EventType eventType)
        {
            var ev = OrganizationConnection.Instance.Events.All.Find(x => (x.Id == eventId && x.Type == eventType));
            if (ev != null)
            {
                openDetailView(ev, true);
            }
        }

        void OnNewEvent()
		{
			if (!this.IsRefreshing)
			{
				this.scrollToTop();
			}
		}

		/// <summary>
		/// Deregisters while the update UI is shown, so expiry messages arriving meanwhile are not
		/// handled. Listening resumes in finally even if Show throws.
		/// </summary>
		async Task TestForVersionExpiration(DateTime expiryTime)
		{
			StopListeningToVersionExpiery();
			try
			{
				await DiContainer.Default.Resolve<IVersionUpdateUI>().Show(expiryTime);
			}
			finally
			{
				ListenToVersionExpiery();
			}
		}

		public void ListenToVersionExpiery()
		{
            DSoft.Messaging.MessageBus.Default.Register<VersionExpieryEvent>(OnVersionExperationEvent);
		}

		public void StopListeningToVersionExpiery()
		{
			DSoft.Messaging.MessageBus.Default.DeRegister<VersionExpieryEvent>(OnVersionExperationEvent);
		}

		private async void OnVersionExperationEvent(object sender, DSoft.Messaging.MessageBusEvent expiryEvent)
		{
			var ev = expiryEvent as VersionExpieryEvent;
			if (!HomeScreenIsUp)
			{
				HomeViewModel.ExpirationDate = ev.ExpiryDate;
			}
			else
			{
				await TestForVersionExpiration(ev.ExpiryDate);
			}
		}

		public async void OnResume()
		{
            // When offline with the jailbreak feature enabled, queues a read of the
            // jailbreak-protection configuration and starts the next queued operation.
            if (!CrossConnectivity.Current.IsConnected && PlatformFeaturesExtensions.IsJailbreakEnabledForVPS())
            {                   
                ReadChangeInConfigurationSetting operationPolicy = new ReadChangeInConfigurationSetting();
                operationPolicy.RequestType = "jailbreakprotection";
                ChangeConfigurationManager.Instance.QueueOperation(operationPolicy);
                ChangeConfigurationManager.Instance.ExecuteNextOperation();
            }
			if (OrganizationConnection.Instance != null)
			{
			    this.events = OrganizationConnection.Instance.Events;
				// OnPause removes these handlers. Calling OnResume twice without OnPause would
				// subscribe them twice.
				this.events.OnUpdateHandler += RefreshAllEvent;
				this.events.OnNewEvent += OnNewEvent;
			}

			this.timer.Change(DelayTimeMs, DelayTimeMs);
			var messageId = Settings.Instance.MessageIdFromPush;
			if (!string.IsNullOrWhiteSpace(messageId))
			{
				WaitForEvent(messageId);
			}
            if (ExpirationDate != DateTime.MaxValue)
            {
                await TestForVersionExpiration(ExpirationDate);
            }
            if (Settings.Instance.IsFromCollaborationPush)
            {
                openCollabView();
            }
            HomeScreenIsUp = true;
        }

		public void OnPause()
		{
            HomeScreenIsUp = false;
            // Both values are -1, which is Timeout.Infinite, so the timer halts until OnResume
            // restarts it.
            timer.Change(-1, -1);
			this.events.OnUpdateHandler -= RefreshAllEvent;
			this.events.OnNewEvent -= OnNewEvent;
		}

		public void ShowOneTimePushTokenChangedMessage()
		{
            // One-time: the setting is switched off after the dialog is shown.
            if (!Settings.Instance.ShowPushTokenChangedMessage)
                return;

            Logger.Info("Show message dialog to user ask him to diconnect and reconnect");
            ShowDialog(strings.action_required, 
                       strings.reconnect_for_push, 
                       strings.OK);
            Settings.Instance.ShowPushTokenChangedMessage = false;
		}
        void RefreshAllEvent()
		{
            // Both steps run on the UI thread. RefreshCells, by contrast, calls ReloadList
            // straight from the timer thread.
            RunOnUiThread(() =>
            {
                UpdateAllEvents();
                ReloadList();
            });
		}

        void RefreshCells(object state)
		{
			ReloadList();
		}

		private void UpdateAllEvents()
		{
			// Copies the list, so changes to the shared collection reach AllEvents only on the
			// next update.
			this.AllEvents = new List<IEvent>(this.events.All);
		}

		public void AllButtonClicked()
		{
            if (Filter == FilterType.All)
                return;
			Filter = FilterType.All;
            ReloadList();
		}

		public void InboxButtonClicked()
		{
            if (Filter == FilterType.Inbox)
                return;
            Filter = FilterType.Inbox;
            ReloadList();
		}

        public void ReloadList()
		{
			switch (Filter)
			{
                case FilterType.All:
				{
					// All uses AllEvents directly rather than a copy; GetEventList copies when
					// read.
					filteredList = AllEvents;
					break;
				}
                case FilterType.Inbox:
				{
                    filteredList = AllEvents.FindAll(e => e.Type == EventType.Emergency || e.Type == EventType.PersonnelAccountabilityEvent);
					break;
                }
			}
			// The view is told first, then the refreshed data is searched for a pending push
			// event.
			OnNewDataReady?.Invoke();
            CheckIfWaitingForEventFromPush();
		}

		public async void RefreshEvents(Action onRefreshStarted, Action onRefreshFinished)
		{
			try
			{
				// IsRefreshing stays true for the whole fetch, so OnNewEvent does not scroll
				// meanwhile. onRefreshFinished runs even when the fetch fails.
				IsRefreshing = true;
				onRefreshStarted();
				await this.events.RefreshAsync();
			}
			catch (Exception ex)
			{
				ErrorHandler.Handle(ex, Error.MobileNotifierGenericAlertsFetch);
			}
			finally
			{
				IsRefreshing = false;
				onRefreshFinished();
			}
		}

		public async void RefreshAlertAsync(Action onRereshFinishedAppShortcut)
		{
			try
			{
				// Re-reads the events from the connection before fetching. The callback runs in
				// finally, even on failure.
				using (await CreateBusyIndicator(strings.fetch_alert))
				{
					this.events = OrganizationConnection.Instance.Events;
					await this.events.RefreshAsync();
					Logger.Verbose("Refreshing AlertAsync");
				}

			}
			catch (Exception ex)
			{
				ErrorHandler.Handle(ex, Error.MobileNotifierGenericAlertsFetch);
			}
            finally {
                onRereshFinishedAppShortcut();
            }			
		}

        public enum FilterType
        {
            All,
            Inbox
        }
    }
}
