/*
 * Media attachment of a report, stored in SQLite with status, source and processing info mapped
 * onto int and JSON columns. Both non-default constructors stamp the UTC creation time and
 * WaitingToSend status through Initialize. CreateTextInfo builds a text-only entry with no file
 * path.
 */
using System;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Media;
using Newtonsoft.Json;
using SQLite;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Model
{
    [Table("report_media_info")]
    public class ReportMediaInfo : MediaInfo
    {
        /// <summary>
        /// Set only by constructors: the path constructor copies the path, the text constructor
        /// uses an empty string, and the parameterless one leaves it null.
        /// </summary>
        readonly string originalPath;

        public DateTime When { get; set; }
        public int ReportId { get; set; }
        public int MediaStatusCode { get; set; }

        public string OriginalPath => originalPath;

        /// <summary>
        /// Stored through MediaStatusCode; this property is only a cast view over that column.
        /// </summary>
        [Ignore]
        public MediaStatus Status
        {
            get { return (MediaStatus)MediaStatusCode; }
            set { MediaStatusCode = (int)value; }
        }

        [Ignore]
        public MediaSource Source { get; set; }

        public int SourceCode
        {
            get { return (int)Source;  }
            set { Source = (MediaSource)value; }
        }
		
        public bool IsProcessed { get; set; }
		
        [Ignore]
        public ProcessingInfo ProcessingInfo { get; set; }

        public string ProcessingInfoData
        {
            get { return ProcessingInfo == null ? null : JsonConvert.SerializeObject(ProcessingInfo); }
            set
            {
                // A null value is ignored, which leaves any current ProcessingInfo in place rather
                // than clearing it.
                if (value == null)
                    return;
                ProcessingInfo = JsonConvert.DeserializeObject<ProcessingInfo>(value);
            }
        }

        [Ignore]
        public System.Threading.CancellationTokenSource TokenSource { get; set; }
		
        public ReportMediaInfo() { }

        public ReportMediaInfo(MediaSource source, MediaType type, string path, string mimeType) : base(type, path, mimeType)
        {
            originalPath = path;
            Initialize(source);
        }

        public static ReportMediaInfo CreateTextInfo(string comment)
        {
            // Text entries carry no path and are marked processed whatever the platform, after
            // Initialize has run.
            return new ReportMediaInfo(MediaSource.None, MediaType.Text, "text/plain")
            {
                IsProcessed = true,
                Comment = comment
            };
        }

        ReportMediaInfo(MediaSource source, MediaType type, string mimeType) : base(type, mimeType)
        {
            originalPath = ""; // We don't care for original path in this case
            Initialize(source);
        }

        [Ignore]
        public IMediaTask ProcessingTask { get; set; }

        public void Initialize(MediaSource source)
        {
            // On iOS every initialized entry starts as processed; on other platforms IsProcessed
            // keeps its prior value.
            if (DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().PlatformName().Equals("iOS"))
            {
                IsProcessed = true;
            }
            When = DateTime.UtcNow;
            Status = MediaStatus.WaitingToSend;
			this.Source = source;
        }
    }
}
