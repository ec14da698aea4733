/*
 * Abstract base for check-in and check-out cells. Subclasses supply the title text. Status,
 * location, the title and cancellation all read the event most recently set by UpdateEvent.
 */
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public abstract class BaseCheckinCheckoutCellViewModel : BaseCellViewModel
    {
        private BaseCheckinCheckoutEvent checkinCheckoutEvent;

        public abstract string GetEventTitle(BaseCheckinCheckoutEvent baseCheckinCheckoutEvent);
        public abstract string GetEventFailedTitle(BaseCheckinCheckoutEvent baseCheckinCheckoutEvent);

        public BaseCheckinCheckoutCellViewModel(BaseCheckinCheckoutEvent checkinCheckoutEvent) : base(checkinCheckoutEvent)
        {
            UpdateEvent(checkinCheckoutEvent);
        }

        /// <summary>
        /// Only this field is replaced. The base FromName still reads the event passed to the
        /// constructor.
        /// </summary>
        public void UpdateEvent(BaseCheckinCheckoutEvent ev)
        {
            checkinCheckoutEvent = ev;
        }

        public UserEventStatus EventStatus => checkinCheckoutEvent.Status;

        /// <summary>
        /// Cancels through the event's own TokenSource, so any work started with that token
        /// observes the cancellation.
        /// </summary>
        public void CancelEvent()
        {
            checkinCheckoutEvent.TokenSource.Cancel();
        }

        public string EventTitle => GetEventTitle(checkinCheckoutEvent);

        public bool HasLocation => checkinCheckoutEvent.HasLocation;

        /// <summary>
        /// Cancel is offered only while the event is still Pending.
        /// </summary>
        public bool IsCancelButtonEnabled => (checkinCheckoutEvent.Status == UserEventStatus.Pending);
    }
}
