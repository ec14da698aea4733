/*
 * Exposes a report event's originator text, report title and whether its message is non-empty, so
 * null or "" gives false.
 */
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel
{
    public class EventDetailReportViewModel : BaseEventDetailViewModel<ReportEvent>
    {
        public EventDetailReportViewModel(ReportEvent ev) : base(ev)
        {
        }

        public string SystemNameText => ev.OriginatorText;

        public string ReportTitle => ev.Report.Title;

        public bool ReportHasMessage => !string.IsNullOrEmpty(ev.Report.Message);
    }
}
