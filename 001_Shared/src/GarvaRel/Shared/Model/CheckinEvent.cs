/*
 * Check-in event: a BaseCheckinCheckoutEvent whose Type is Checkin, plus a parameterless
 * constructor.
 */
namespace GarvaRel.Shared.Model
{
    public class CheckinEvent : BaseCheckinCheckoutEvent
    {
        public override EventType Type => EventType.Checkin;

        public CheckinEvent(int organizationId, Report report) : base(organizationId, report)
        {
        }

        public CheckinEvent()
        {
        }
    }
}
