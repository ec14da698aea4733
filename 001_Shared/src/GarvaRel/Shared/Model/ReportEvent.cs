/*
 * Report event: an EventWithReport whose Type is Report, plus a parameterless constructor.
 */
namespace GarvaRel.Shared.Model
{
    public class ReportEvent : EventWithReport
    {
        public override EventType Type => EventType.Report;

        public ReportEvent(int organizationId, Report report) : base(organizationId, report)
        {
        }

        public ReportEvent()
        {
        }
    }
}
