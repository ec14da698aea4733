/*
 * Maps MIME types, with the file extension as an optional hint, to the app's media categories. It
 * also defines the shared stored base for media entities. The string extensions test patterns in a
 * fixed order, and the first match wins. MediaInfo stores the category as an integer column behind
 * a typed Type property and resolves a display file name through the file manager service.
 */
using System.IO;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public static class MediaTypeExtensions
    {
        /// <summary>
        /// Order matters: "text/html" hits the html test before text/plain. Any
        /// "application/octet-stream" is classed as Kml. A spreadsheetml Office type becomes Excel,
        /// and "image/svg+xml" becomes Photo because the xml test needs an exact match.
        /// </summary>
        public static MediaType ToMediaType(this string mimeType)
        {
            // ToLowerInvariant throws on a null mimeType, so callers must pass a value.
            mimeType = mimeType.ToLowerInvariant();
            if (mimeType.Equals("text/xml") || mimeType.Equals("application/xml"))
                return MediaType.Xml;
            if (mimeType.Contains("html"))
                return MediaType.Html;
            if (mimeType.Contains("kml")
                || mimeType.Contains("octet-stream"))
                return MediaType.Kml;
            if (mimeType.Contains("image"))
                return MediaType.Photo;
            if (mimeType.Contains("video"))
                return MediaType.Video;
            if (mimeType.Contains("text/plain"))
                return MediaType.Text;
            if (mimeType.Contains("pdf"))
                return MediaType.Pdf;
            if (mimeType.Contains("word"))
                return MediaType.Document;
            if (mimeType.Contains("excel") || mimeType.Contains("spreadsheetml"))
                return MediaType.Excel;
            if (mimeType.Contains("audio"))
                return MediaType.Audio;
            return MediaType.Other;
        }

        /// <summary>
        /// A ".kml" extension only overrides generic types. "route.kml" with "text/plain" gives Kml
        /// where the other overload would give Text, while "route.kml" with "image/png" still gives
        /// Photo.
        /// </summary>
        public static MediaType ToMediaType(this string mimeType, string filename)
        {
            mimeType = mimeType.ToLowerInvariant();
            string extension = null;
            // Names without a dot skip extension checks and go straight to the MIME-only mapping.
            if (filename.Contains("."))
            {
                extension = Path.GetExtension(filename).ToLower();
            }

            if (extension != null && extension.Equals(".kml"))
            {
                if (mimeType.Equals("text/plain") || mimeType.Equals("application/octet-stream"))
                {
                    return MediaType.Kml;
                }
            }


            return ToMediaType(mimeType);
        }

    }
    /// <summary>
    /// Common Base class of handling image and video
    /// </summary>
    public abstract class MediaInfo : Entity
    {
        public string ThumbnailPath { get; set; }
        public string MimeType { get; set; }
        public int MediaTypeCode { get; set; }
        /// <summary>
        /// Type is a view over MediaTypeCode, the integer the table actually stores; setting either
        /// keeps both in step.
        /// </summary>
        [Ignore]
        public MediaType Type { get { return (MediaType)MediaTypeCode; } set { MediaTypeCode = (int)value; } }
        public string Comment { get; set; }
        public string Path { get; set; }
        public string GDPath { get; set; }


        protected MediaInfo()
        {

        }

        protected MediaInfo(MediaType type, string path, string mimeType)
        {
            MimeType = mimeType;
            Type = type;
            Path = path;
        }

        protected MediaInfo(MediaType type, string mimeType)
        {
            Type = type;
            MimeType = mimeType;
        }
        /// <summary>
        /// Resolves the file manager from the container on every read, so ToString also depends on
        /// that service being registered.
        /// </summary>
        public string FileName
        {
            get
            {
                var fileManager = DiContainer.Default.Resolve<IFileManager>();
                return fileManager.GetFileName(Path);
            }
        }

        public override string ToString()
        {
            return string.Format("[MediaInfo: Path={0}, MimeType={1}, Type={2}, Comment={3}, FileName={4}]", Path, MimeType, Type, Comment, FileName);
        }
    }
}
