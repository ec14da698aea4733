/*
 * Carries one user's status update for an event, with two sync fields.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.AO
{
	public class APIUpdateStatusModel
	{
		[JsonProperty(PropertyName = "LOGIN_ID")]
		public string LOGIN_ID { get; set; }
		public string EventUserStatusValue { get; set; }
		public string Comments { get; set; }
		/// <summary>
		/// These JSON keys begin with a colon and must match exactly.
		/// </summary>
		[JsonProperty(PropertyName = ":SyncStatus")]
		public string UpdatedStatus { get; set; }
		[JsonProperty(PropertyName = ":SyncDetails")]
		public string UpdatedStatusDetails { get; set; }
	}
}
