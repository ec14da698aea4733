// The IWS SDK listener of older IWS servers: POST sdk/listener/listen.asp with the form field data=<request vpsId="…">
// <validation><sessionId>|<accessToken></validation><payload action="…" subAction="">…</payload></request>; the answer is
// <response><payload><ok><responsePayload>…</responsePayload></ok></payload></response> or <response><error><id/>
// <description/><moreData/></error></response>. Actions: LOGIN (user name and password of an IWS account: a session),
// GET-SCENARIOS, GET-SCENARIO, GET-DISTRIBUTION-LISTS, GET-DISTRIBUTION-LIST-HIERARCHY, GET-DEVICES, PUBLISH-SCENARIO,
// GET-DELIVERY-SUMMARY and GET-RESPONSE-DETAIL, in the operator's session or with a sign-in token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private const string DistributionListsFolder = "Dist Lists";

        private static void MapSdkListener(WebApplication app)
        {
            app.MapPost("sdk/listener/listen.asp", async (HttpContext context, Store store) =>
            {
                if (!context.Request.HasFormContentType)
                {
                    return SdkError(1, "Invalid request", "The request is a form with the field data.");
                }
                XElement request;
                try
                {
                    request = XElement.Parse((await context.Request.ReadFormAsync())["data"].ToString());
                }
                catch (XmlException e)
                {
                    return SdkError(1, "Invalid request", "The data field is not XML: " + e.Message);
                }
                var payload = request.Element("payload");
                var action = (string)payload?.Attribute("action");
                var org = store.FindOrganizationByVpsId((string)request.Attribute("vpsId"));
                if (org == null)
                {
                    return SdkError(2, "Invalid organization", "No organization has the vpsId of the request.");
                }
                if (action == "LOGIN")
                {
                    var username = (string)payload.Element("username");
                    var account = store.FindIwsAccount(org.Code, username);
                    if (account == null)
                    {
                        return SdkError(3, "Login failed: UsernameInvalid", $"{username} is not a user of {org.Name}.");
                    }
                    if (string.IsNullOrEmpty(account.Password) || account.Password != (string)payload.Element("password"))
                    {
                        return SdkError(4, "Login failed: PasswordInvalid", "Wrong password.");
                    }
                    Console.WriteLine($"[sdk] {account.Username} logged in to {org.Code}");
                    return SdkOk(new XElement("sessionId", store.StartSdkSession(account).SessionId));
                }

                var validation = request.Element("validation");
                var sessionId = (string)validation?.Element("sessionId");
                var accessToken = (string)validation?.Element("accessToken");
                IwsAccount caller;
                if (!string.IsNullOrEmpty(accessToken))
                {
                    var iwsCaller = store.FindIwsCaller(accessToken);
                    if (iwsCaller == null)
                    {
                        return SdkError(5, "The auth token is invalid", "The access token is unknown or has expired.");
                    }
                    caller = iwsCaller.Account;
                }
                else
                {
                    caller = store.FindSdkSession(sessionId);
                    if (caller == null)
                    {
                        return SdkError(6, "Session expired", "Log in again.");
                    }
                }
                if (caller == null || caller.OrgCode != org.Code)
                {
                    return SdkError(7, "The user has invalid permissions", "Only the organization's operators publish alerts and see their reports.");
                }
                var data = org.Publishing;

                switch (action)
                {
                    case "GET-SCENARIOS":
                        var mobileOnly = (string)payload.Element("scenarios")?.Element("availableForMobile") == "Y";
                        return SdkOk(new XElement("scenarios", data.Templates.Where(t => !mobileOnly || t.AvailableForMobile).Select(ToSdkScenarioSummary)));

                    case "GET-SCENARIO":
                        var template = FindTemplate(org, null, (string)payload.Element("scenario")?.Element("id"));
                        if (template == null)
                        {
                            return SdkError(8, "Invalid scenario", "No scenario with this id.");
                        }
                        return SdkOk(new XElement("scenarioResponse",
                            ToSdkScenarioSummary(template),
                            new XElement("alertData",
                                new XElement("header", template.Title),
                                new XElement("body", template.Body),
                                new XElement("type", template.Type),
                                new XElement("severity", template.Severity),
                                new XElement("url", template.Url),
                                new XElement("responseOptions", template.ResponseOptions.Select(r => new XElement("responseOption", new XElement("responseText", r)))),
                                new XElement("deliverySettings", TemplateDevices(org, template).Select(d => new XElement("device",
                                    new XAttribute("commonname", d.CommonName), new XAttribute("deliveryPriority", "1"))))),
                            new XElement("userData", new XAttribute("mode", "Partial"),
                                data.DistributionLists.Where(l => template.TargetLists.Contains(l.CommonName)).Select(l => new XElement("distributionList",
                                    new XAttribute("commonname", l.CommonName), new XAttribute("name", l.Name),
                                    new XAttribute("isBlocked", "N"), new XAttribute("type", l.Type))))));

                    case "GET-DISTRIBUTION-LISTS":
                        return SdkOk(new XElement("distributionLists", data.DistributionLists.Select(l => new XElement("list",
                            new XElement("id", l.Id), new XElement("name", l.Name), new XElement("commonName", l.CommonName), new XElement("type", l.Type)))));

                    case "GET-DISTRIBUTION-LIST-HIERARCHY":
                        return SdkOk(new XElement("hierarchy",
                            new XElement("node", new XAttribute("type", "TREE"), new XAttribute("commonname", DistributionListsFolder),
                                new XAttribute("path", "/" + DistributionListsFolder),
                                data.DistributionLists.Select(l => new XElement("node", new XAttribute("type", "LIST"), new XAttribute("commonname", l.CommonName),
                                    new XAttribute("path", "/" + DistributionListsFolder + "/" + l.Name))))));

                    case "GET-DEVICES":
                        return SdkOk(new XElement("devices", data.Devices.Where(d => d.Status == "Enabled").Select(d => new XElement("device",
                            new XElement("deviceGroupName", d.DeviceGroup?.Name), new XElement("deviceGroupCommonName", d.DeviceGroup?.CommonName),
                            new XElement("deviceName", d.Name), new XElement("deviceCommonName", d.CommonName), new XElement("type", d.Type)))));

                    case "PUBLISH-SCENARIO":
                        var published = FindTemplate(org, null, (string)payload.Element("scenario")?.Element("id"));
                        var alertData = payload.Element("alertData");
                        var lists = payload.Element("userData")?.Elements("distributionList").ToList() ?? new List<XElement>();
                        var responses = alertData?.Element("responseOptions");
                        var publishRequest = new PublishRequest
                        {
                            Template = published,
                            Title = (string)alertData?.Element("header"),
                            Body = (string)alertData?.Element("body"),
                            Url = (string)alertData?.Element("url") ?? published?.Url,
                            Type = (string)alertData?.Element("type"),
                            Severity = (string)alertData?.Element("severity"),
                            // Without response options the template's stand.
                            ResponseOptions = responses == null ? published?.ResponseOptions.ToList() ?? new List<string>()
                                : responses.Elements("responseOption").Select(r => (string)r.Element("responseText")).ToList(),
                            TargetLists = lists.Where(l => (string)l.Attribute("isBlocked") == "N").Select(l => (string)l.Attribute("commonname")).ToList(),
                            BlockLists = lists.Where(l => (string)l.Attribute("isBlocked") == "Y").Select(l => (string)l.Attribute("commonname")).ToList(),
                            Devices = alertData?.Element("deliverySettings")?.Elements("device").Select(d => (string)d.Attribute("commonname")).ToList() ?? new List<string>()
                        };
                        var refusal = CheckPublishRequest(org, publishRequest);
                        if (refusal != null)
                        {
                            return SdkError(9, refusal.SdkDescription, refusal.Message);
                        }
                        var alert = store.Publish(org, caller, publishRequest);
                        return SdkOk(new XElement("alert", new XElement("id", alert.Alert.AlertId), new XElement("auid", alert.Auid)));

                    case "GET-DELIVERY-SUMMARY":
                        var tracked = store.FindPublishedAlert(org, (string)payload.Element("alertId"));
                        if (tracked == null)
                        {
                            return SdkError(10, "Invalid alert", "No alert with this id.");
                        }
                        var summary = store.Summarize(tracked);
                        return SdkOk(new XElement("alerts", new XElement("alert",
                            new XElement("trackingSummary",
                                new XElement("responses", summary.Responses.Select((r, i) => new XElement("response", new XAttribute("index", i), r.Users.Count))),
                                new XElement("targeted", summary.Targeted),
                                new XElement("sent", summary.Sent),
                                new XElement("ack", summary.Responded),
                                new XElement("noResponse", summary.NoResponse)),
                            new XElement("responseOptions", summary.Responses.Select(r => new XElement("responseOption", new XElement("responseText", r.Option.ResponseText)))))));

                    case "GET-RESPONSE-DETAIL":
                        var detailed = store.FindPublishedAlert(org, (string)payload.Element("alertId"));
                        var tallies = detailed == null ? null : store.Summarize(detailed).Responses;
                        // The response by its index in the delivery summary.
                        if (tallies == null || !int.TryParse((string)payload.Element("responseId"), out var index) || index < 0 || index >= tallies.Count)
                        {
                            return SdkError(11, "Invalid alert response", "No alert with this id or no response with this index.");
                        }
                        var fields = ((string)payload.Element("fields") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        return SdkOk(new XElement("response", tallies[index].Option.ResponseText),
                                     new XElement("count", tallies[index].Users.Count),
                                     new XElement("users", tallies[index].Users.Select(u => new XElement("user",
                                         ResponderFields(store, org, u, fields).Select(f => new XElement("property", new XAttribute("name", f.Key), f.Value))))));

                    default:
                        return SdkError(12, "Invalid request", $"Unknown action [{action}].");
                }
            });
        }

        private static XElement ToSdkScenarioSummary(AlertTemplateData template)
        {
            return new XElement("scenario",
                new XElement("id", template.Id),
                new XElement("name", template.Name),
                new XElement("alertTitle", template.Title),
                new XElement("commonName", template.CommonName),
                new XElement("description", template.Description));
        }

        private static IResult SdkOk(params object[] responsePayload)
        {
            return SdkXml(new XElement("response", new XElement("payload", new XElement("ok", new XElement("responsePayload", responsePayload)))));
        }

        private static IResult SdkError(int id, string description, string moreData)
        {
            return SdkXml(new XElement("response", new XElement("error", new XElement("id", id), new XElement("description", description), new XElement("moreData", moreData))));
        }

        private static IResult SdkXml(XElement response)
        {
            return Results.Text(response.ToString(SaveOptions.DisableFormatting), "text/xml", Encoding.UTF8);
        }
    }
}
