// The server's wire classes for personnel accountability, shaped after the client's RemotePersonnelAccountabilityInfo,
// RemoteAccountabilityOfficerInfo (in an alert), the IWS API's APIEventDetailsDTO, APIEventUsersSummaryDTO,
// APIUserListModel, UserHistoryDetails, CurrentUserStatus and APIUpdateStatusModel.
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GarvaRel.Stubs.Server
{
    // An alert's accountability part. AlertType "Open" or "Close"; Target "usr" (a responder) or "opr" (an officer);
    // times in unix seconds.
    public class PersonnelAccountabilityInfo
    {
        public string Id { get; set; }
        public string AlertType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public long EventTime { get; set; }
        public long EventEndTime { get; set; }
        public string Target { get; set; }
    }

    // The organization whose IWS API serves the event to its officer.
    public class AccountabilityOfficerInfo
    {
        public string OrgCode { get; set; }
    }

    public class AccountEventDetails
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string EventStatus { get; set; }
        public LoginRef PublishedBy { get; set; }
        public List<StatusValueEntry> EventUserStatusValues { get; set; }
    }

    public class StatusValueEntry
    {
        public string Name { get; set; }
        public string CommonName { get; set; }
        public int SortOrder { get; set; }
    }

    public class LoginRef
    {
        public string LOGIN_ID { get; set; }
        public string DISPLAYNAME { get; set; }
    }

    public class AccountEventSummary
    {
        public int AffectedUsers { get; set; }
        public List<StatusCount> EventUserStatusSummary { get; set; } = new List<StatusCount>();
    }

    public class StatusCount
    {
        public string CommonName { get; set; }
        public int Users { get; set; }
    }

    public class EventUserList
    {
        public int TotalRecords { get; set; }
        public List<EventUserEntry> Data { get; set; } = new List<EventUserEntry>();
    }

    public class EventUserEntry
    {
        public string LOGIN_ID { get; set; }
        public Dictionary<string, string> UserProperties { get; set; }
        public UserStatusEntry EventUserStatus { get; set; }
        public List<UserStatusEntry> EventUserStatusHistory { get; set; }
    }

    // UpdatedOn as "yyyy-MM-dd HH:mm:ss:ff GMT+hh:mm".
    public class UserStatusEntry
    {
        public string Name { get; set; }
        public string CommonName { get; set; }
        public string Comments { get; set; }
        public string UpdatedOn { get; set; }
        public LoginRef UpdatedBy { get; set; }
    }

    public class EventUserDetails
    {
        public Dictionary<string, string> UserProperties { get; set; }
        public UserStatusEntry EventUserStatus { get; set; }
        public List<UserStatusEntry> EventUserStatusHistory { get; set; }
    }

    // One user's status change in a PUT EventUserStatus; the answer repeats it with :SyncStatus "Success" or "Failed".
    public class UserStatusUpdate
    {
        public string LOGIN_ID { get; set; }
        public string EventUserStatusValue { get; set; }
        public string Comments { get; set; }
        [JsonPropertyName(":SyncStatus")] public string SyncStatus { get; set; }
        [JsonPropertyName(":SyncDetails")] public string SyncDetails { get; set; }
    }
}
