/*
 * Selects a scenario by its id element, as used in the publish request.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class ScenarioSelector
    {
        [XmlElement("id")]
        public string Id { get; set; }
    }
}
