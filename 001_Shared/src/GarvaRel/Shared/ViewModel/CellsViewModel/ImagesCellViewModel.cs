/*
 * Row descriptor for an images cell. It carries only the attachment list that the caller sets, and
 * it reports its row type as ImagesCell.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Model.Ssa;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class ImagesCellViewModel : DetailsRowDescriptor
    {

        public override GeneralRowType RowType { get { return GeneralRowType.ImagesCell; } }
        public List<SsaAttachment> Attachments { get; set; }

        public ImagesCellViewModel() {}
    }
}
