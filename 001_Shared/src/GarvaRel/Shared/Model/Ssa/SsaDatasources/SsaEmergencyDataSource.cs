/*
 * Builds the display rows for an emergency message: a header, a one-line cell, then one media cell
 * per attachment in attachment order.
 */
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Shared.ViewModel.SsaDetails.SsaModels;

namespace GarvaRel.Shared.Model.Ssa.SsaDatasources
{
    public class SsaEmergencyDataSource : SsaBaseDataSource
    {
        public SsaEmergencyDataSource(EventSsaObject ssaObject)
        {
            SsaObject = ssaObject;

            // Add header of Emergency message
            rows.Add(new SsaHeaderCellViewModel(ssaObject));

            // Add email/sms cell
            rows.Add(new OneLinerCellViewModel() { SsaObj = ssaObject });

            // MediaIndex counts only non-text cells: a text cell takes the current index without
            // advancing it, so attachments image, text, video get 0, 1, 1.
            int mediaCount = 0;
            if (ssaObject.Attachments != null && ssaObject.Attachments.Count > 0)
            {
                for (int i = 0; i < ssaObject.Attachments.Count; i++)
                {
                    var ssaAttachmentItem = ssaObject.Attachments[i];
                    var mediaCell = new MediaCellViewModel() { InfoSsa = ssaAttachmentItem, MediaIndex = mediaCount };
                    rows.Add(mediaCell);

                    if (mediaCell.Type != MediaType.Text)
                    {
                        mediaCount++;
                    }
                }
            }
        }
    }
}
