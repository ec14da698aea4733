/*
 * Alert priorities with implicit values 0 to 5 in declaration order, so Low is 0 and High is 5.
 */
namespace GarvaRel.Shared.Model
{
    public enum AlertPriority
    {
        Low,
        Informational,
        Unknown,
        Moderate,
        Severe,
        High
    }
}
