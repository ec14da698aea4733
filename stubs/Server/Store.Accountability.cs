// The stand-in's personnel accountability: the organizations' accountability events of data.json, each published as the
// server starts as two alerts, one to its responders (target "usr", a response option for each status a responder may
// choose) and one to its accountability officers (target "opr"), then its reminders to the responders; and the status
// history of each user the event affects: the statuses of data.json, the responders' replies to the event's alert and the
// officers' updates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace GarvaRel.Stubs.Server
{
    // data.json: an organization's "Accountability".
    public class AccountabilityData
    {
        // People the organization's IWS knows who need not have the app; every event of the organization affects them.
        public List<AccountabilityUser> Users { get; set; } = new List<AccountabilityUser>();
        public List<AccountabilityEvent> Events { get; set; } = new List<AccountabilityEvent>();
    }

    public class AccountabilityUser
    {
        public string LoginId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        // The user's device values by device common name (see the organization's Publishing.Devices).
        public Dictionary<string, string> Devices { get; set; } = new Dictionary<string, string>();
    }

    public class AccountabilityEvent
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        // The IWS user name of the operator who started the event.
        public string PublishedBy { get; set; }
        // Those with a ResponseText are the responders' response options, the option id being the SortOrder.
        public List<EventStatusValue> StatusValues { get; set; } = new List<EventStatusValue>();
        // The status of an affected user nobody has set one for.
        public string InitialStatus { get; set; }
        // The responders among the registered users: "*" for every user of the organization, or e-mail addresses.
        public List<string> To { get; set; } = new List<string>();
        // The accountability officers: IWS user names or e-mail addresses.
        public List<string> Officers { get; set; } = new List<string>();
        public int DurationMinutes { get; set; } = 10080;
        // The texts of the reminders sent to the responders after the event's alert, each as an alert of its own.
        public List<string> Reminders { get; set; } = new List<string>();
        // data.json: statuses set before the server started; then every status set, oldest first.
        public List<StatusRecord> History { get; set; } = new List<StatusRecord>();

        [JsonIgnore] public string OrgCode { get; set; }
        [JsonIgnore] public AlertMessage ResponderAlert { get; set; }
        [JsonIgnore] public AlertMessage OfficerAlert { get; set; }
    }

    public class EventStatusValue
    {
        public string Name { get; set; }
        public string CommonName { get; set; }
        public int SortOrder { get; set; }
        public string ResponseText { get; set; }
    }

    // A status set for a user (LoginId) by UpdatedBy, an officer or the user.
    public class StatusRecord
    {
        public string LoginId { get; set; }
        public string Status { get; set; }
        public string Comments { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedByName { get; set; }
        [JsonIgnore] public DateTimeOffset Time { get; set; }
    }

    // A user the event affects, with the statuses set for the user, oldest first.
    public class EventUser
    {
        public string LoginId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public Dictionary<string, string> Devices { get; set; }
        public List<StatusRecord> History { get; set; }
    }

    public partial class Store
    {
        // Publishes the events of data.json as the server starts.
        private void PublishAccountabilityEvents()
        {
            foreach (var org in organizations)
            {
                foreach (var ev in org.Accountability.Events)
                {
                    ev.OrgCode = org.Code;
                    var publisher = org.IwsAccounts.FirstOrDefault(a => string.Equals(a.Username, ev.PublishedBy, StringComparison.OrdinalIgnoreCase));
                    ev.ResponderAlert = AddAlert(AccountabilityAlert(org, ev, "usr", publisher, ev.To));
                    ev.OfficerAlert = AddAlert(AccountabilityAlert(org, ev, "opr", publisher, ev.Officers.Select(o => OfficerAddress(org, o))));
                    foreach (var text in ev.Reminders)
                    {
                        var reminder = AccountabilityAlert(org, ev, "usr", publisher, ev.To);
                        reminder.Body = reminder.PaEventInfo.Description = text;
                        reminder.PaEventInfo.AlertType = "Reminder";
                        reminder.Start = ev.ResponderAlert.Start.AddSeconds(1);
                        reminder.PaEventInfo.EventTime = reminder.Start.ToUnixTimeSeconds();
                        AddAlert(reminder);
                    }
                    foreach (var record in ev.History)
                    {
                        record.Time = ev.ResponderAlert.Start;
                    }
                }
            }
        }

        private static AlertMessage AccountabilityAlert(Organization org, AccountabilityEvent ev, string target, IwsAccount publisher, IEnumerable<string> to)
        {
            var alert = new AlertMessage
            {
                OrgCode = org.Code,
                Title = ev.Name,
                Body = ev.Description,
                Publisher = publisher?.DisplayName ?? ev.PublishedBy,
                SystemName = org.Name,
                Priority = "High",
                Category = "Safety",
                DurationMinutes = ev.DurationMinutes,
                To = to.ToList(),
                PaEventInfo = new PersonnelAccountabilityInfo { Id = ev.Id, AlertType = "Open", Title = ev.Name, Description = ev.Description, Target = target }
            };
            alert.Start = DateTimeOffset.UtcNow;
            alert.End = alert.Start.AddMinutes(ev.DurationMinutes);
            alert.PaEventInfo.EventTime = alert.Start.ToUnixTimeSeconds();
            alert.PaEventInfo.EventEndTime = alert.End.ToUnixTimeSeconds();
            if (target == "usr")
            {
                alert.ResponseOptions = ev.StatusValues.Where(s => !string.IsNullOrEmpty(s.ResponseText))
                    .Select(s => new ResponseOptionData { OptionId = s.SortOrder, ResponseText = s.ResponseText }).ToList();
            }
            else
            {
                alert.AccountabilityOfficerInfo = new AccountabilityOfficerInfo { OrgCode = org.Code };
            }
            return alert;
        }

        // The address the officer's alert goes to: the e-mail address of the IWS account with this user name, if any.
        private static string OfficerAddress(Organization org, string officer)
        {
            return org.IwsAccounts.FirstOrDefault(a => string.Equals(a.Username, officer, StringComparison.OrdinalIgnoreCase))?.Email ?? officer;
        }

        public AccountabilityEvent FindAccountabilityEvent(string orgCode, string eventId)
        {
            return FindOrganizationByCode(orgCode)?.Accountability.Events.FirstOrDefault(e => e.Id == eventId);
        }

        // The IWS console's "add accountability officer": the IWS user name or e-mail address becomes an officer of the
        // event and gets its officer's alert on the next poll.
        public void AddAccountabilityOfficer(string orgCode, string eventId, string officer)
        {
            var org = FindOrganizationByCode(orgCode) ?? throw new ArgumentException("No organization " + orgCode);
            var ev = FindAccountabilityEvent(orgCode, eventId) ?? throw new ArgumentException("No accountability event " + eventId);
            lock (gate)
            {
                ev.Officers.Add(officer);
                ev.OfficerAlert.To.Add(OfficerAddress(org, officer));
            }
        }

        // The IWS console's "add user": a person of the organization, whom its accountability events affect.
        public void AddAccountabilityUser(string orgCode, AccountabilityUser person)
        {
            var org = FindOrganizationByCode(orgCode) ?? throw new ArgumentException("No organization " + orgCode);
            lock (gate)
            {
                org.Accountability.Users.Add(person);
            }
        }

        public bool IsAccountabilityOfficer(AccountabilityEvent ev, IwsCaller caller)
        {
            var account = caller.Account;
            lock (gate)
            {
                return account != null && ev.Officers.Any(o => string.Equals(o, account.Username, StringComparison.OrdinalIgnoreCase)
                                                              || string.Equals(o, account.Email, StringComparison.OrdinalIgnoreCase));
            }
        }

        // The users the event affects, in order of login id: the organization's accountability users and the registered
        // users the responders' alert is addressed to (login id: their e-mail address), each with the statuses set for it:
        // those of data.json and the officers, and the user's replies to the alert.
        public List<EventUser> EventUsers(AccountabilityEvent ev)
        {
            var org = FindOrganizationByCode(ev.OrgCode);
            var firstEmailDevice = org.Publishing.Devices.FirstOrDefault(d => d.Status == "Enabled" && string.Equals(d.DeviceGroup?.CommonName, "EMAIL", StringComparison.OrdinalIgnoreCase));
            lock (gate)
            {
                var affected = new Dictionary<string, EventUser>(StringComparer.OrdinalIgnoreCase);
                foreach (var user in users.Where(u => ev.ResponderAlert.IsAddressedTo(u)))
                {
                    affected[user.Email] = new EventUser
                    {
                        LoginId = user.Email,
                        FirstName = "",
                        LastName = "",
                        DisplayName = user.DisplayName,
                        Devices = firstEmailDevice == null ? new Dictionary<string, string>() : new Dictionary<string, string> { { firstEmailDevice.CommonName, user.Email } }
                    };
                }
                foreach (var person in org.Accountability.Users)
                {
                    affected[person.LoginId] = new EventUser
                    {
                        LoginId = person.LoginId,
                        FirstName = person.FirstName ?? "",
                        LastName = person.LastName ?? "",
                        DisplayName = person.DisplayName ?? (person.FirstName + " " + person.LastName).Trim(),
                        Devices = new Dictionary<string, string>(person.Devices)
                    };
                }
                var replies = ev.ResponderAlert.Replies.Where(r => r.Status == TaskResponded).Select(r =>
                {
                    var user = users.FirstOrDefault(u => u.UserId == r.UserId);
                    return new StatusRecord
                    {
                        LoginId = user?.Email,
                        Status = ev.StatusValues.FirstOrDefault(s => s.SortOrder == r.OptionId && !string.IsNullOrEmpty(s.ResponseText))?.CommonName,
                        Comments = "",
                        UpdatedBy = user?.Email,
                        UpdatedByName = user?.DisplayName,
                        Time = r.Received
                    };
                });
                var records = ev.History.Concat(replies).Where(r => r.Status != null && r.LoginId != null).OrderBy(r => r.Time).ToList();
                foreach (var user in affected.Values)
                {
                    user.History = records.Where(r => string.Equals(r.LoginId, user.LoginId, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                return affected.Values.OrderBy(u => u.LoginId, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        // An officer sets the status of an affected user.
        public StatusRecord SetAccountabilityStatus(AccountabilityEvent ev, string loginId, string status, string comments, IwsCaller officer)
        {
            var record = new StatusRecord
            {
                LoginId = loginId,
                Status = status,
                Comments = comments ?? "",
                UpdatedBy = officer.Username,
                UpdatedByName = officer.DisplayName,
                Time = DateTimeOffset.UtcNow
            };
            lock (gate)
            {
                ev.History.Add(record);
            }
            return record;
        }
    }
}
