using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Network
{
    // The one lock every poller polls under. A static field of the generic Poller<T> would be one lock per result type,
    // and the configuration and category polls of one organization would then overwrite each other's changes.
    internal static class PollerLock
    {
        /// <summary>
        /// Created once with the type, before any poller first locks.
        /// </summary>
        public static readonly AsyncLock Instance = new AsyncLock();
    }
}
