/*
 * Wraps an SSA object and a PDF attachment for display: the detail view model gets its title from
 * SsaHelper and its data source from SsaDetailsDataSourceFactory, while the cell view model shows
 * an attachment's text as the file name with a fixed PDF icon.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Model.Ssa.SsaDatasources;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.SsaDetails.SsaModels;

namespace GarvaRel.Shared.ViewModel.SsaDetails
{
    public class PDFCellViewModel
    {
        private SsaAttachment attachment;

        public PDFCellViewModel(SsaAttachment attachment)
        {
            this.attachment = attachment;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when index is outside the list.
        /// </summary>
        public PDFCellViewModel(List<SsaAttachment> attachments, int index)
        {
            this.attachment = attachments[index];
        }

        public SsaAttachment Attachment
        {
            get { return this.attachment; }
        }

        public string Filename
        {
            get { return attachment.Text; }
        }

        public string IconFilename
        {
            get { return "ic_pdf.png"; }
        }
    }

    public class SSADetailViewModel
    {
        private readonly SsaObject ssaObject;

        public SSADetailViewModel(SsaObject ssaObject)
        {
            this.ssaObject = ssaObject;
        }

        public string ScreenTitle { get { return SsaHelper.GetTitle(this.ssaObject); } }

        /// <summary>
        /// Calls the factory on every read, so each access builds a new data source, and yields
        /// null for object types the factory does not handle.
        /// </summary>
        public SsaBaseDataSource dataSource { get { return SsaDetailsDataSourceFactory.DataSourceFactory(this.ssaObject); } }
    }
}
