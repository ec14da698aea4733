/*
 * Separates rows that show text from rows that show media.
 */
namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public enum MediaRowType
    {
        Text,
        Media
    }
}
