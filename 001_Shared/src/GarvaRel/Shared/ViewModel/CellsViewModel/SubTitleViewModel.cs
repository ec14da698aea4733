/*
 * Row descriptor for a subtitle cell that shows whatever text is assigned to SubTitle.
 */
namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class SubTitleViewModel : DetailsRowDescriptor
    {
        #region Overrides of ViewModel

        public override GeneralRowType RowType
        {
            get { return GeneralRowType.SubTitleCell; }
        }

        #endregion

        public string SubTitle { get; set; }
    }
}
