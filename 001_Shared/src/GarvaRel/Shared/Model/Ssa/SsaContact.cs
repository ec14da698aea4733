/*
 * A person's contact. SsaHelper matches Type by a prefix such as Phone or Email.
 */
namespace GarvaRel.Shared.Model.Ssa
{
    public class SsaContact
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
