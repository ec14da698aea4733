/*
 * Report view actions: none, call or email.
 */
namespace GarvaRel.Shared.ViewModel.Reporting
{
    public enum ViewType
    {
        NONE,
        CALL,
        EMAIL
    }
}
