/*
 * Describes a downloaded file: its temporary path, its MIME type and a file name to present it
 * under, all derived from the Content-Type string. When that string carries a `;name="..."` part,
 * the MIME type and name are taken from it. Otherwise the subtype after the slash is mapped to a
 * common extension and appended to the temporary file's name. RestClient.DownloadFileAsync creates
 * one after writing a response to a temporary file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace GarvaRel.Shared.Network
{
    public class FileInfo
    {
        /// <summary>
        /// Example: `image/png;name="a.png"` gives MimeType "image/png" and OriginalFileName
        /// "a.png". No space is allowed before "name".
        /// </summary>
        private static readonly string contentTypePattern = "(.*\\/.*);name=\"(.*)\"";
        private static readonly Regex contentTypeRegex = new Regex(contentTypePattern, RegexOptions.IgnoreCase);

        public FileInfo(string tempFileName, string contentType)
        { 
            var match = contentTypeRegex.Match(contentType);
            DownloadedFileName = tempFileName;
            if (match.Success)
            {
                MimeType = match.Groups[1].Value;
                OriginalFileName = match.Groups[2].Value;
            }
            else
            {
                // Takes the text after the first slash, e.g. "image/jpeg" gives "jpeg", which is
                // kept unless a rule below matches. With no slash, IndexOf returns -1, so the
                // whole string is used.
                var ext = contentType.Substring(contentType.IndexOf("/") + 1);
                if (ext.Contains("msword"))
                {
                    ext = "doc";
                }
                else if (ext.Contains("wordprocessingml"))
                {
                    ext = "docx";
                }
                else if (ext.Contains("excel"))
                {
                    ext = "xls";
                }
                else if (ext.Contains("spreadsheetml"))
                {
                    ext = "xlsx";
                }
                else if (ext.Contains("plain"))
                {
                    ext = "txt";
                }
                else if (ext.Contains("quicktime"))
                {
                    ext = "mov";
                }
                else if (ext.Contains("wmv"))
                {
                    ext = "wmv";
                }
                else if (ext.Contains("wma"))
                {
                    ext = "wma";
                }
                else if(contentType.ToLower().Contains("audio/mpeg"))
                {
                    ext = "mp3";
                }
                // GetFileName drops the directory part, so a temp file "abc.tmp" with ext "doc"
                // gives "abc.tmp.doc". MimeType keeps the full content-type string.
                OriginalFileName = Path.GetFileName(tempFileName + "." + ext);
                MimeType = contentType;
            }
        }

        public string DownloadedFileName { get; set; }
        public string MimeType { get; set; }
        public string OriginalFileName { get; set; }
    }
}
