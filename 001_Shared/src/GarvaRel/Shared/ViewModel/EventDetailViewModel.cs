/*
 * Pages one event at a time through a list for a detail screen, keeping the current index and
 * event. The list follows HomeViewModel's static filter. GetPrevEvent, GetNextEvent and ReloadList
 * move or re-find the position, await an API check, then call the supplied action-bar and
 * detail-view callbacks. OnResume and OnPause attach and detach ReloadList on the shared events'
 * update handler, so they should come in pairs.
 */
namespace GarvaRel.Shared.ViewModel
{
	using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
	using GarvaRel.Shared.Model;
	using GarvaRel.Shared.Services;
	using GarvaRel.Shared.Utils;
	using Res;
	using AuthService = GarvaRel.Shared.Services.AuthService;

	public class EventDetailViewModel : ViewModel
	{
		List<OrganizationRelatedEvent> eventList;
		Events events;


        readonly Action UpdateActionBar;
        readonly Action<IEvent,bool> LoadDetailView;

		public int CurrentPosition { get; private set; }

		/// <summary>
		/// Shows a one-based position: CurrentPosition 2 of 5 events fills the format with the
		/// localized numbers 3 and 5.
		/// </summary>
		public string ActionBarTitle => string.Format(strings.of_format, (CurrentPosition + 1).ToLocalizedNumber(), NumOfEvents.ToLocalizedNumber());

		public bool IsUpButtonEnabled => CurrentPosition != 0;

		/// <summary>
		/// With a single event both buttons are disabled, because position 0 equals NumOfEvents -
		/// 1.
		/// </summary>
		public bool IsDownButtonEnabled => CurrentPosition != NumOfEvents - 1;

		public int NumOfEvents => eventList.Count;

        public IEvent CurrentEvent { get; private set; }

		public string CurrentEventBackButtonTitle
		{
			get
			{
				 var evt = CurrentEvent as EmergencyEvent;
				if (evt != null) return strings.emergency;

				var report = CurrentEvent as ReportEvent;
				if (report != null) return strings.report;

				return "";
			}
		}

        public EventDetailViewModel(Action updateActionBar, Action<IEvent,bool> loadDetailView, int pos, EventType type)
        {
			this.UpdateActionBar = updateActionBar;
            this.LoadDetailView = loadDetailView;
            events = OrganizationConnection.Instance.Events;
			initEventList();
            CurrentEvent = GetEvent(pos, type);
        }

		void initEventList()
		{
			// Uses the same Inbox predicate as HomeViewModel.ReloadList, so both screens show the
			// same subset.
			if (HomeViewModel.Filter == HomeViewModel.FilterType.Inbox)
			{
				eventList = events.All.FindAll(x => x.Type == EventType.Emergency || x.Type == EventType.PersonnelAccountabilityEvent);
			}
			else
			{
				eventList = events.All;
				eventList.RemoveAll(x => x.Type == EventType.ConnectedToOrganization);
			}
		}

        public void OnResume()
        {
            OrganizationConnection.Instance.Events.OnUpdateHandler += ReloadList;
        }

        public void OnPause()
        {
            OrganizationConnection.Instance.Events.OnUpdateHandler -= ReloadList;
        }

		/// <summary>
		/// Matches on Id and type together. When nothing matches, the position falls back to 0. For
		/// an emergency, the event is then taken from the unfiltered list and returned without
		/// touching CurrentEvent; otherwise the first list entry becomes current.
		/// </summary>
		public IEvent GetEvent(int eventId, EventType eventType)
		{
            Logger.Verbose("GetEvent= Id:" + eventId + " Type:" + eventType);
			CurrentPosition = eventList.FindIndex(x => (x.Id == eventId && x.Type == eventType));

			if (CurrentPosition == -1)
			{
				CurrentPosition = 0;
				if(eventType == EventType.Emergency)
					return events.All.Find(x => x.Id == eventId && x.Type == eventType);
			}
            Logger.Verbose("GetEvent= Position:" + CurrentPosition);
			CurrentEvent = eventList[CurrentPosition];
			return CurrentEvent;
		}

		public async void GetPrevEvent()
		{
			// Clamped at 0, so moving up from the first event reloads that same event.
			CurrentPosition = Math.Max(0, CurrentPosition - 1);

			CurrentEvent = eventList[CurrentPosition];

            var eventAPIStauts = await CheckProductAPIAvailable(CurrentEvent);

			if (UpdateActionBar != null)
				UpdateActionBar();

			if (LoadDetailView != null)
                LoadDetailView(CurrentEvent, eventAPIStauts);
		}

		public async void GetNextEvent()
		{
			// Clamped to the last index: with 5 events, position 4 stays 4.
			CurrentPosition = Math.Min(NumOfEvents - 1, CurrentPosition + 1);

			CurrentEvent = eventList[CurrentPosition];

            var eventAPIStauts = await CheckProductAPIAvailable(CurrentEvent);


			if (UpdateActionBar != null)
				UpdateActionBar();

			if (LoadDetailView != null)
                LoadDetailView(CurrentEvent,eventAPIStauts);
		}

		/// <summary>
		/// Rebuilds the list after an update, then finds the current event again by Id and Type,
		/// since its index can shift.
		/// </summary>
		async void ReloadList()
		{
			initEventList();

			CurrentPosition = eventList.FindIndex(x => (x.Id == CurrentEvent.Id && x.Type == CurrentEvent.Type));

            var eventAPIStauts = await CheckProductAPIAvailable(CurrentEvent);

			if (LoadDetailView != null)
				LoadDetailView(CurrentEvent, eventAPIStauts);

			if (UpdateActionBar != null)
				UpdateActionBar();
		}

        /// <summary>
        /// Calls the API check only for publish events, and for accountability events whose target
        /// matches the literal, ignoring case. A busy indicator shows while it waits. Every other
        /// event returns false with no call.
        /// </summary>
        async Task<bool> CheckProductAPIAvailable(IEvent ev)
        {
			var eventAPIStauts = false;
			if (EventType.PersonnelAccountabilityEvent == ev.Type)
			{
				if (((PersonnelAccountabilityEvent)ev).PersonnelAccountabilityInfo.Target.ToLower().Equals("opr"))
				{
					using (var spinner = await CreateBusyIndicator(""))
					{
						Logger.Info("Selected event Id:" + ((PersonnelAccountabilityEvent)ev).RemoteId);
						eventAPIStauts = await AuthService.APIContext.Instance.IsAPIAvailable();
					}
				}
			}
			else if (EventType.Publish == ev.Type)
			{
				using (var spinner = await CreateBusyIndicator(""))
				{
					Logger.Info("Selected event Id:" + ((PublishEvent)ev).AlertId);
					eventAPIStauts = await AuthService.APIContext.Instance.IsAPIAvailable();
				}
			}
			return eventAPIStauts;
        }
	}
}
