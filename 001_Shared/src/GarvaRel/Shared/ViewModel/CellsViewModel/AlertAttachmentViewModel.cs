/*
 * Resolves local file paths for an alert detail row's attachment, which comes either from an alert
 * or from an SSA object, by asking the organization's media provider. When both sources are set,
 * the alert attachment wins. Any exception is logged and turned into a null result, so callers
 * only need to check for null.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class AlertAttachmentViewModel : DetailsRowDescriptor
    {
        public override GeneralRowType RowType => GeneralRowType.AlertAttachmentCell;

        public AlertAttachmentFile AttachmentFromAlert { get; set; }

        public SsaAttachment AttachmentFromSSA { get; set; }

        public int Position { get; set; }


        /// <summary>
        /// Uses the alert's remote id plus thumbnail id for an alert attachment, or the SSA
        /// thumbnail id alone. Returns null when neither source is set or the lookup throws.
        /// </summary>
        public async Task<string> GetThumbnailFileNameAsync()
        {
            try
            {
                if (AttachmentFromAlert != null)
                {
                    return (await OrganizationConnection.Instance.MediaProvider
                        .GetAlertThumbnailMediaAsync(AttachmentFromAlert.AlertRemoteId, AttachmentFromAlert.ThumbnailId)).ThumbnailMediaFullFileName;
                }

                if (AttachmentFromSSA != null)
                {
                    return (await OrganizationConnection.Instance.MediaProvider
                        .GetMediaAsync(AttachmentFromSSA.ThumbnailId)).FullFileName;
                }
                Logger.Error("Attachment is not available to get thumbnail file");
            }
            catch (Exception e)
            {
                Logger.Error("Error in getting attchment thumbnail file name: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Mirrors GetThumbnailFileNameAsync but asks for the main media id instead of the
        /// thumbnail id. It returns null in the same cases.
        /// </summary>
        public async Task<string> GetFileNameAsync()
        {
            try
            {
                if (AttachmentFromAlert != null)
                {
                    return (await OrganizationConnection.Instance.MediaProvider
                        .GetAlertMainMediaAsync(AttachmentFromAlert.AlertRemoteId, AttachmentFromAlert.MainMediaId)).MainMediaFullFileName;
                }

                if (AttachmentFromSSA != null)
                {
                    return (await OrganizationConnection.Instance.MediaProvider
                        .GetMediaAsync(AttachmentFromSSA.MediaId)).FullFileName;
                }
                Logger.Error("Attachment is not available to get media file");
            }
            catch (Exception e)
            {
                Logger.Error("Error in getting file name: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Does not use any attachment state: only Xml, Html and Kml return true.
        /// </summary>
        public bool IsDownloadableFileType(MediaType mediaType)
        {
            return mediaType == MediaType.Xml || mediaType == MediaType.Html || mediaType == MediaType.Kml;
        }
    }
}
