// The PSS's app version check for every api request from an app version that data.json names in "AppVersions":
// before the day, the request's own answer with ApplicationWillExpire in place of its Ok status; from the day on,
// ApplicationExpired in place of the answer. Either carries the day (yyyy-MM-dd) as the status message.
using System;
using System.Globalization;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private const string AppProduct = "GarvaRel/";

        // The day the requesting app version expires, while its request is answered before that day.
        private static readonly AsyncLocal<string> willExpireOn = new AsyncLocal<string>();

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
                var day = expiry.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                if (expiry.Value <= DateTime.UtcNow)
                {
                    await context.Response.WriteAsJsonAsync(MakeEnvelope("ApplicationExpired", day));
                    return;
                }
                willExpireOn.Value = day;
                await next();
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
