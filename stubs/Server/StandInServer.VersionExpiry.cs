// The PSS's app version check: every api request from an app version that data.json names in "AppVersions" is
// answered with ApplicationWillExpire, or ApplicationExpired once the day has come, and the day (yyyy-MM-dd) as the
// status message, in place of the request's own answer.
using System;
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private const string AppProduct = "GarvaRel/";

        private static void UseVersionExpiry(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                var expiry = context.Request.Path.StartsWithSegments("/api")
                    ? context.RequestServices.GetRequiredService<Store>().FindVersionExpiry(AppVersion(context.Request))
                    : null;
                if (expiry == null)
                {
                    await next();
                    return;
                }
                var status = expiry.Value <= DateTime.UtcNow ? "ApplicationExpired" : "ApplicationWillExpire";
                await context.Response.WriteAsJsonAsync(MakeEnvelope(status, expiry.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
            });
        }

        // The app sends "GarvaRel/<version and build>" as its User-Agent.
        private static string AppVersion(HttpRequest request)
        {
            foreach (var product in request.Headers.UserAgent.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (product.StartsWith(AppProduct, StringComparison.Ordinal))
                {
                    return product.Substring(AppProduct.Length);
                }
            }
            return null;
        }
    }
}
