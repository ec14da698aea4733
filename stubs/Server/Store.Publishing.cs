// The stand-in's publishing: alerts operators publish from their organization's templates (through the IWS REST API or
// the SDK listener), delivered as delivery tasks to the users of the lists they target, each alert's delivery summary
// counted from its delivery tasks and the replies its recipients sent, and the SDK listener's operator sessions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Stubs.Server
{
    // What an operator publishes: a template's content as the operator edited it, the distribution lists targeted and
    // blocked (common names), and the devices (common names) it goes to.
    public class PublishRequest
    {
        public AlertTemplateData Template { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public string Type { get; set; }
        public string Severity { get; set; }
        public List<string> ResponseOptions { get; set; } = new List<string>();
        public bool TargetAllUsers { get; set; }
        public List<string> TargetLists { get; set; } = new List<string>();
        public List<string> BlockLists { get; set; } = new List<string>();
        public List<string> Devices { get; set; } = new List<string>();
    }

    public class PublishedAlert
    {
        public string Auid { get; set; }
        public AlertMessage Alert { get; set; }
        public string TemplateCommonName { get; set; }
        public IwsAccount Publisher { get; set; }
        public List<User> Recipients { get; set; }
        public List<string> Devices { get; set; }
    }

    // Targeted: the users the alert was published to; Sent: its delivery tasks a device of the recipient fetched;
    // Responded: the recipients who chose a response (their last choice counts).
    public class DeliverySummary
    {
        public int Targeted { get; set; }
        public int Sent { get; set; }
        public int Responded { get; set; }
        public int NoResponse => Targeted - Responded;
        public List<ResponseTally> Responses { get; set; }
    }

    public class ResponseTally
    {
        public ResponseOptionData Option { get; set; }
        public List<User> Users { get; set; }
    }

    public class SdkSession
    {
        public string SessionId { get; set; }
        public IwsAccount Account { get; set; }
        public DateTimeOffset Expires { get; set; }
    }

    public partial class Store
    {
        public static readonly TimeSpan SdkSessionLifetime = TimeSpan.FromMinutes(30);

        private static readonly string[] Priorities = { "Low", "Informational", "Unknown", "Moderate", "Severe", "High" };
        private static readonly string[] Categories = { "CBRNE", "Env", "Fire", "Geo", "Health", "Infra", "Met", "Rescue", "Safety", "Security", "Transport", "Other" };

        private readonly List<PublishedAlert> publishedAlerts = new List<PublishedAlert>();
        private readonly Dictionary<string, SdkSession> sdkSessions = new Dictionary<string, SdkSession>();

        public IReadOnlyList<PublishedAlert> PublishedAlerts { get { lock (gate) return publishedAlerts.ToList(); } }

        public Organization FindOrganizationByVpsId(string vpsId)
        {
            return vpsId == null ? null : organizations.FirstOrDefault(o => o.Settings.VpsResource?.VpsId == vpsId.Trim());
        }

        public List<User> MembersOf(Organization org, DistributionListData list)
        {
            lock (gate)
            {
                return users.Where(u => u.OrgCode == org.Code
                                        && list.Members.Any(m => m == "*" || string.Equals(m?.Trim(), u.Email, StringComparison.OrdinalIgnoreCase)))
                            .ToList();
            }
        }

        // The alert reaches the users of the targeted lists (or all users) less those of the blocked lists, on their
        // phones when the app is among its devices. The lists and devices are the organization's (checked by the caller).
        public PublishedAlert Publish(Organization org, IwsAccount publisher, PublishRequest request)
        {
            var data = org.Publishing;
            var recipients = request.TargetAllUsers
                ? MembersOf(org, new DistributionListData { Members = { "*" } })
                : request.TargetLists.SelectMany(cn => MembersOf(org, data.DistributionLists.First(l => l.CommonName == cn))).Distinct().ToList();
            var blocked = request.BlockLists.SelectMany(cn => MembersOf(org, data.DistributionLists.First(l => l.CommonName == cn))).ToList();
            recipients = recipients.Except(blocked).ToList();

            var alert = AddAlert(new AlertMessage
            {
                OrgCode = org.Code,
                Title = request.Title,
                Body = request.Body ?? "",
                Url = request.Url,
                Publisher = publisher.DisplayName,
                SystemName = org.Name,
                Priority = Priorities.FirstOrDefault(p => string.Equals(p, request.Severity, StringComparison.OrdinalIgnoreCase)),
                Category = Categories.FirstOrDefault(c => string.Equals(c, request.Type, StringComparison.OrdinalIgnoreCase)),
                ResponseOptions = request.ResponseOptions.Select((text, i) => new ResponseOptionData { OptionId = i + 1, ResponseText = text }).ToList()
            });
            var published = new PublishedAlert
            {
                Auid = Guid.NewGuid().ToString(),
                Alert = alert,
                TemplateCommonName = request.Template.CommonName,
                Publisher = publisher,
                Recipients = recipients,
                Devices = request.Devices.ToList()
            };
            lock (gate)
            {
                publishedAlerts.Add(published);
            }
            if (data.Devices.Any(d => d.IsApp && request.Devices.Contains(d.CommonName)))
            {
                DeliverAlert(alert, recipients);
            }
            Console.WriteLine($"[publish] {publisher.Username} published \"{alert.Title}\" ({alert.AlertId}) to {recipients.Count} user(s) of {org.Code}");
            return published;
        }

        // By the alert's auid (REST API) or id (SDK listener).
        public PublishedAlert FindPublishedAlert(Organization org, string id)
        {
            lock (gate)
            {
                return publishedAlerts.FirstOrDefault(p => p.Alert.OrgCode == org.Code && (p.Auid == id || p.Alert.AlertId == id));
            }
        }

        public DeliverySummary Summarize(PublishedAlert published)
        {
            lock (gate)
            {
                var alert = published.Alert;
                var tasks = deliveryTasks.Where(t => t.Alert == alert).ToList();
                var choices = alert.Replies.Where(r => r.Status == TaskResponded)
                                   .GroupBy(r => r.UserId)
                                   .ToDictionary(g => g.Key, g => g.Last().OptionId);
                return new DeliverySummary
                {
                    Targeted = published.Recipients.Count,
                    Sent = tasks.Count(t => t.Status != TaskPending && t.Status != TaskFailed),
                    Responded = choices.Count,
                    Responses = alert.ResponseOptions.Select(option => new ResponseTally
                    {
                        Option = option,
                        Users = published.Recipients.Where(u => choices.TryGetValue(u.UserId, out var chosen) && chosen == option.OptionId).ToList()
                    }).ToList()
                };
            }
        }

        // SDK listener LOGIN: a new session of the account.
        public SdkSession StartSdkSession(IwsAccount account)
        {
            var session = new SdkSession { SessionId = NewKey(24), Account = account, Expires = DateTimeOffset.UtcNow + SdkSessionLifetime };
            lock (gate)
            {
                sdkSessions[session.SessionId] = session;
            }
            return session;
        }

        // The account of a live session; each use extends it.
        public IwsAccount FindSdkSession(string sessionId)
        {
            lock (gate)
            {
                if (sessionId == null || !sdkSessions.TryGetValue(sessionId, out var session) || session.Expires <= DateTimeOffset.UtcNow)
                {
                    return null;
                }
                session.Expires = DateTimeOffset.UtcNow + SdkSessionLifetime;
                return session.Account;
            }
        }

        // Ends the account's SDK sessions now, as their lifetime running out would.
        public void ExpireSdkSessions(string orgCode, string username)
        {
            lock (gate)
            {
                foreach (var session in sdkSessions.Values.Where(s => s.Account.OrgCode == orgCode
                                                                      && string.Equals(s.Account.Username, username, StringComparison.OrdinalIgnoreCase)))
                {
                    session.Expires = DateTimeOffset.UtcNow;
                }
            }
        }
    }
}
