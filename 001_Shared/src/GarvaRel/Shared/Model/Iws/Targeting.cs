/*
 * Holds one TargetState per Target and counts how many are targeted and how many are blocked.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Shared.Model.Iws
{
    public class Targeting
    {
        private readonly Dictionary<Target, TargetState> states = new Dictionary<Target, TargetState>();

        /// <summary>
        /// Example: three Targeted and one Blocked give TargetedCount 3, BlockedCount 1 and Count
        /// 4. Any other stored state adds to neither count.
        /// </summary>
        public int TargetedCount => states.Values.Count(s => s == TargetState.Targeted);

        public int BlockedCount => states.Values.Count(s => s == TargetState.Blocked);

        public int Count => TargetedCount + BlockedCount;

        /// <summary>
        /// Returns None for null, for anything that is not a Target, and for a target without a
        /// stored state.
        /// </summary>
        public TargetState GetState(AnonymousTarget target)
        {
            TargetState state;
            var key = target as Target;
            if (key != null && states.TryGetValue(key, out state))
                return state;

            return TargetState.None;
        }

        /// <summary>
        /// A null target is ignored. Setting a target again overwrites its earlier state.
        /// </summary>
        public void SetState(Target target, TargetState state)
        {
            if (target == null)
                return;

            states[target] = state;
        }

        public IEnumerable<Target> GetTargets()
        {
            // Returns a copy of the keys, so callers can change states while they iterate.
            return states.Keys.ToList();
        }
    }
}
