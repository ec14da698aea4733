using System;
using System.Collections.Generic;
using GarvaRel.Shared.Model.Collaboration;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Model.Event.EventDataSource;
namespace GarvaRel.Shared.Model.Event
{
	#region Definition of Event related classes
	/// <summary>
	/// DataSource for letting model values render for any IEvent
	/// </summary>
	public static class EventDetailsDataSourceFactory
	{
		/// <summary>
		/// Given any IEvent, use its concrete EventType to render the correct EventDataSource and return it.
		/// </summary>
		/// <param name="ev">Any event IEvent</param>
		/// <returns>An event specific EvendDataSource.</returns>
		public static EventBaseDataSource DataSourceFactory(IEvent ev, bool isAPIAvailable = false)
		{
			if (ev != null)
			{
				// Alert and PersonnelAccountabilityEvent share one source. The other cases cast
				// with "as", so a concrete class that does not match its Type reaches the
				// constructor as null.
				switch (ev.Type)
				{
					case EventType.Alert:
					case EventType.PersonnelAccountabilityEvent:
						return new AlertDetailsDataSource(ev, isAPIAvailable);
					case EventType.Checkin:
					case EventType.Checkout:
						return new CheckinCheckoutDataSource(ev as BaseCheckinCheckoutEvent);
					case EventType.Emergency:
						return new EmergencyDataSource(ev as EmergencyEvent);
					case EventType.Report:
						return new ReportDetailsDataSource(ev as ReportEvent);
					case EventType.Tracking:
						return new TrackingDetailsDataSource(ev as TrackingEvent);
				}
			}
			// Null for a null event or an unlisted type; callers must check.
			return null;
		}
	}
	#endregion
}
namespace GarvaRel.Shared.Model.Event.EventDataSource
{
	/// <summary>
	/// Each subclass constructor fills Rows in display order.
	/// </summary>
	public abstract class EventBaseDataSource
	{
		public IEvent BaseEvent { get; set; }

		public List<DetailsRowDescriptor> Rows = new List<DetailsRowDescriptor>();
	}
}
