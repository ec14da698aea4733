/*
 * Self-service screen modes: add, edit or default.
 */
namespace Shared.ViewModel.SelfService
{
    public enum ScreenType
    {
        Add,
        Edit,
        Default
    }
}
