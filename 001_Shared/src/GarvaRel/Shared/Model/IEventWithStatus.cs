/*
 * Events with a UserEventStatus and a cancellation token source; Ignore keeps SQLite from mapping
 * the token source to a column.
 */
using System.Threading;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public interface IEventWithStatus
    {
        UserEventStatus Status { get; set; }
        [Ignore]
        CancellationTokenSource TokenSource{ get; set;}
    }
}
