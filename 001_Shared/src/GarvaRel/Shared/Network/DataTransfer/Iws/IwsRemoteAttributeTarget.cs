/*
 * Holds one attribute-based target: its common name, type, chosen value common names, and a
 * blocked flag kept as a string.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteAttributeTarget
    {
        public string CommonName { get; set; }

        public string Type { get; set; }

        public List<string> ValueCommonNames { get; set; }

        public string IsBlocked { get; set; }
    }
}
