using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer.Iws;

namespace Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// Maps between API models and app models. Null input collections become empty results.
    /// </summary>
    public static class PublishingAPIMapper
    {
        private const string AttributeGroupType = "Attribute";
        private const string OrganizationHierarchyGroupType = "OrganizationHierarchy";
        private const string MassDeviceType = "mass";
        private const string PersonalDeviceType = "personal";
        /// <summary>
        /// Values of the IsBlocked flag: N for targeted groups, Y for blocked groups.
        /// </summary>
        private const string Targeted = "N";
        private const string Blocked = "Y";

        public static List<ScenarioSummary> MapToScenarioSummaryList(ScenarioListItems scenarioListItems)
        {
            if (scenarioListItems?.Scenarios == null)
                return new List<ScenarioSummary>();

            // Id is taken from CommonName, so the common name serves as the scenario identifier.
            return scenarioListItems.Scenarios.Select(s => new ScenarioSummary
            {
                Id = s.CommonName,
                Name = s.Name,
                AlertTitle = s.AlertTemplateDetails?.Header,
                CommonName = s.CommonName,
                Description = s.Description
            }).ToList();
        }

        public static List<Target> MapToDistributionList(DistributionListAPIModel[] distributionLists)
        {
            if (distributionLists == null)
                return new List<Target>();

            return distributionLists.Select(dl => new Target(dl.Id, dl.Name, dl.CommonName, dl.Type)).ToList();
        }

        public static List<RemoteHierarchyNode> MapToDistributionListHierarchyList(DistributionListAPIModel[] distributionLists)
        {
            if (distributionLists == null)
                return new List<RemoteHierarchyNode>();

            return distributionLists.Select(dl => new RemoteHierarchyNode
            {
                Type = dl.Type,
                CommonName = dl.CommonName
            }).ToList();
        }

        public static List<TargetDevice> MapToTargetDeviceList(APIOrgDevices[] devices)
        {
            if (devices == null)
                return new List<TargetDevice>();

            return devices
                .Where(d => "Enabled".Equals(d.Status, StringComparison.OrdinalIgnoreCase))
                .Select(d => new TargetDevice
                {
                    DeviceName = d.DeviceName,
                    DeviceCommonName = d.DeviceCommonName,
                    DeviceGroupName = d.DeviceGroup?.DeviceGroupName,
                    DeviceGroupCommonName = d.DeviceGroup?.DeviceGroupCommonName,
                    Type = MassDeviceType.Equals(d.Type, StringComparison.OrdinalIgnoreCase) ? MassDeviceType : PersonalDeviceType
                }).ToList();
        }

        public static RemoteScenario MapToRemoteScenario(ScenarioContentAPIModel scenarioContent)
        {
            // A missing template or target users section is replaced with an empty model.
            // scenarioContent itself must not be null.
            var content = scenarioContent.AlertTemplateDetails ?? new RemoteAlertTemplateContentAPIModel();
            var targetUsers = scenarioContent.TargetUsers ?? new RemoteTargetUsersAPIModel();

            var userData = new RemoteUserData
            {
                TargetAllUsers = targetUsers.TargetAllUsers,
                TargetLocation = targetUsers.TargetLocation,
                HierarchyLocations = new List<RemoteHierarchyLocation>(),
                DistributionLists = new List<RemoteDistributionListTarget>(),
                Attributes = new List<RemoteAttributeTarget>(),
                OrgHierarchy = new List<RemoteOrgHierarchyTarget>()
            };
            // Targeted groups are added first, then blocked groups, each tagged with its flag.
            foreach (var group in targetUsers.TargetGroups ?? new RemoteDistributionListTargetAPIModel[0])
                AddGroup(userData, group.CommonName, group.Type, group.ValueCommonNames, Targeted);
            foreach (var group in targetUsers.BlockGroups ?? new RemoteDistributionListBlockedAPIModel[0])
                AddGroup(userData, group.CommonName, group.Type, group.ValueCommonNames, Blocked);

            var devices = new List<RemoteDevice>();
            if (targetUsers.PersonalDevices?.Devices != null)
            {
                // Personal devices are keyed by DeviceCommonName, mass devices by DeviceName.
                devices.AddRange(targetUsers.PersonalDevices.Devices.Select(d => new RemoteDevice
                {
                    CommonName = d.DeviceCommonName,
                    DeviceType = DeviceType.Personal
                }));
            }
            if (scenarioContent.TargetMassDevices?.MassDevicesGroup != null)
            {
                devices.AddRange(scenarioContent.TargetMassDevices.MassDevicesGroup.Select(d => new RemoteDevice
                {
                    CommonName = d.DeviceName,
                    DeviceType = DeviceType.Mass
                }));
            }

            return new RemoteScenario
            {
                Summary = new RemoteScenarioSummary
                {
                    Id = scenarioContent.CommonName,
                    Name = scenarioContent.Name,
                    AlertTitle = content.Header,
                    CommonName = scenarioContent.CommonName,
                    Description = scenarioContent.Description
                },
                AlertTemplate = new RemoteAlertTemplate
                {
                    Header = content.Header,
                    Body = content.Body,
                    Type = content.Type,
                    Severity = content.Severity,
                    Url = content.Url,
                    ResponseOptions = content.ResponseOptions?.Select(r => new ResponseOption
                    {
                        ResponseText = r.ResponseText,
                        CallBridgeNumber = r.CallBridgeNumber,
                        PassCode = r.PassCode
                    }).ToList() ?? new List<ResponseOption>(),
                    DeliverySettings = new RemoteDeliverySettings { Device = devices }
                },
                UserData = userData
            };
        }

        private static void AddGroup(RemoteUserData userData, string commonName, string type, List<string> valueCommonNames, string isBlocked)
        {
            // The type is matched case-sensitively. Any other type, including null, is treated as
            // a distribution list.
            if (type == AttributeGroupType)
            {
                userData.Attributes.Add(new RemoteAttributeTarget { CommonName = commonName, Type = type, ValueCommonNames = valueCommonNames, IsBlocked = isBlocked });
            }
            else if (type == OrganizationHierarchyGroupType)
            {
                userData.OrgHierarchy.Add(new RemoteOrgHierarchyTarget { CommonName = commonName, Type = type, ValueCommonNames = valueCommonNames, IsBlocked = isBlocked });
            }
            else
            {
                // Distribution lists do not carry ValueCommonNames.
                userData.DistributionLists.Add(new RemoteDistributionListTarget { CommonName = commonName, Type = type, IsBlocked = isBlocked });
            }
        }

        public static IEnumerable<ResponseOptionAPIModel> MapResponseOptionsToPublishAPIRequestBody(AlertTemplate alertTemplate)
        {
            if (alertTemplate.Responses == null)
                return Enumerable.Empty<ResponseOptionAPIModel>();

            // The Select is lazy, so Responses is read when the result is enumerated, not when
            // this is called.
            return alertTemplate.Responses.Select(r => new ResponseOptionAPIModel
            {
                ResponseText = r.ResponseText,
                CallBridgeNumber = r.CallBridgeNumber,
                PassCode = r.PassCode
            });
        }

        /// <summary>
        /// Builds the publish request. Targets in any state other than Targeted or Blocked are left
        /// out.
        /// </summary>
        public static RemoteTargetUsersAPIModel MapTargetUsersForPublishing(Scenario scenario)
        {
            var targetGroups = new List<RemoteDistributionListTargetAPIModel>();
            var blockGroups = new List<RemoteDistributionListBlockedAPIModel>();

            if (scenario.Targets != null)
            {
                foreach (var targeting in scenario.Targets.Values)
                {
                    foreach (var target in targeting.GetTargets())
                    {
                        var state = targeting.GetState(target);
                        if (state == TargetState.Targeted)
                        {
                            targetGroups.Add(new RemoteDistributionListTargetAPIModel { CommonName = target.CommonName, Type = target.Type, ValueCommonNames = target.ValueCommonNames });
                        }
                        else if (state == TargetState.Blocked)
                        {
                            blockGroups.Add(new RemoteDistributionListBlockedAPIModel { CommonName = target.CommonName, Type = target.Type, ValueCommonNames = target.ValueCommonNames });
                        }
                    }
                }
            }

            // Only selected personal devices are sent; mass devices are never included.
            // AlertTemplate must not be null.
            var devices = scenario.AlertTemplate.Devices?.Values
                .Where(d => d.Selected && PersonalDeviceType.Equals(d.Type, StringComparison.OrdinalIgnoreCase))
                .Select(d => new DeviceAPIModel { DeviceCommonName = d.DeviceCommonName, Options = new List<OptionAPIModel>() })
                .ToList() ?? new List<DeviceAPIModel>();

            return new RemoteTargetUsersAPIModel
            {
                TargetAllUsers = scenario.AlertTemplate.TargetAllUsers,
                TargetLocation = scenario.AlertTemplate.TargetLocation,
                PersonalDevices = new PersonalDevicesAPIModel { Devices = devices },
                TargetGroups = targetGroups.ToArray(),
                BlockGroups = blockGroups.ToArray()
            };
        }

        public static Dictionary<string, string> MapSeverityListToDictionary(List<SeverityAPIModel> severityList)
        {
            var dictionary = new Dictionary<string, string>();
            if (severityList != null)
            {
                foreach (var severity in severityList)
                    dictionary[severity.SeverityCommonName] = severity.SeverityDisplayName;
            }
            return dictionary;
        }

        public static Dictionary<string, string> MapTypeListToDictionary(List<TypeAPIModel> typeList)
        {
            var dictionary = new Dictionary<string, string>();
            if (typeList != null)
            {
                foreach (var type in typeList)
                    dictionary[type.TypeCommonName] = type.TypeDisplayName;
            }
            return dictionary;
        }
    }
}
