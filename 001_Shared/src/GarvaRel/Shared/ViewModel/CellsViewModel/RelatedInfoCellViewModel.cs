/*
 * Row descriptor for the related-information cell, whose text is the localized related information
 * label.
 */
namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class RelatedInfoCellViewModel : DetailsRowDescriptor
    {
        #region Overrides of ViewModel

        public override GeneralRowType RowType
        {
            get { return GeneralRowType.RelatedInfoCell; }
        }

        #endregion

        public string Text => Res.strings.related_information;
    }
}
