/*
 * Turns a scenario's distribution-list targeting back into a publish request.
 * GetPublishRequestPayLoad reads the DistributionLists targeting and converts each non-null target
 * into a remote list entry. Each entry's block flag comes from GetStateAsString. The entries are
 * bundled with the scenario id and alert template details, and the user-data mode is fixed to
 * "Partial".
 */
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network.DataTransfer.Iws;

namespace GarvaRel.Shared.Network.Iws
{
    public class ContextMapper
    {
        private Scenario scenario;

        public ContextMapper(Scenario scenario)
        {
            this.scenario = scenario;
        }

        public PublishRequestPayLoad GetPublishRequestPayLoad()
        {

            var distributionLists = scenario.Targets[TargetMethod.DistributionLists].GetTargets();
            RemoteUserData userData = new RemoteUserData
            {
                DistributionLists = new System.Collections.Generic.List<RemoteDistributionListTarget>(),
                Mode = "Partial"
            };
            foreach (Target distributionList in distributionLists)
            {
                // Null entries in the targeting are skipped, so they produce no remote entry.
                if (distributionList != null)
                {
                    var state = GetStateAsString(distributionList);
                    userData.DistributionLists.Add(new RemoteDistributionListTarget
                    {
                        CommonName = distributionList.CommonName,
                        Name = distributionList.Name,
                        IsBlocked = state,
                        Type = distributionList.Type
                    });
                }

            }

            // The alert template's responses, response flag and devices are passed as separate
            // arguments as well as inside the template itself.
            PublishRequestPayLoad publishRequestPayload = new PublishRequestPayLoad(scenario.Id, scenario.AlertTemplate, userData,
                scenario.AlertTemplate.Responses, scenario.AlertTemplate.ShouldSendResponse, scenario.AlertTemplate.Devices);
            return publishRequestPayload;
        }

        /// <summary>
        /// Targeted becomes "N", Blocked becomes "Y", and any other state becomes "none".
        /// ScenarioMapper.StringToState reads these values back: "Y" gives Blocked, "N" gives
        /// Targeted, and "none" falls to its default of None.
        /// </summary>
        public string GetStateAsString(AnonymousTarget target)
        {
            TargetState state = scenario.Targets[TargetMethod.DistributionLists].GetState(target);
            if (state == TargetState.Targeted)
                return "N";
            else if (state == TargetState.Blocked)
                return "Y";
            else
                return "none";
        }

    }
}
