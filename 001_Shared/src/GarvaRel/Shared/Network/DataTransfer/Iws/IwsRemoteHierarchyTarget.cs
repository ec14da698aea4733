using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// These classes are meant for building the DTO objects used for packing
    /// the devices to which the Alert is being sent
    /// Xml attributes meant for serializing the DTO objects which has to be consumed by IWS backend API's
    /// eg:[XmlAttribute("commonname")] refers to <hierarchyLocation commonname="XXX"/>
    /// </summary>

    public class RemoteHierarchyTarget
    {
        /// <summary>
        /// Serializes as &lt;path isBlocked="..."&gt;text&lt;/path&gt;; a null IsBlocked leaves the
        /// attribute out.
        /// </summary>
        [XmlText]
        public string Path { get; set; }

        [XmlAttribute("isBlocked")]
        public string IsBlocked { get; set; }
    }
}
