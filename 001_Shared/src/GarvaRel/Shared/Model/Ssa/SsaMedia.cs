/*
 * Stored record (table ssa_media) of a downloaded SSA media file. It is a FileEntry that also
 * keeps the organization, remote id, MIME type and resource type. The constructor passes the
 * downloaded file name and a local file name built from organization and remote id to FileEntry.
 */
using System;
using System.Linq;
using GarvaRel.Shared.FileManager;
using GarvaRel.Shared.Network;
using SQLite;

namespace GarvaRel.Shared.Model.Ssa
{
    [Table("ssa_media")]
    public class SsaMedia : FileEntry
    {
        [Indexed]
        public int OrganizationId { get; set; }

        public string RemoteId { get; set; }

        public string MimeType { get; set; }

        public ResourceType ResourceType { get; set; }

        public SsaMedia()
        {
        }

        public SsaMedia(int organizationId, string id, FileInfo fileInfo, ResourceType resourceType)
            : base(fileInfo.DownloadedFileName, LocalFileName(organizationId, id, fileInfo))
        {
            OrganizationId = organizationId;
            RemoteId = id;
            MimeType = fileInfo.MimeType;
            ResourceType = resourceType;
        }

        /// <summary>
        /// Splits id on invalid file-name characters plus '/', '\\' and ':', drops empty pieces and
        /// joins the rest with "_". It then adds the original file's extension unless the result
        /// already ends with it. Example: organization 3, id "a/b:c" and original name "x.jpg" give
        /// "3-a_b_c.jpg".
        /// </summary>
        private static string LocalFileName(int organizationId, string id, FileInfo fileInfo)
        {
            var invalidChars = System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':' }).ToArray();
            var safeId = string.Join("_", id.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries));
            var extension = System.IO.Path.GetExtension(fileInfo.OriginalFileName);
            return organizationId + "-" + (safeId.EndsWith(extension) ? safeId : safeId + extension);
        }
    }
}
