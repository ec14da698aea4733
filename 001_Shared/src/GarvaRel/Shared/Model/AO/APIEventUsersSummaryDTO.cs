/*
 * JSON shape for an event's user summary: an AffectedUsers count plus one entry per status.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.AO
{
	public class APIEventUsersSummaryDTO
	{
		[JsonProperty(PropertyName = "AffectedUsers")]
		public int AffectedUsers { get; set; }

		[JsonProperty(PropertyName = "EventUserStatusSummary")]
		public List<UserStatusSummary> UserStatusSummaryList { get; set; }
	}

	public class UserStatusSummary
	{
		[JsonProperty(PropertyName = "CommonName")]
		public string CommonName { get; set; }
		/// <summary>
		/// The JSON key is "Users", read into UsersCount.
		/// </summary>
		[JsonProperty(PropertyName = "Users")]
		public int UsersCount { get; set; }
	}
}
