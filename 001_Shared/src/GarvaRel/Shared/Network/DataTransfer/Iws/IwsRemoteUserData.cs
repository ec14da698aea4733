using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// These classes are meant for building the DTO objects used for packing
    /// the devices to which the Alert is being sent
    /// Xml attributes meant for serializing the DTO objects which has to be consumed by IWS backend API's
    /// eg:[XmlElement("hierarchyLocation")] refers to <hierarchyLocation>
    /// </summary>
    
    public class RemoteUserData
    {
        /// <summary>
        /// Public bool fields are always written, as elements with these names.
        /// </summary>
        public bool TargetAllUsers;
        public bool TargetLocation;

        [XmlAttribute("mode")]
        public string Mode { get; set; }

        [XmlElement("hierarchyLocation")]
        public List<RemoteHierarchyLocation> HierarchyLocations { get; set; }

        [XmlElement("distributionList")]
        public List<RemoteDistributionListTarget> DistributionLists { get; set; }

        [XmlElement("attributes")]
        public List<RemoteAttributeTarget> Attributes { get; set; }

        /// <summary>
        /// Without an attribute, this list is written inside an OrgHierarchy wrapper with one item
        /// element per entry.
        /// </summary>
        public List<RemoteOrgHierarchyTarget> OrgHierarchy { get; set; }

        /// <summary>
        /// Both condition lists take arbitrary content, through RemoteTargetingElement.
        /// </summary>
        [XmlElement("attributeCondition")]
        public List<RemoteTargetingElement> AttributeConditions { get; set; }

        [XmlElement("deviceCondition")]
        public List<RemoteTargetingElement> DeviceConditions { get; set; }
    }
}
