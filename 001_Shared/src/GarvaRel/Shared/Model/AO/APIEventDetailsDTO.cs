/*
 * JSON shapes for an event's details: name, description, status, publisher, and the user status
 * values the event offers, each with a sort order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.AO
{
	public class APIEventDetailsDTO
	{
		[JsonProperty(PropertyName = "Name")]
		public string Name { get; set; }
		[JsonProperty(PropertyName = "Description")]
		public string Description { get; set; }
		[JsonProperty(PropertyName = "EventStatus")]
		public string EventStatus { get; set; }
		/// <summary>
		/// JSON key "PublishedBy" is read into PublishedByDetails; the C# name differs from the
		/// key.
		/// </summary>
		[JsonProperty(PropertyName = "PublishedBy")]
		public PublishedBy PublishedByDetails { get; set; }
		/// <summary>
		/// JSON key "EventUserStatusValues" fills UserStatusList.
		/// </summary>
		[JsonProperty(PropertyName = "EventUserStatusValues")]
		public List<UserStatus> UserStatusList { get; set; }

	}

	public class UserStatus
	{
		[JsonProperty(PropertyName = "Name")]
		public string Name { get; set; }
		[JsonProperty(PropertyName = "CommonName")]
		public string CommonName { get; set; }
		[JsonProperty(PropertyName = "SortOrder")]
		public long SortOrder { get; set; }

	}

	public class PublishedBy
	{
		/// <summary>
		/// Upper-case JSON keys LOGIN_ID and DISPLAYNAME map to these properties.
		/// </summary>
		[JsonProperty(PropertyName = "LOGIN_ID")]
		public string LoginId { get; set; }
		[JsonProperty(PropertyName = "DISPLAYNAME")]
		public string Displayname { get; set; }

	}
}
