/*
 * Stores one attachment of an alert, tied to it by AlertRemoteId, which is the key Alert.AfterLoad
 * queries by. It keeps the server media ids, name, MIME type and size plus the local file names.
 * The two full-path properties ask the DI-resolved IFileManager on every read.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Model
{
    [Table("AlertAttachmentFile")]
    public class AlertAttachmentFile : Entity
    {
        public int OrganizationId { get; set; }
        public string  AlertRemoteId { get; set; }

        public string MainMediaId { get; set; }

        public string MainMimeType { get; set; }

        public string MainFileName { get; set; }

        public string ThumbnailId { get; set; }

        public string MainFileNameLocal { get; set; }

        public long MainMediaFileSize { get; set; }

        public string ThumbnailFileNameLocal { get; set; }

        public string ThumbnailMediaFullFileName => DiContainer.Default.Resolve<IFileManager>().GetFullFileName(ThumbnailFileNameLocal);

        public string MainMediaFullFileName => DiContainer.Default.Resolve<IFileManager>().GetFullFileName(MainFileNameLocal);
    }
}
