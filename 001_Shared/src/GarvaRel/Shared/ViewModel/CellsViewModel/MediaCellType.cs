/*
 * Media cell kinds: report or SSA.
 */
namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public enum MediaCellType
    {
        ReportType,
        SsaType
    }
}
