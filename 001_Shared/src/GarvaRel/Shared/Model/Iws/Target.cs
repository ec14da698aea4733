/*
 * A concrete target whose Id is fixed by the constructor, while name, common name, type, path and
 * value common names stay settable. Targeting uses Target instances as its dictionary keys.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Iws
{
    public class Target : AnonymousTarget
    {
        public Target(string uid, string name, string commonName, string targetType)
        {
            Id = uid;
            Name = name;
            CommonName = commonName;
            Type = targetType;
        }

        public string Id { get; }
        public string Name { get; set; }
        public string CommonName { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }
        public List<string> ValueCommonNames { get; set; }
    }
}
