/*
 * Menu row kinds: organization, simple or section header.
 */
namespace GarvaRel.Shared.ViewModel
{
    public enum MenuType
    {
        Organization,
        Simple,
        SectionHeader
    }
}
