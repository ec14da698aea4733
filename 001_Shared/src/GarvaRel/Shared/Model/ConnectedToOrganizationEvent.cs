/*
 * Records that the user connected to an organization: it fixes the event type and localized
 * originator text, and stores the organization name alongside the base organization id.
 */
using SQLite;

namespace GarvaRel.Shared.Model
{
    public class ConnectedToOrganizationEvent : OrganizationRelatedEvent
    {
        public override EventType Type => EventType.ConnectedToOrganization;

	public override string OriginatorText => Res.strings.you_are_connected_to;

	public string OrganizationName { get; set; }

        public ConnectedToOrganizationEvent(int organizationId, string organizationName) : base(organizationId)
        {
            OrganizationName = organizationName;
        }

        public ConnectedToOrganizationEvent() { }
    }
}
