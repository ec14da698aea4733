/*
 * Base for check-in and check-out events that carry a report; Error starts as Error.Ok unless set.
 */
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.Model
{
    public abstract class BaseCheckinCheckoutEvent :EventWithReport
    {
        public Error Error { get; set; } = Error.Ok;

        public BaseCheckinCheckoutEvent(int organizationId, Report report) : base(organizationId, report)
        {
        }

        public BaseCheckinCheckoutEvent()
        {
        }
    }
}
