/*
 * Alert categories, with implicit values from CBRNE at 0 to Other at 11.
 */
namespace GarvaRel.Shared.Model
{
    public enum AlertCategory
    {
        CBRNE, Env, Fire, Geo, Health, Infra, Met, Rescue, Safety, Security, Transport, Other
    }
}
