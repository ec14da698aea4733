using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// These classes are meant for building the DTO objects used for packing
    /// the devices to which the Alert is being sent
    /// Xml attributes meant for serializing the DTO objects which has to be consumed by IWS backend API's
    /// </summary>
    public class RemoteHierarchyLocation
    {
        [XmlAttribute("commonname")]
        public string CommonName { get; set; }

        /// <summary>
        /// Each item becomes its own repeated path element directly under this location, with no
        /// wrapper element.
        /// </summary>
        [XmlElement("path")]
        public List<RemoteHierarchyTarget> TargetedPaths { get; set; }
    }
}
