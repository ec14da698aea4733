/*
 * SSA object kinds, from Person at 0 to Circle at 5.
 */
namespace GarvaRel.Shared.Model.Ssa
{
    public enum SsaObjectType
    {
        Person,
        Event,
        Shape,    
        AlertAttachment,
        AdHoc,
        Circle
    }
}
