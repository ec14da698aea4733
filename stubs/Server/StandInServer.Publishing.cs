// Publishing and alert reporting for operators, through the IWS REST API (operator sign-in token, JSON) and, for older
// IWS servers, through the SDK listener (StandInServer.SdkListener):
//   GET  orgs/{org}/alerttemplates?AvailableForMobile=True    the templates: {"Data":[template…]}
//   GET  orgs/{org}/alerttemplates/{commonName}               one template: content, targeted lists and devices
//   GET  orgs/{org}/lists?context=publish                     the distribution lists
//   GET  orgs/{org}/devices                                   the devices (personal and mass)
//   GET  orgs/{org}/alert/Severity, orgs/{org}/alert/Types    the severities and types
//   POST orgs/{org}/alerts                                    publishes: delivery tasks for the targeted users; {Id, Auid}
//   GET  orgs/{org}/alerts/{auid}/reports/alertsummary        the counts, from the delivery tasks and the replies
//   GET  orgs/{org}/alerts/{auid}/report/alertresponsedetail  the users who gave one response, with the fields asked for
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private const string MassDevice = "mass";
        private const string PersonalDevice = "personal";

        // Why a publish request is refused: the REST API's error code and field, and the SDK listener's description.
        private class PublishRefusal
        {
            public string Code;
            public string Field;
            public string Message;
            public string SdkDescription;
        }

        private static void MapPublishing(WebApplication app)
        {
            var orgs = app.MapGroup(IwsApiPath + "/orgs/{org}").AddEndpointFilter(AuthorizeIws).AddEndpointFilter(MatchIwsLogin)
                          .AddEndpointFilter(RequireOperator);

            orgs.MapGet("alerttemplates", (HttpContext context, Store store, bool? availableForMobile) =>
            {
                var org = IwsOrganization(context, store);
                var templates = org.Publishing.Templates.Where(t => availableForMobile != true || t.AvailableForMobile);
                return Results.Json(new TemplateList { Data = templates.Select(t => ToTemplateContent(org, t)).ToList() });
            });

            orgs.MapGet("alerttemplates/{commonName}", (HttpContext context, string commonName, Store store) =>
            {
                var org = IwsOrganization(context, store);
                var template = FindTemplate(org, commonName, null);
                if (template == null)
                {
                    return IwsFail(StatusCodes.Status404NotFound, "INVVAL1159", "commonName", $"No alert template [{commonName}].");
                }
                return Results.Json(ToTemplateContent(org, template));
            });

            orgs.MapGet("lists", (HttpContext context, Store store) =>
            {
                return Results.Json(IwsOrganization(context, store).Publishing.DistributionLists
                    .Select(l => new { l.Id, l.Name, l.CommonName, l.Type }));
            });

            orgs.MapGet("devices", (HttpContext context, Store store) =>
            {
                return Results.Json(IwsOrganization(context, store).Publishing.Devices
                    .Select(d => new { d.Name, d.CommonName, d.Status, d.DeviceGroup, d.Type }));
            });

            orgs.MapGet("alert/Severity", (HttpContext context, Store store) => Results.Json(IwsOrganization(context, store).Publishing.Severities));

            orgs.MapGet("alert/Types", (HttpContext context, Store store) => Results.Json(IwsOrganization(context, store).Publishing.Types));

            orgs.MapPost("alerts", async (HttpContext context, Store store) =>
            {
                var org = IwsOrganization(context, store);
                var body = await ReadBody<TemplateContent>(context);
                if (body?.Content == null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "REQFLD1001", "Content", "The body holds no alert content.");
                }
                var template = FindTemplate(org, body.TemplateCommonName, null);
                var targetUsers = body.TargetUsers ?? new TargetUsersContent();
                var request = new PublishRequest
                {
                    Template = template,
                    Title = body.Content.Title,
                    Body = body.Content.Body,
                    Url = body.Content.InfoLink ?? template?.Url,
                    Type = body.Content.Type,
                    Severity = body.Content.Severity,
                    ResponseOptions = (body.Content.ResponseOptions ?? new List<ResponseOptionContent>()).Select(r => r.ResponseText).ToList(),
                    TargetAllUsers = targetUsers.TargetAllUsers,
                    TargetLists = (targetUsers.TargetGroups ?? new List<TargetGroupContent>()).Select(g => g.CommonName).ToList(),
                    BlockLists = (targetUsers.BlockGroups ?? new List<TargetGroupContent>()).Select(g => g.CommonName).ToList(),
                    // The personal devices the operator chose, and the mass devices of the template.
                    Devices = (targetUsers.PersonalDevices?.Devices ?? new List<PersonalDeviceContent>()).Select(d => d.DeviceCommonName)
                        .Concat(TemplateDevices(org, template).Where(d => d.Type == MassDevice).Select(d => d.CommonName)).ToList()
                };
                var refusal = CheckPublishRequest(org, request);
                if (refusal != null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, refusal.Code, refusal.Field, refusal.Message);
                }
                var published = store.Publish(org, CurrentIwsCaller(context).Account, request);
                return Results.Json(new PublishedAlertResult { Id = published.Alert.AlertId, Auid = published.Auid });
            });

            orgs.MapGet("alerts/{auid}/reports/alertsummary", (HttpContext context, string auid, Store store) =>
            {
                var published = store.FindPublishedAlert(IwsOrganization(context, store), auid);
                if (published == null)
                {
                    return IwsFail(StatusCodes.Status404NotFound, "INVVAL1001", "auid", $"No alert [{auid}].");
                }
                var summary = store.Summarize(published);
                return Results.Json(new AlertSummaryResult
                {
                    Auid = published.Auid,
                    AlertStatus = published.Alert.End > DateTimeOffset.UtcNow ? "Live" : "Ended",
                    Recipient = new List<RecipientSummary>
                    {
                        new RecipientSummary
                        {
                            RecipientType = "USER",
                            Targeted = summary.Targeted,
                            Sent = summary.Sent,
                            Responded = summary.Responded,
                            NoResponse = summary.NoResponse,
                            Responses = summary.Responses.Select(r => new ResponseSummary
                            {
                                Id = r.Option.OptionId.ToString(),
                                Response = r.Option.ResponseText,
                                Count = r.Users.Count
                            }).ToList()
                        }
                    }
                });
            });

            orgs.MapGet("alerts/{auid}/report/alertresponsedetail", (HttpContext context, string auid, string details, Store store) =>
            {
                var org = IwsOrganization(context, store);
                var published = store.FindPublishedAlert(org, auid);
                if (published == null)
                {
                    return IwsFail(StatusCodes.Status404NotFound, "INVVAL1001", "auid", $"No alert [{auid}].");
                }
                var tally = store.Summarize(published).Responses.FirstOrDefault(r => r.Option.OptionId.ToString() == details);
                if (tally == null)
                {
                    return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1002", "Details", $"The alert has no response [{details}].");
                }
                var fields = ListParameter(context, "Fields");
                return Results.Json(new Dictionary<string, object>
                {
                    ["ResponseDetails"] = new Dictionary<string, object>
                    {
                        ["Responses"] = new Dictionary<string, object>
                        {
                            ["Response"] = tally.Option.ResponseText,
                            ["Count"] = tally.Users.Count,
                            ["Users"] = tally.Users.Select(u => ResponderFields(store, org, u, fields)).ToList()
                        }
                    }
                });
            });

            MapSdkListener(app);
        }

        // After MatchIwsLogin: publishing and reports are for the organization's operators.
        private static async ValueTask<object> RequireOperator(EndpointFilterInvocationContext invocation, EndpointFilterDelegate next)
        {
            if (CurrentIwsCaller(invocation.HttpContext).Account == null)
            {
                return IwsFail(StatusCodes.Status403Forbidden, "FORBID", "", "Only the organization's operators publish alerts and see their reports.");
            }
            return await next(invocation);
        }

        // A responder's login, display name and the asked-for device fields from the responder's profile.
        private static Dictionary<string, string> ResponderFields(Store store, Organization org, User user, IEnumerable<string> fields)
        {
            var profile = store.Profile(new IwsCaller { OrgCode = org.Code, Username = user.Email, DisplayName = user.DisplayName, User = user }, org.SelfService);
            var values = new Dictionary<string, string> { ["LOGIN_ID"] = user.Email };
            foreach (var field in fields)
            {
                values[field] = field.Equals("DisplayName", StringComparison.OrdinalIgnoreCase) ? user.DisplayName
                    : profile.TryGetValue("Device:" + field, out var value) ? value : "";
            }
            return values;
        }

        // By the REST API's common name or the SDK's id.
        private static AlertTemplateData FindTemplate(Organization org, string commonName, string id)
        {
            return org.Publishing.Templates.FirstOrDefault(t => (commonName != null && string.Equals(t.CommonName, commonName, StringComparison.OrdinalIgnoreCase))
                                                                || (id != null && t.Id == id));
        }

        private static List<OrgDevice> TemplateDevices(Organization org, AlertTemplateData template)
        {
            return template == null ? new List<OrgDevice>()
                : org.Publishing.Devices.Where(d => template.Devices.Contains(d.CommonName)).ToList();
        }

        private static TemplateContent ToTemplateContent(Organization org, AlertTemplateData template)
        {
            var devices = TemplateDevices(org, template);
            return new TemplateContent
            {
                Name = template.Name,
                CommonName = template.CommonName,
                Description = template.Description,
                TargetUsers = new TargetUsersContent
                {
                    PersonalDevices = new PersonalDevicesContent
                    {
                        Devices = devices.Where(d => d.Type == PersonalDevice)
                                         .Select(d => new PersonalDeviceContent { DeviceCommonName = d.CommonName, Options = new List<DeviceOption>() }).ToList()
                    },
                    TargetGroups = org.Publishing.DistributionLists.Where(l => template.TargetLists.Contains(l.CommonName))
                                      .Select(l => new TargetGroupContent { CommonName = l.CommonName, Type = l.Type }).ToList(),
                    BlockGroups = new List<TargetGroupContent>()
                },
                Content = new AlertContent
                {
                    Title = template.Title,
                    Body = template.Body,
                    InfoLink = template.Url,
                    ResponseOptions = template.ResponseOptions.Select(r => new ResponseOptionContent { ResponseText = r }).ToList(),
                    Type = template.Type,
                    Severity = template.Severity
                },
                TargetMassDevices = new MassDevicesContent
                {
                    DeviceGroupOptions = devices.Where(d => d.Type == MassDevice)
                                                .Select(d => new MassDeviceContent { DeviceGroupCommonName = d.DeviceGroup?.CommonName, DeviceCommonName = d.CommonName, Type = d.Type })
                                                .ToList()
                }
            };
        }

        // Null when the request can be published: a template of the organization, a title, targets, and lists and
        // devices the organization has.
        private static PublishRefusal CheckPublishRequest(Organization org, PublishRequest request)
        {
            var data = org.Publishing;
            if (request.Template == null)
            {
                return new PublishRefusal { Code = "INVVAL1159", Field = "TemplateCommonName", Message = "No such alert template.", SdkDescription = "Invalid scenario" };
            }
            if (string.IsNullOrWhiteSpace(request.Title))
            {
                return new PublishRefusal { Code = "REQFLD1001", Field = "Title", Message = "The alert has no title.", SdkDescription = "Invalid alert: no header" };
            }
            var unknownTarget = request.TargetLists.FirstOrDefault(cn => data.DistributionLists.All(l => l.CommonName != cn));
            if (unknownTarget != null || (!request.TargetAllUsers && request.TargetLists.Count == 0))
            {
                return new PublishRefusal { Code = "INVVAL1108", Field = "TargetGroups", Message = $"Invalid target group [{unknownTarget}].", SdkDescription = "Invalid distribution list" };
            }
            var unknownBlocked = request.BlockLists.FirstOrDefault(cn => data.DistributionLists.All(l => l.CommonName != cn));
            if (unknownBlocked != null)
            {
                return new PublishRefusal { Code = "INVVAL1107", Field = "BlockGroups", Message = $"Invalid blocked group [{unknownBlocked}].", SdkDescription = "Invalid distribution list" };
            }
            var unknownDevice = request.Devices.FirstOrDefault(cn => data.Devices.All(d => d.CommonName != cn || d.Status != "Enabled"));
            if (unknownDevice != null)
            {
                return new PublishRefusal { Code = "INVVAL1154", Field = "PersonalDevices", Message = $"Invalid device [{unknownDevice}].", SdkDescription = "Invalid device" };
            }
            return null;
        }
    }
}
