/*
 * Builds the display rows for a map shape, in this order: a header, a one-line cell when
 * Description is non-empty, one images cell when media exist, then one PDF disclosure row per PDF
 * attachment.
 */
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Shared.ViewModel.SsaDetails;
using GarvaRel.Shared.ViewModel.SsaDetails.SsaModels;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Ssa.SsaDatasources
{
    public class SsaShapeDataSource : SsaBaseDataSource
    {
        public SsaShapeDataSource(ShapeSsaObject ssaObject)
        {
            SsaObject = ssaObject;

            // Add header of map snippet message
            rows.Add(new SsaHeaderCellViewModel(ssaObject));

            // Add description if any.
            if (!string.IsNullOrEmpty(ssaObject.Description))
            {
                rows.Add(new OneLinerCellViewModel() { SsaObj = ssaObject });
            }

            // Add media that come from subscription
            List<SsaAttachment> attachments = SsaHelper.GetAllMedia((SsaObject)ssaObject);
            if (attachments != null && attachments.Count > 0)
            {
                rows.Add(new ImagesCellViewModel() { Attachments = attachments });
            }

            // Add pdf cells
            List<SsaAttachment> pdfAttachments = SsaHelper.GetPDFAttachments(ssaObject);
            // Unlike media, each PDF gets its own row; a null or empty list adds none.
            if (pdfAttachments != null)
            {
                for (int i = 0; i < pdfAttachments.Count; i++)
                {
                    rows.Add(new DisclosureCellViewModel()
                    {
                        DisclosureType = DisclosureCellViewModel.DisclosureRowType.Pdf,
                        PdfFile = pdfAttachments[i]
                    });
                }
            }
        }
    }
}
