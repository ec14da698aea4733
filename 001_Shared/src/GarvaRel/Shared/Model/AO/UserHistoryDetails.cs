/*
 * A user's properties as a free-form string dictionary, plus the current status and status
 * history.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.AO
{
	public class UserHistoryDetails
	{
		[JsonProperty(PropertyName = "UserProperties")]
		public Dictionary<string, string> UserProperties { get; set; }
		[JsonProperty(PropertyName = "EventUserStatus")]
		public CurrentUserStatus EventUserStatus { get; set; }
		public List<CurrentUserStatus> EventUserStatusHistory { get; set; }
	}
}
