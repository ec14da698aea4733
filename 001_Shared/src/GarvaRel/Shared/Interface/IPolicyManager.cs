/*
 * Reports whether a named policy type is enabled for a platform context.
 */
namespace GarvaRel.Shared.Interface
{
    public interface IPolicyManager
    {
        bool isPolicyEnabled(object context, string policyType);
    }
}
