/*
 * Check-out event: a BaseCheckinCheckoutEvent whose Type is Checkout, plus a parameterless
 * constructor.
 */
namespace GarvaRel.Shared.Model
{
    public class CheckoutEvent : BaseCheckinCheckoutEvent
    {
        public override EventType Type => EventType.Checkout;

        public CheckoutEvent(int organizationId, Report report) : base(organizationId, report)
        {
        }

        public CheckoutEvent()
        {
        }
    }
}
