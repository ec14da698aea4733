/*
 * Builds the display rows for a report: a header and a bolded cell always, a one-line cell only
 * when Description is non-empty, then one images cell holding all media when there is at least
 * one.
 */
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Shared.ViewModel.SsaDetails.SsaModels;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Ssa.SsaDatasources
{
    public class SsaReportDataSource : SsaBaseDataSource
    {
        public SsaReportDataSource(EventSsaObject ssaObject)
        {
            SsaObject = ssaObject;

            // Add header of report message
            rows.Add(new SsaHeaderCellViewModel(ssaObject));

            // Add bolded cell
            rows.Add(new SsaBoldedCellViewModel() { SsaObj = ssaObject });

            // Add description if any.
            if (!string.IsNullOrEmpty(ssaObject.Description))
            {
                rows.Add(new OneLinerCellViewModel() { SsaObj = ssaObject });
            }

            // Add media that come from subscription
            List<SsaAttachment> attachments = SsaHelper.GetAllMedia((SsaObject)ssaObject);
            // All media go into a single cell rather than one row each; a null or empty list adds
            // no row.
            if (attachments != null && attachments.Count > 0)
            {
                rows.Add(new ImagesCellViewModel() { Attachments = attachments });
            }

        }
    }
}
