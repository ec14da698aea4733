/*
 * Carries the settings of one self-service attribute: identifiers, flags, a default value, minimum
 * and maximum limits kept as strings, and a single Values string.
 */
namespace Shared.Model.SelfService
{
    public class SelfServiceAttribute
    {
        public string AttributeType { get; set; }
        public string CommonName { get; set; }
        public string Name { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsSystem { get; set; }
        public bool IsStandard { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string DefaultValue { get; set; }
        public bool SaveHistory { get; set; }
        public string Values { get; set; }
    }
}
