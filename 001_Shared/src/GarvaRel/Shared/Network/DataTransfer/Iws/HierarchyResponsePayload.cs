/*
 * Reply payload whose hierarchy element holds node items; the list starts empty, so an absent
 * hierarchy element leaves an empty list rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class HierarchyResponsePayload
    {
        [XmlArray("hierarchy")]
        [XmlArrayItem("node")]
        public List<RemoteHierarchyNode> Hierarchy { get; set; } = new List<RemoteHierarchyNode>();
    }
}
