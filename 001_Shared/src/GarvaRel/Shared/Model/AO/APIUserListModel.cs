/*
 * JSON shapes for a user list: TotalRecords plus a Data array of users. Each user carries a login
 * id, contact properties, the current event status and its history.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.AO
{
	public class APIUserListModel
	{
		public int TotalRecords { get; set; }
		/// <summary>
		/// JSON "Data" fills UserList.
		/// </summary>
		[JsonProperty(PropertyName = "Data")]
		public List<AOUser> UserList { get; set; }
	}

	public class AOUser
	{
		/// <summary>
		/// JSON "LOGIN_ID" fills UserId.
		/// </summary>
		[JsonProperty(PropertyName = "LOGIN_ID")]
		public string UserId { get; set; }
		[JsonProperty(PropertyName = "UserProperties")]
		public UserProperties UserProperties { get; set; }
		public EventUserStatus EventUserStatus { get; set; }
		public List<EventUserStatusHistory> EventUserStatusHistory { get; set; }
	}

	public class UserProperties
	{
		[JsonProperty(PropertyName = "FIRSTNAME")]
		public string FirstName { get; set; }
		[JsonProperty(PropertyName = "LASTNAME")]
		public string LastName { get; set; }
		[JsonProperty(PropertyName = "DISPLAYNAME")]
		public string DisplayName { get; set; }
		/// <summary>
		/// These keys contain spaces and hyphens; the strings must match the server's keys exactly.
		/// </summary>
		[JsonProperty(PropertyName = "Email - Personal")]
		public string EmailPersonal { get; set; }
		[JsonProperty(PropertyName = "Email - Work")]
		public string EmailWork { get; set; }
		[JsonProperty(PropertyName = "Work number")]
		public string WorkPhoneNumber { get; set; }
		[JsonProperty(PropertyName = "Home number")]
		public string HomePhoneNumber { get; set; }
	}

	public class EventUserStatusHistory
	{
		/// <summary>
		/// JSON "Name" is read into Description, as in EventUserStatus below.
		/// </summary>
		[JsonProperty(PropertyName = "Name")]
		public string Description { get; set; }
		public string CommonName { get; set; }
		public string Comments { get; set; }
		/// <summary>
		/// Kept as a raw string; no date parsing is done here.
		/// </summary>
		public string UpdatedOn { get; set; }
		/// <summary>
		/// JSON "UpdatedBy" fills UpdatedByAO; CurrentUserStatus reuses the same UpdatedBy type.
		/// </summary>
		[JsonProperty(PropertyName = "UpdatedBy")]
		public UpdatedBy UpdatedByAO { get; set; }
	}

	public class UpdatedBy
	{
		[JsonProperty(PropertyName = "LOGIN_ID")]
		public string AOUserID { get; set; }
		[JsonProperty(PropertyName = "DISPLAYNAME")]
		public string AODisplayName { get; set; }
	}

	public class EventUserStatus
	{
		[JsonProperty(PropertyName = "Name")]
		public string Description { get; set; }
		public string CommonName { get; set; }
		public string Comments { get; set; }
	}
}
