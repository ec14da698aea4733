/*
 * Builds a targeted Scenario from remote data on top of the base mapper. HierarchyVisitor walks a
 * tree of remote nodes depth-first and sends "TREE" nodes to one callback and every other node to
 * another. ScenarioMapper first uses it to copy each list node's Path onto the local distribution
 * list with the same common name. It then builds three Targeting sets: distribution lists,
 * attributes and organization hierarchy. The order matters because hierarchy-location targeting
 * finds lists by prefix-matching Target.Path, which must already be assigned.
 */
using System;
using System.Collections.Generic;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.Network.Iws
{
    using Network.DataTransfer.Iws;

    public class HierarchyVisitor
    {
        private readonly Action<RemoteHierarchyNode> onLevel;
        private readonly Action<RemoteHierarchyNode> onList;

        public HierarchyVisitor(Action<RemoteHierarchyNode> onLevel, Action<RemoteHierarchyNode> onList)
        {
            this.onLevel = onLevel;
            this.onList = onList;
        }

        /// <summary>
        /// The node's callback runs before its children are visited, so a parent is always seen
        /// before its descendants. A null Children collection marks a leaf, and recursion depth
        /// equals tree depth.
        /// </summary>
        private void Visit(RemoteHierarchyNode node)
        {
            // The comparison is exact and case-sensitive, so a node typed "tree" is handled as a
            // list.
            if (node.Type == "TREE")
                onLevel.Invoke(node);
            else
                onList.Invoke(node);

            if (node.Children == null)
                return;

            foreach (var child in node.Children)
            {
                Visit(child);
            }
        }

        public void Execute(List<RemoteHierarchyNode> hierarchy)
        {
            // An empty hierarchy returns at once; a null list throws NullReferenceException when
            // Count is read.
            if (hierarchy.Count == 0)
                return;

            foreach (RemoteHierarchyNode node in hierarchy)
                Visit(node);
        }
    }

    public class ScenarioMapper : SimpleScenarioMapper
    {
        private readonly List<Target> distributionLists;
        private readonly List<RemoteHierarchyNode> dlHierarchy;

        /// <summary>
        /// TargetDevices is set here and read later when base.GetScenario builds the alert
        /// template, so the template's Devices come from DeviceList.
        /// </summary>
        public ScenarioMapper(RemoteScenario remoteScenario, List<Target> DistributionLists, List<RemoteHierarchyNode> DlHierarchy, Dictionary<string, TargetDevice> DeviceList) : base(remoteScenario)
        {
            this.distributionLists = DistributionLists;
            this.dlHierarchy = DlHierarchy;
            this.TargetDevices = DeviceList;
        }

        public override Scenario GetScenario()
        {
            Scenario scenario = base.GetScenario();

            // Level nodes are ignored. For a list node, the first distribution list whose
            // CommonName equals the node's gets the node's Path. Nodes with no match change
            // nothing. The caller's Target objects are modified in place.
            HierarchyVisitor hierarchyVisitor = new HierarchyVisitor(
                n => { },
                n => {
                    var dl = distributionLists.Find(d => d.CommonName == n.CommonName);
                    if (dl != null) dl.Path = n.Path;
                });
            hierarchyVisitor.Execute(dlHierarchy);

            // Targets are built only after the paths have been copied.
            scenario.Targets = GetTargets();

            return scenario;
        }

        private Dictionary<TargetMethod, Targeting> GetTargets()
        {
            Dictionary<TargetMethod, Targeting> targets = new Dictionary<TargetMethod, Targeting>();
            
            // Hierarchy locations are applied to the list targeting before the explicit list
            // entries, so explicit states are set last for the same Targeting.
            var dlTargeting = new Targeting();
            GetDLHierarchyLocations(remoteScenario.UserData.HierarchyLocations, dlTargeting);
            GetDistributionLists(remoteScenario.UserData.DistributionLists, dlTargeting);
            targets.Add(TargetMethod.DistributionLists, dlTargeting);

            var attrTargeting = new Targeting();
            GetAttributes(remoteScenario.UserData.Attributes, attrTargeting);
            targets.Add(TargetMethod.Attributes, attrTargeting);

            var orgTargeting = new Targeting();
            GetOrgHierarchy(remoteScenario.UserData.OrgHierarchy, orgTargeting);
            targets.Add(TargetMethod.OrganizationHierarchy, orgTargeting);

            return targets;
        }

        private void GetDistributionLists(List<RemoteDistributionListTarget> dl, Targeting targeting)
        {
            foreach (var listItem in dl)
            {
                // CommonName is matched first; Name is used only when CommonName is null or empty.
                // When nothing matches, the lookup returns null.
                var target = GetTargetByNameOrCommonName(listItem.Name, listItem.CommonName);
                targeting.SetState(target, StringToState(listItem.IsBlocked));
            }
        }

        private void GetAttributes(List<RemoteAttributeTarget> dl, Targeting targeting)
        {
            foreach (var listItem in dl)
            {
                // Attributes are not looked up among the distribution lists. A new Target is built
                // with the common name in its first three constructor arguments, and it carries
                // the value common names.
                var anonymousTarget = new Target(listItem.CommonName, listItem.CommonName, listItem.CommonName, listItem.Type);
                anonymousTarget.ValueCommonNames = listItem.ValueCommonNames;
                targeting.SetState(anonymousTarget, StringToState(listItem.IsBlocked));
            }
        }

        private void GetOrgHierarchy(List<RemoteOrgHierarchyTarget> dl, Targeting targeting)
        {
            foreach (var listItem in dl)
            {
                var anonymousTarget = new Target(listItem.CommonName, listItem.CommonName, listItem.CommonName, listItem.Type);
                anonymousTarget.ValueCommonNames = listItem.ValueCommonNames;
                targeting.SetState(anonymousTarget, StringToState(listItem.IsBlocked));
            }
        }

        private void GetDLHierarchyLocations(List<RemoteHierarchyLocation> hl, Targeting targeting)
        {
            foreach (var listItem in hl)
            {
                // TargetedPaths is sorted in place, so a path comes before the paths that extend
                // it ("/A" before "/A/B"). As a result, states for broader nodes are set first.
                listItem.TargetedPaths.Sort(delegate (RemoteHierarchyTarget x, RemoteHierarchyTarget y) {
                    return string.Compare(x.Path, y.Path);
                });
                // Matching on "Dist Lists" ignores case. Every other location is sorted but
                // contributes no targeting.
                if (listItem.CommonName.ToLower() == "Dist Lists".ToLower())
                {
                    foreach (var target in listItem.TargetedPaths)
                    {
                        SetStateForNodeDLs(targeting, target.Path, StringToState(target.IsBlocked));
                    }
                }
            }
        }

        private void SetStateForNodeDLs(Targeting targeting, string nodePath, TargetState state)
        {
            foreach (var dl in GetAllDlsInThisPath(nodePath))
                targeting.SetState(dl, state);
        }

        private Target GetTargetByNameOrCommonName(string name, string commonName)
        {
            if (string.IsNullOrEmpty(commonName))
                return distributionLists.Find(dl => name == dl.Name);

            return distributionLists.Find(dl => commonName == dl.CommonName);
        }

        /// <summary>
        /// Every list whose Path starts with the node path is returned, so node "/Root/Sales"
        /// covers lists at "/Root/Sales" and "/Root/Sales/East".
        /// </summary>
        private List<Target> GetAllDlsInThisPath(string path)
        {
            return distributionLists.FindAll(dl => dl.Path.StartsWith(path));
        }

        /// <summary>
        /// Matching is case-sensitive: "true" and "Y" mean Blocked, "false" and "N" mean Targeted.
        /// Anything else, including "y", "none" and null, gives None.
        /// </summary>
        private TargetState StringToState(string blocked)
        {
            switch (blocked)
            {
                case "true":
                case "Y":
                    return TargetState.Blocked;
                case "false":
                case "N":
                    return TargetState.Targeted;
                default:
                    return TargetState.None;
            }
        }
    }
}
