using GarvaRel.Shared.Db;
using SQLite;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    ///     Describes one event category option, possible for a user to choose E.g. Checkin scenario for el Paso or Report -
    ///     A tornado (custom message).
    /// </summary>
    [Table("event_category")]
    public class EventCategory : Entity
    {
        public string RemoteId { get; set; }
        public bool Default { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string ImageType { get; set; }
        public string Message { get; set; }
        public string Provider { get; set; }
        public string ScenarioCommonName { get; set; }
        public int ScenarioId { get; set; }
        public int Severity { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The new modifier hides an inherited member named Type; this string is what
        /// EventCategories matches against its constants.
        /// </summary>
        public new string Type { get; set; }
        /// <summary>
        /// Indexed creates a database index on this column.
        /// </summary>
        [Indexed]
        public int OrganizationId { get; set; }
    }
}
