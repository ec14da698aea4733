// The IWS API's personnel accountability calls, authorized by an IWS access token (Authorization: Bearer) of the
// organization in the path (its device list, orgs/{org}/devices, is in StandInServer.Publishing):
//   GET orgs/{org}/AccountEvents/{id}                             the event and its user statuses
//   GET orgs/{org}/AccountEvents/{id}/StatusSummary               the number of affected users, and of users per status
//   GET orgs/{org}/AccountEvents/{id}/EventUsers?eventUserStatusValue={status, empty: all}&offset={n}
//                                                                 the affected users, 50 a page, from offset n
//   GET orgs/{org}/AccountEvents/{id}/Users/{login}?UserProperties=DisplayName,{device},...
//                                                                 a user's properties asked for, status and history
//   PUT orgs/{org}/AccountEvents/{id}/EventUserStatus             [{LOGIN_ID, EventUserStatusValue, Comments}]: sets statuses
// The AccountEvents calls are for the event's accountability officers (signed in as IWS users) only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        public const int EventUsersPageSize = 50;

        private static void MapAccountability(WebApplication app)
        {
            var orgs = app.MapGroup(IwsApiPath + "/orgs/{org}").AddEndpointFilter(AuthorizeIws).AddEndpointFilter(MatchIwsLogin);

            orgs.MapGet("AccountEvents/{eventId}", (HttpContext context, string eventId, Store store) =>
            {
                var ev = OfficerEvent(context, store, eventId, out var error);
                if (ev == null)
                {
                    return error;
                }
                var publisher = store.FindIwsAccount(ev.OrgCode, ev.PublishedBy);
                return Results.Json(new AccountEventDetails
                {
                    Name = ev.Name,
                    Description = ev.Description,
                    EventStatus = ev.ResponderAlert.End > DateTimeOffset.UtcNow ? "Open" : "Closed",
                    PublishedBy = new LoginRef { LOGIN_ID = ev.PublishedBy, DISPLAYNAME = publisher?.DisplayName ?? ev.PublishedBy },
                    EventUserStatusValues = ev.StatusValues.OrderBy(s => s.SortOrder)
                        .Select(s => new StatusValueEntry { Name = s.Name, CommonName = s.CommonName, SortOrder = s.SortOrder }).ToList()
                });
            });

            orgs.MapGet("AccountEvents/{eventId}/StatusSummary", (HttpContext context, string eventId, Store store) =>
            {
                var ev = OfficerEvent(context, store, eventId, out var error);
                if (ev == null)
                {
                    return error;
                }
                var statuses = store.EventUsers(ev).Select(u => CurrentStatus(ev, u)).ToList();
                return Results.Json(new AccountEventSummary
                {
                    AffectedUsers = statuses.Count,
                    EventUserStatusSummary = ev.StatusValues.OrderBy(s => s.SortOrder)
                        .Select(s => new StatusCount { CommonName = s.CommonName, Users = statuses.Count(c => c == s.CommonName) }).ToList()
                });
            });

            orgs.MapGet("AccountEvents/{eventId}/EventUsers", (HttpContext context, string eventId, Store store) =>
            {
                var ev = OfficerEvent(context, store, eventId, out var error);
                if (ev == null)
                {
                    return error;
                }
                string status = context.Request.Query["eventUserStatusValue"];
                if (!string.IsNullOrEmpty(status) && FindStatus(ev, status) == null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1301", "eventUserStatusValue", $"[{status}] is not a status of this event.");
                }
                string offsetText = context.Request.Query["offset"];
                var offset = 0;
                if (!string.IsNullOrEmpty(offsetText) && (!int.TryParse(offsetText, NumberStyles.None, CultureInfo.InvariantCulture, out offset)))
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1302", "offset", $"[{offsetText}] is not an offset.");
                }
                var org = store.FindOrganizationByCode(ev.OrgCode);
                var matching = store.EventUsers(ev).Where(u => string.IsNullOrEmpty(status) || CurrentStatus(ev, u) == FindStatus(ev, status).CommonName).ToList();
                return Results.Json(new EventUserList
                {
                    TotalRecords = matching.Count,
                    Data = matching.Skip(offset).Take(EventUsersPageSize).Select(u => new EventUserEntry
                    {
                        LOGIN_ID = u.LoginId,
                        UserProperties = ListProperties(org, u),
                        EventUserStatus = StatusEntry(ev, u, u.History.LastOrDefault()),
                        EventUserStatusHistory = u.History.AsEnumerable().Reverse().Select(r => StatusEntry(ev, u, r)).ToList()
                    }).ToList()
                });
            });

            orgs.MapGet("AccountEvents/{eventId}/Users/{loginId}", (HttpContext context, string eventId, string loginId, Store store) =>
            {
                var ev = OfficerEvent(context, store, eventId, out var error);
                if (ev == null)
                {
                    return error;
                }
                var user = store.EventUsers(ev).FirstOrDefault(u => string.Equals(u.LoginId, loginId, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    return IwsFail(StatusCodes.Status404NotFound, "NOTFND1304", "LOGIN_ID", $"[{loginId}] is not a user of this event.");
                }
                var org = store.FindOrganizationByCode(ev.OrgCode);
                var properties = new Dictionary<string, string>();
                foreach (var name in ListParameter(context, "UserProperties"))
                {
                    var value = UserProperty(org, user, name);
                    if (value == null)
                    {
                        return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1303", "UserProperties", $"Unknown user property [{name}].");
                    }
                    properties[name] = value;
                }
                return Results.Json(new EventUserDetails
                {
                    UserProperties = properties,
                    EventUserStatus = StatusEntry(ev, user, user.History.LastOrDefault()),
                    EventUserStatusHistory = user.History.AsEnumerable().Reverse().Select(r => StatusEntry(ev, user, r)).ToList()
                });
            });

            orgs.MapPut("AccountEvents/{eventId}/EventUserStatus", async (HttpContext context, string eventId, Store store) =>
            {
                var ev = OfficerEvent(context, store, eventId, out var error);
                if (ev == null)
                {
                    return error;
                }
                var updates = await ReadBody<List<UserStatusUpdate>>(context);
                if (updates == null || updates.Count == 0 || updates.Any(u => u == null))
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVPAY1001", "", "The body is not a list of user statuses.");
                }
                if (ev.ResponderAlert.End <= DateTimeOffset.UtcNow)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1305", "", $"[{ev.Name}] is closed.");
                }
                var caller = CurrentIwsCaller(context);
                var affected = store.EventUsers(ev);
                foreach (var update in updates)
                {
                    var status = FindStatus(ev, update.EventUserStatusValue);
                    var user = affected.FirstOrDefault(u => string.Equals(u.LoginId, update.LOGIN_ID, StringComparison.OrdinalIgnoreCase));
                    update.SyncStatus = "Failed";
                    if (user == null)
                    {
                        update.SyncDetails = $"[{update.LOGIN_ID}] is not a user of this event.";
                    }
                    else if (status == null)
                    {
                        update.SyncDetails = $"[{update.EventUserStatusValue}] is not a status of this event.";
                    }
                    else
                    {
                        store.SetAccountabilityStatus(ev, user.LoginId, status.CommonName, update.Comments, caller);
                        update.SyncStatus = "Success";
                        Console.WriteLine($"[accountability] {caller.Username} set {user.LoginId} to {status.CommonName} in \"{ev.Name}\"");
                    }
                }
                return Results.Json(updates);
            });
        }

        // The event of the path, if the caller is one of its accountability officers.
        private static AccountabilityEvent OfficerEvent(HttpContext context, Store store, string eventId, out IResult error)
        {
            var ev = store.FindAccountabilityEvent(CurrentIwsCaller(context).OrgCode, eventId);
            error = null;
            if (ev == null)
            {
                error = IwsFail(StatusCodes.Status404NotFound, "NOTFND1300", "eventId", $"There is no accountability event [{eventId}].");
            }
            else if (!store.IsAccountabilityOfficer(ev, CurrentIwsCaller(context)))
            {
                error = IwsFail(StatusCodes.Status403Forbidden, "FORBID", "eventId", $"[{CurrentIwsCaller(context).Username}] is not an accountability officer of this event.");
                ev = null;
            }
            return ev;
        }

        private static EventStatusValue FindStatus(AccountabilityEvent ev, string commonName)
        {
            return ev.StatusValues.FirstOrDefault(s => string.Equals(s.CommonName, commonName, StringComparison.OrdinalIgnoreCase));
        }

        private static string CurrentStatus(AccountabilityEvent ev, EventUser user)
        {
            return user.History.LastOrDefault()?.Status ?? ev.InitialStatus;
        }

        // The user's status as a record sets it; null: nobody has set one yet.
        private static UserStatusEntry StatusEntry(AccountabilityEvent ev, EventUser user, StatusRecord record)
        {
            var status = FindStatus(ev, record?.Status ?? ev.InitialStatus);
            return new UserStatusEntry
            {
                Name = status?.Name,
                CommonName = status?.CommonName,
                Comments = record?.Comments ?? "",
                UpdatedOn = record?.Time.ToString("yyyy-MM-dd HH:mm:ss:ff 'GMT'zzz", CultureInfo.InvariantCulture),
                UpdatedBy = record == null ? null : new LoginRef { LOGIN_ID = record.UpdatedBy, DISPLAYNAME = record.UpdatedByName }
            };
        }

        // The properties of a user in the event's user list: names, and the values of the user's enabled devices by device name.
        private static Dictionary<string, string> ListProperties(Organization org, EventUser user)
        {
            var properties = new Dictionary<string, string>
            {
                { "FIRSTNAME", user.FirstName },
                { "LASTNAME", user.LastName },
                { "DISPLAYNAME", user.DisplayName }
            };
            foreach (var device in org.Publishing.Devices.Where(d => d.Status == "Enabled" && user.Devices.ContainsKey(d.CommonName)))
            {
                properties[device.Name] = user.Devices[device.CommonName];
            }
            return properties;
        }

        // A property asked for by name: DisplayName, FirstName, LastName or a device's common name ("" when the user has
        // no value for it); null when there is no such property.
        private static string UserProperty(Organization org, EventUser user, string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "DISPLAYNAME":
                    return user.DisplayName;
                case "FIRSTNAME":
                    return user.FirstName;
                case "LASTNAME":
                    return user.LastName;
            }
            if (!org.Publishing.Devices.Any(d => string.Equals(d.CommonName, name, StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            return user.Devices.FirstOrDefault(d => string.Equals(d.Key, name, StringComparison.OrdinalIgnoreCase)).Value ?? "";
        }
    }
}
