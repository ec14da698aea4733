// The IWS API's self-service calls, authorized by an IWS access token (Authorization: Bearer; the app sends its
// organization configuration's): the fields of the user's profile, the profile itself, and the user's subscriptions
// to other organizations' alerts. Errors come as the IWS API sends them: an HTTP status and {"Errors":[...]}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private const string SubscriptionDateFormat = "yyyy-MM-ddTHH:mm:ss";

        private static void MapSelfService(WebApplication app)
        {
            var selfService = app.MapGroup(IwsApiPath + "/SelfService/{org}").AddEndpointFilter(AuthorizeIws).AddEndpointFilter(MatchIwsLogin);

            selfService.MapGet("Attributes", (HttpContext context, Store store) =>
            {
                var wanted = ListParameter(context, "commonNames");
                var attributes = IwsOrganization(context, store).SelfService.Attributes;
                return Results.Json(attributes.Where(a => wanted.Count == 0 || wanted.Contains(a.CommonName)).ToList());
            });

            selfService.MapGet("Devices", (HttpContext context, Store store) =>
            {
                var groups = ListParameter(context, "deviceGroupCommonNames");
                var devices = IwsOrganization(context, store).SelfService.Devices;
                return Results.Json(devices.Where(d => groups.Count == 0 || groups.Contains(d.DeviceGroup?.CommonName)).ToList());
            });

            selfService.MapGet("{login}/Profile", (HttpContext context, Store store) =>
            {
                var caller = CurrentIwsCaller(context);
                var selfService = IwsOrganization(context, store).SelfService;
                var stored = store.Profile(caller, selfService);
                var profile = new Dictionary<string, string> { { "LOGIN_ID", caller.Username }, { "DISPLAYNAME", caller.DisplayName } };
                foreach (var attribute in selfService.Attributes)
                {
                    profile[attribute.CommonName] = stored.GetValueOrDefault(attribute.CommonName, "");
                }
                foreach (var field in ListParameter(context, "fields"))
                {
                    if (FindField(selfService, field) == null)
                    {
                        return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1281", field, $"Unknown field [{field}].");
                    }
                    profile[field] = stored.GetValueOrDefault(field, "");
                }
                return Results.Json(profile);
            });

            selfService.MapPut("{login}/Profile", async (HttpContext context, Store store) =>
            {
                var values = await ReadBody<Dictionary<string, string>>(context);
                if (values == null || values.Count == 0)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1281", "", "The body holds no profile fields.");
                }
                var caller = CurrentIwsCaller(context);
                var selfService = IwsOrganization(context, store).SelfService;
                var unknown = values.Keys.FirstOrDefault(key => FindField(selfService, key) == null);
                if (unknown != null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1281", unknown, $"Unknown field [{unknown}].");
                }
                var errors = values.Select(pair => CheckProfileValue(selfService, pair.Key, pair.Value)).Where(e => e != null).ToList();
                if (errors.Count > 0)
                {
                    return Results.Json(new IwsApiErrors { Errors = errors }, statusCode: StatusCodes.Status400BadRequest);
                }
                var profile = store.UpdateProfile(caller, selfService, values);
                Console.WriteLine($"[profile] {caller.Username} updated {string.Join(", ", values.Keys)}");
                profile["LOGIN_ID"] = caller.Username;
                profile["DISPLAYNAME"] = caller.DisplayName;
                return Results.Json(profile);
            });

            selfService.MapGet("OrgSubscriptions", (HttpContext context, Store store) =>
            {
                var org = IwsOrganization(context, store);
                if (org.SelfService.OrgSubscriptions.Count == 0)
                {
                    return SubscriptionsNotSupported(org);
                }
                return Results.Json(org.SelfService.OrgSubscriptions.Select(s => new OrgSubscription
                {
                    OrgCode = s.OrgCode,
                    OrganizationName = s.OrganizationName
                }).ToList());
            });

            selfService.MapGet("{login}/OrgSubscriptions", (HttpContext context, Store store) =>
            {
                var org = IwsOrganization(context, store);
                if (org.SelfService.OrgSubscriptions.Count == 0)
                {
                    return SubscriptionsNotSupported(org);
                }
                return Results.Json(store.Subscriptions(CurrentIwsCaller(context)).Select(s => new OrgSubscription
                {
                    OrgCode = s.OrgCode,
                    OrganizationName = s.OrganizationName,
                    StartDate = s.Start.ToString(SubscriptionDateFormat, CultureInfo.InvariantCulture),
                    EndDate = s.End?.ToString(SubscriptionDateFormat, CultureInfo.InvariantCulture)
                }).ToList());
            });

            selfService.MapPost("{login}/OrgSubscriptions/{subOrgCode}", async (HttpContext context, string subOrgCode, Store store) =>
            {
                var org = IwsOrganization(context, store);
                var available = org.SelfService.OrgSubscriptions
                    .FirstOrDefault(s => string.Equals(s.OrgCode, subOrgCode, StringComparison.OrdinalIgnoreCase));
                if (available == null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1290", "OrgCode", $"[{subOrgCode}] is not open for subscription.");
                }
                var body = await ReadBody<Dictionary<string, string>>(context);
                if (body == null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVPAY1001", "", "The body is not a JSON object.");
                }
                var caller = CurrentIwsCaller(context);
                var existing = store.Subscriptions(caller).FirstOrDefault(s => s.OrgCode == available.OrgCode);
                var subscription = new UserSubscription { OrgCode = available.OrgCode, OrganizationName = available.OrganizationName };

                if (!body.TryGetValue("StartDate", out var startText) || string.IsNullOrEmpty(startText))
                {
                    if (existing == null)
                    {
                        return IwsFail(StatusCodes.Status400BadRequest, "REQFLD1287", "StartDate", "A new subscription needs a start date.");
                    }
                    subscription.Start = existing.Start;
                }
                else if (TryParseDate(startText, out var start))
                {
                    subscription.Start = start;
                }
                else
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1285", "StartDate", $"[{startText}] is not a date.");
                }

                if (!body.TryGetValue("EndDate", out var endText))
                {
                    subscription.End = existing?.End;
                }
                else if (!string.IsNullOrEmpty(endText))
                {
                    if (!TryParseDate(endText, out var end))
                    {
                        return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1285", "EndDate", $"[{endText}] is not a date.");
                    }
                    subscription.End = end;
                }

                if (subscription.End < subscription.Start)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1286", "EndDate", "The end date is before the start date.");
                }
                if (existing != null && existing.Start.Date <= DateTime.Today && subscription.Start != existing.Start)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1288", "StartDate", "The subscription has started; its start date cannot change.");
                }
                if (existing == null && subscription.Start.Date < DateTime.Today)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1289", "StartDate", "A new subscription cannot start in the past.");
                }
                store.SaveSubscription(caller, subscription);
                Console.WriteLine($"[subscription] {caller.Username} -> {subscription.OrgCode} from {subscription.Start:d} to {(subscription.End.HasValue ? subscription.End.Value.ToString("d") : "no end")}");
                return Results.Ok();
            });

            selfService.MapDelete("{login}/OrgSubscriptions/{subOrgCode}", (HttpContext context, string subOrgCode, Store store) =>
            {
                var caller = CurrentIwsCaller(context);
                var removed = store.RemoveSubscription(caller, subOrgCode);
                if (removed == null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1283", "OrgCode", $"There is no subscription to [{subOrgCode}].");
                }
                Console.WriteLine($"[subscription] {caller.Username} unsubscribed from {removed.OrgCode}");
                return Results.Json(new Dictionary<string, string>
                {
                    { "OrgCode", removed.OrgCode },
                    { "OrganizationName", removed.OrganizationName },
                    { "StartDate", removed.Start.ToString(SubscriptionDateFormat, CultureInfo.InvariantCulture) },
                    { "EndDate", removed.End?.ToString(SubscriptionDateFormat, CultureInfo.InvariantCulture) ?? "" }
                });
            });
        }

        // The field a profile key names: an attribute by its common name, a device by "Device:" and its common name.
        private static object FindField(SelfServiceData selfService, string key)
        {
            if (key.StartsWith("Device:", StringComparison.Ordinal))
            {
                return selfService.Devices.FirstOrDefault(d => d.CommonName == key.Substring("Device:".Length));
            }
            return selfService.Attributes.FirstOrDefault(a => a.CommonName == key);
        }

        private static IwsApiError CheckProfileValue(SelfServiceData selfService, string key, string value)
        {
            value = (value ?? "").Trim();
            var field = FindField(selfService, key);
            var attribute = field as SelfServiceAttribute;
            var device = field as SelfServiceDevice;
            var name = attribute?.Name ?? device.Name;
            IwsApiError Error(string message) => new IwsApiError { Code = "INVVAL1282", Field = key, Message = $"[{name}] {message}" };

            if (attribute?.IsReadOnly ?? device.IsReadOnly)
            {
                return Error("cannot be changed.");
            }
            if (value.Length == 0)
            {
                return (attribute?.IsMandatory ?? device.Required) ? Error("is required.") : null;
            }
            if (attribute != null)
            {
                if (int.TryParse(attribute.MinValue, out var min) && value.Length < min)
                {
                    return Error($"needs at least {min} characters.");
                }
                if (int.TryParse(attribute.MaxValue, out var max) && value.Length > max)
                {
                    return Error($"takes at most {max} characters.");
                }
                return null;
            }
            if (device.DeviceGroup?.CommonName == "EMAIL")
            {
                return Regex.IsMatch(value, @"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$") ? null : Error("is not an e-mail address.");
            }
            return Regex.IsMatch(value, @"^\+?[0-9][0-9 ().-]*(x[0-9]+)?$") ? null : Error("is not a phone number.");
        }

        private static IResult SubscriptionsNotSupported(Organization org)
        {
            return IwsFail(StatusCodes.Status400BadRequest, "NOTSUP1276", "", $"[{org.Name}] does not offer subscriptions to other organizations.");
        }

        private static bool TryParseDate(string text, out DateTime date)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        // After AuthorizeIws: the caller acts in the organization of the path, under its own login name where the path names one.
        private static async ValueTask<object> MatchIwsLogin(EndpointFilterInvocationContext invocation, EndpointFilterDelegate next)
        {
            var context = invocation.HttpContext;
            var caller = CurrentIwsCaller(context);
            if (!string.Equals(context.GetRouteValue("org") as string, caller.OrgCode, StringComparison.OrdinalIgnoreCase))
            {
                return IwsFail(StatusCodes.Status403Forbidden, "FORBID", "org", "The access token is not for this organization.");
            }
            var login = context.GetRouteValue("login") as string;
            if (login != null && !string.Equals(login, caller.Username, StringComparison.OrdinalIgnoreCase))
            {
                return IwsFail(StatusCodes.Status403Forbidden, "FORBID", "login", "The access token is not for this user.");
            }
            return await next(invocation);
        }

        private static Organization IwsOrganization(HttpContext context, Store store)
        {
            return store.FindOrganizationByCode(CurrentIwsCaller(context).OrgCode);
        }

        // A comma-separated query parameter (sent URL-encoded), or its repeated values.
        private static HashSet<string> ListParameter(HttpContext context, string name)
        {
            return new HashSet<string>(context.Request.Query[name].SelectMany(v => v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)));
        }

        private static IResult IwsFail(int httpStatus, string code, string field, string message)
        {
            return Results.Json(new IwsApiErrors { Errors = { new IwsApiError { Code = code, Field = field, Message = message } } }, statusCode: httpStatus);
        }
    }
}
