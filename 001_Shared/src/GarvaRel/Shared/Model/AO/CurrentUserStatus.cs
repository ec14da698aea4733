/*
 * One status entry for a user, with who updated it and when, as used by UserHistoryDetails.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.AO
{
	public class CurrentUserStatus
	{
		public string Name { get; set; }
		public string CommonName { get; set; }
		public string Comments { get; set; }
		/// <summary>
		/// Kept as a raw string, not a DateTime.
		/// </summary>
		[JsonProperty(PropertyName = "UpdatedOn")]
		public string UpdatedOn { get; set; }
		[JsonProperty(PropertyName = "UpdatedBy")]
		public UpdatedBy UpdatedByAO { get; set; }
	}
}
