// The IWS API's collaboration calls (secure chat), authorized like self-service (the app sends its organization
// configuration's IWS access token): the user's SCS identity, the organization's KMS key and the system settings the chat
// page needs. They answer where the organization's "Collaboration" is set up in data.json.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private static void MapCollaboration(WebApplication app)
        {
            var collaboration = app.MapGroup(IwsApiPath + "/orgs/{org}/collaboration").AddEndpointFilter(AuthorizeIws).AddEndpointFilter(MatchIwsLogin);

            collaboration.MapGet("GetSCSUserId", (HttpContext context, Store store) =>
            {
                var caller = CurrentIwsCaller(context);
                if (IwsOrganization(context, store).Collaboration == null)
                {
                    return CollaborationNotSetUp();
                }
                return Results.Json(new ScsUserIdResult { ScsUserId = "scs-" + caller.OrgCode.ToLowerInvariant() + "-" + caller.Username.ToLowerInvariant(), HasCollaborationManagerRole = caller.Account != null });
            });

            collaboration.MapGet("GetKmsKey", (HttpContext context, Store store) =>
            {
                var org = IwsOrganization(context, store);
                if (org.Collaboration == null)
                {
                    return CollaborationNotSetUp();
                }
                return Results.Json(new KmsKeyResult { ScsKmsKey = store.Sign("kms|" + org.Code), HasCollaborationManagerRole = CurrentIwsCaller(context).Account != null });
            });

            collaboration.MapGet("GetSystemConfigs", (HttpContext context, Store store) =>
            {
                var settings = IwsOrganization(context, store).Collaboration;
                if (settings == null)
                {
                    return CollaborationNotSetUp();
                }
                var all = new Dictionary<string, object>
                {
                    { "DOMAIN_ID", settings.DomainId },
                    { "ENDED_COLLABORATION_SHOW_DAYS", settings.EndedCollaborationShowDays },
                    { "IS_SCS_PRODUCTION", settings.IsScsProduction },
                    { "SCS_DISCOVERY_URL", BaseUrl(context.Request) + "/scs/discovery" }
                };
                var wanted = ListParameter(context, "paramName");
                var configs = new Dictionary<string, object>();
                foreach (var name in wanted.Count == 0 ? all.Keys.ToList() : wanted.ToList())
                {
                    if (!all.TryGetValue(name, out var value))
                    {
                        return IwsFail(StatusCodes.Status400BadRequest, "INVVAL1107", "paramName", $"Unknown system setting [{name}].");
                    }
                    configs[name] = value;
                }
                return Results.Json(configs);
            });
        }

        private static IResult CollaborationNotSetUp()
        {
            return IwsFail(StatusCodes.Status403Forbidden, "NOTSUP1276", "", "Collaboration is not set up for this organization.");
        }
    }
}
