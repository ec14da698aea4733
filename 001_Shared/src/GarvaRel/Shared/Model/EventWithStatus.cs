using System.Threading;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public abstract class EventWithStatus : OrganizationRelatedEvent, IEventWithStatus
    {
        protected EventWithStatus()
        {
        }

        protected EventWithStatus(int organizationId) : base(organizationId)
        {
            // New events start as InProgress; the parameterless constructor leaves Status at its
            // default value.
            Status = UserEventStatus.InProgress;
        }

        /// <summary>
        ///     Should this event be removed when we fails to send it without going into manage state.
        /// </summary>
        public abstract bool ShouldRemoveOnCancel { get; }

        public UserEventStatus Status { get; set; }

        /// <summary>
        ///     If event can be canceled restored here
        /// </summary>
        [Ignore]
        public CancellationTokenSource TokenSource { get; set; }
    }
}
