// What an administrator does in the IWS console, over plain HTTP (no authentication; 127.0.0.1 only): edit an
// organization's settings, end an alert, schedule location tracking. Each answers what it changed.
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private static void MapConsole(RouteGroupBuilder console)
        {
            // The body is merged into the organization's Settings (as data.json writes them), e.g.
            // {"OtherSettings":{"Auth":"CAC"}}; answers the settings as they now are.
            console.MapPost("organizations/{code}/settings", async (HttpContext context, string code, Store store, IOptions<Microsoft.AspNetCore.Http.Json.JsonOptions> json) =>
            {
                var edit = await ReadBody<JsonObject>(context);
                if (store.FindOrganizationByCode(code) == null || edit == null)
                {
                    return Fail("NotFound", "No organization " + code + ", or no settings in the body.", StatusCodes.Status404NotFound);
                }
                var options = json.Value.SerializerOptions;
                RemoteSettings settings = null;
                store.ChangeOrganization(code, org =>
                {
                    var merged = JsonNode.Parse(JsonSerializer.Serialize(org.Settings, options), new JsonNodeOptions { PropertyNameCaseInsensitive = true });
                    Merge(merged.AsObject(), edit);
                    settings = org.Settings = merged.Deserialize<RemoteSettings>(options);
                });
                return Ok(settings);
            });

            console.MapPost("alerts/{alertId}/archive", (string alertId, Store store) =>
            {
                var alert = store.Alerts.FirstOrDefault(a => a.AlertId == alertId);
                if (alert == null)
                {
                    return Fail("NotFound", "No alert " + alertId, StatusCodes.Status404NotFound);
                }
                store.ArchiveAlert(alert);
                return Ok(new { alert.AlertId, alert.Title, Status = Store.TaskArchived });
            });

            // scheduleEvent: start, update or delete; the body is the schedule; it goes to every user of the organization.
            console.MapPost("organizations/{code}/locationtracking/{scheduleEvent}", async (HttpContext context, string code, string scheduleEvent, Store store) =>
            {
                var schedule = await ReadBody<LocationTrackingSchedule>(context);
                var org = store.FindOrganizationByCode(code);
                if (org == null || schedule == null)
                {
                    return Fail("NotFound", "No organization " + code + ", or no schedule in the body.", StatusCodes.Status404NotFound);
                }
                var alert = store.SendLocationTrackingSchedule(scheduleEvent, schedule, store.Users.Where(u => u.OrgCode == org.Code));
                return Ok(new { alert.AlertId, alert.Title, alert.Body });
            });
        }

        private static void Merge(JsonObject target, JsonObject edit)
        {
            foreach (var (name, value) in edit.ToList())
            {
                if (value is JsonObject inner && target[name] is JsonObject existing)
                {
                    Merge(existing, inner);
                }
                else
                {
                    target[name] = value?.DeepClone();
                }
            }
        }
    }
}
