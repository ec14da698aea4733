/*
 * Holds the report event for a details screen; UpdateEvent replaces it, storing null when the
 * given event is not a ReportEvent.
 */
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel
{
    public class ReportDetailsViewModel : BaseEventDetailViewModel<ReportEvent>
    {
        public ReportDetailsViewModel(ReportEvent ev = null) : base(ev)
        {
            this.ev = ev;
        }

        public void UpdateEvent(IEvent ev)
        {
            this.ev = ev as ReportEvent;
        }
    }
}
