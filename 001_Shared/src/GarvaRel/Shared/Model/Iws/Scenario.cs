/*
 * Alert scenario: a template plus a Targeting for each target method. DistributionLists reads
 * Targets by key directly, so it needs that entry to exist; the indexer throws otherwise.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Iws
{
    public class Scenario
    {
        public string Id { get; set; }
        public AlertTemplate AlertTemplate { get; set; }
        public Dictionary<TargetMethod, Targeting> Targets { get; set; }

        public Targeting DistributionLists => Targets[TargetMethod.DistributionLists];
    }
}
