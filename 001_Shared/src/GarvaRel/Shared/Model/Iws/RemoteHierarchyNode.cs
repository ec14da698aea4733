/*
 * XML tree node with type, commonname and path attributes. Repeated node elements are read
 * straight into Children, without a wrapper element, which gives a recursive hierarchy.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Model.Iws
{
    public class RemoteHierarchyNode
    {
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("commonname")]
        public string CommonName { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlElement("node")]
        public List<RemoteHierarchyNode> Children { get; set; }
    }
}
