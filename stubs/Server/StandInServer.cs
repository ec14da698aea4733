// Stands in for the GarvaRel servers the mobile client talks to (PSS, IWS REST API, IWS SDK listener); this file: the PSS side of
// registration and the connection: e-mail registration and verification, PSS discovery, device verification, configuration, event
// categories, media and logs. Listens on 127.0.0.1 only; state in memory, seeded from data.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        // Tests: Build(new[] { "--urls", "http://127.0.0.1:0" }), StartAsync(), then read app.Urls.
        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            var urls = builder.Configuration["urls"] ?? DefaultUrl;
            foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1")
                {
                    throw new ArgumentException($"The stand-in listens on 127.0.0.1 only, not on '{url}'.");
                }
            }
            builder.WebHost.UseUrls(urls);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => ConfigureJson(o.SerializerOptions));
            builder.Services.AddSingleton(new Store(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"),
                                                    ConfigureJson(new JsonSerializerOptions(JsonSerializerDefaults.Web))));

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next();
                app.Logger.LogInformation("{Method} {Path}{Query} -> {Status}", context.Request.Method, context.Request.Path,
                                          context.Request.QueryString, context.Response.StatusCode);
            });
            UseVersionExpiry(app);
            MapRegistration(app);
            MapConnection(app.MapGroup("api").AddEndpointFilter((c, n) => Authorize(c, n, StatusCodes.Status200OK)));
            MapMedia(app.MapGroup("api/multimedia").AddEndpointFilter((c, n) => Authorize(c, n, StatusCodes.Status401Unauthorized)));
            MapAlerts(app.MapGroup("api/alerts").AddEndpointFilter((c, n) => Authorize(c, n, StatusCodes.Status200OK)));
            MapIwsAuth(app);
            MapSelfService(app);
            MapCollaboration(app);
            MapPublishing(app);
            MapAccountability(app);
            MapEvents(app.MapGroup("api").AddEndpointFilter((c, n) => Authorize(c, n, StatusCodes.Status200OK)));
            MapConsole(app.MapGroup("console"));
            app.MapFallback(context =>
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return context.Response.WriteAsJsonAsync(MakeEnvelope("NotFound", "The stand-in has no route for this request."));
            });
            return app;
        }

        public static Store StoreOf(WebApplication app)
        {
            return app.Services.GetRequiredService<Store>();
        }

        // Registration (unauthenticated): api/users/... and the link the verification mail carries.
        private static void MapRegistration(WebApplication app)
        {
            var users = app.MapGroup("api/users");

            users.MapPost("createemail", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<EmailRegistrationBody>(context);
                var email = body?.Email?.Trim();
                if (string.IsNullOrEmpty(email) || email.IndexOf('@') <= 0 || email.IndexOf('@') != email.LastIndexOf('@'))
                {
                    return Fail("PSSInvalidEmail", "Not a valid e-mail address.");
                }
                if (email.Length > 254)
                {
                    return Fail("PSSEmailTooLong", "The e-mail address is too long.");
                }
                if (string.IsNullOrEmpty(body.Udid))
                {
                    return Fail("PssMissingUdid", "No device id.");
                }
                var registration = store.CreateEmailRegistration(email, body.Udid, BaseUrl(context.Request));
                return Ok(new RegistrationKeyResult { EmailRegistrationKey = registration.Key });
            });

            users.MapGet("CheckOnEmailVerification/{registrationKey}/{**emailBase64}", (string registrationKey, string emailBase64, Store store) =>
            {
                var registration = store.FindRegistration(registrationKey);
                var email = FromBase64(emailBase64);
                if (registration == null || !string.Equals(registration.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return Fail("FailedToCheckEmail", "No e-mail registration with this key for this address.");
                }
                if (!registration.Verified)
                {
                    return Fail("InvalidCredentials", "The e-mail address has not been verified yet.");
                }
                return Ok(new CheckOnEmailResult
                {
                    SignedAccessDbKey = registration.SignedAccessDbKey,
                    SignedAccessKey = registration.SignedAccessKey,
                    TimeStamp = registration.TimeStamp
                });
            });

            users.MapPost("discoverpssurlViaMappedDomain", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<DiscoverViaMappedDomainBody>(context);
                var registration = store.FindByAccessKey(body?.AccessKey);
                var email = FromBase64(body?.EmailAddressBase64);
                if (registration == null || !string.Equals(registration.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return Fail("InvalidCredentials", "The access key was not issued for this address.");
                }
                var org = store.FindOrganizationByEmail(registration.Email);
                if (org == null)
                {
                    return Fail("FailedToDiscoverPssUrlViaMappedDomain", "No organization is mapped to the domain of " + registration.Email);
                }
                return Ok(new RegionalPssInfoResult { OrgCode = org.Code, PSSUrl = BaseUrl(context.Request) });
            });

            users.MapPost("discoverpssurlviaorgcode", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<DiscoverViaOrgCodeBody>(context);
                if (store.FindByAccessKey(body?.AccessKey) == null)
                {
                    return Fail("InvalidCredentials", "Unknown access key.");
                }
                var org = store.FindOrganizationByCode(FromBase64(body.OrgCodeBase64));
                if (org == null)
                {
                    return Fail("FailedToDiscoverPssUrlViaOrgCode", "No organization has this code.");
                }
                return Ok(new RegionalPssInfoResult { OrgCode = org.Code, PSSUrl = BaseUrl(context.Request) });
            });

            users.MapPost("VerifyUserDevice", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<VerifyDeviceBody>(context);
                if (body == null || !string.Equals(body.DeviceType, "Email", StringComparison.OrdinalIgnoreCase))
                {
                    return Fail("PSSNotSupportedDeviceType", "Only e-mail registration is supported.");
                }
                if (store.FindByAccessKey(body.AccessKey) == null)
                {
                    return Fail("InvalidCredentials", "Unknown access key.");
                }
                var registration = store.FindBySignedAccessKey(body.AccessKey, body.KeyName, FromBase64(body.EmailAddressBase64),
                                                               context.Request.Headers["udid"], body.Timestamp);
                if (registration == null)
                {
                    return Fail("PSSInvalidEmailUdidHash", "The access key does not match this address, device and time stamp.");
                }
                var org = store.FindOrganizationByCode(FromBase64(body.OrgCodeBase64));
                if (org == null)
                {
                    return Fail("InvalidRegistrationOrgCode", "No organization has this code.");
                }
                var device = store.RegisterDevice(registration, org, context.Request.Headers["appCode"], context.Request.Headers["DeviceInfo"]);
                var user = device.User;
                return Ok(new VerifyDeviceResult
                {
                    AuthToken = device.AuthKey,
                    UserId = user.UserId,
                    IsOperator = user.IsOperator,
                    OperatorId = user.OperatorId,
                    OperatorUsername = user.OperatorUsername,
                    Pin = user.Pin
                });
            });

            app.MapGet("verify", (string key, Store store) =>
            {
                var registration = store.VerifyEmailLink(key);
                if (registration == null)
                {
                    return Results.Text("Unknown verification link.\n", "text/plain", Encoding.UTF8, StatusCodes.Status404NotFound);
                }
                Console.WriteLine($"[mail] {registration.Email} verified");
                return Results.Text($"{registration.Email} is verified. Return to the GarvaRel app.\n", "text/plain", Encoding.UTF8);
            });
        }

        // The connection (authKey): configuration, event categories, logs.
        private static void MapConnection(RouteGroupBuilder api)
        {
            api.MapGet("configurations/{checkpoint}", (HttpContext context, string checkpoint, Store store) =>
            {
                var user = CurrentDevice(context).User;
                var org = store.FindOrganizationByCode(user.OrgCode);
                store.RenewIwsTokensIfExpired(user, BaseUrl(context.Request));
                var current = Math.Max(org.Checkpoint, user.TokenCheckpoint);
                if (long.TryParse(checkpoint, out var known) && known == current)
                {
                    return Ok(new MobileConfigurationResult());
                }
                return Ok(new MobileConfigurationResult
                {
                    MobileConfiguration = new InnerMobileConfiguration
                    {
                        Checkpoint = current,
                        Settings = SettingsFor(org, user, BaseUrl(context.Request))
                    }
                });
            });

            api.MapGet("events/categories", (HttpContext context, Store store) =>
            {
                return Ok(store.FindOrganizationByCode(CurrentDevice(context).User.OrgCode).EventCategories);
            });

            api.MapPost("system/log", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<LogBody>(context);
                if (body?.Logs == null)
                {
                    return Fail("UnknownGeneric", "The body holds no Logs.");
                }
                var device = CurrentDevice(context);
                var stored = store.AddLogs(device, body.Logs);
                Console.WriteLine($"[log] user {device.User.UserId}: {stored} log(s) stored");
                return Ok(stored > 0);
            });
        }

        // Files: raw bytes with their Content-Type (the client needs one), not an envelope.
        private static void MapMedia(RouteGroupBuilder multimedia)
        {
            multimedia.MapGet("{id}", (string id, Store store) =>
            {
                var file = store.FindMedia(id);
                if (file == null)
                {
                    return Fail("PssMediaUnavailable", "No media with this id.", StatusCodes.Status404NotFound);
                }
                return Results.File(file.Data, $"{file.ContentType};name=\"{file.FileName}\"");
            });
        }

        private static RemoteSettings SettingsFor(Organization org, User user, string baseUrl)
        {
            var s = org.Settings;
            var vps = s.VpsResource ?? new VpsResource();
            return new RemoteSettings
            {
                DebugEmailAddress = s.DebugEmailAddress ?? "",
                DefaultPhotoQuality = s.DefaultPhotoQuality,
                DefaultVideoQuality = s.DefaultVideoQuality,
                IwsBaseUrl = baseUrl,
                IwsVersion = s.IwsVersion,
                IwsId = s.IwsId,
                TrackerDefaultSecInterval = s.TrackerDefaultSecInterval,
                UserLocationPreference = s.UserLocationPreference,
                ShowDeviceLocationDialog = s.ShowDeviceLocationDialog,
                VpsResource = new VpsResource
                {
                    VpsId = vps.VpsId,
                    VpsName = org.Name,
                    LogoMediaId = org.LogoMediaId,
                    EmergencyContactNumber = vps.EmergencyContactNumber
                },
                MobileFeatureEnabled = new Dictionary<string, bool>(s.MobileFeatureEnabled),
                MobileFlags = new Dictionary<string, bool>(s.MobileFlags),
                OtherSettings = new Dictionary<string, string>(s.OtherSettings)
                {
                    ["OrgnizationToken"] = org.Code,
                    ["IwsAccessToken"] = user.IwsAccessToken,
                    ["IwsRefreshToken"] = user.IwsRefreshToken
                }
            };
        }

        private static async ValueTask<object> Authorize(EndpointFilterInvocationContext invocation, EndpointFilterDelegate next, int failureStatus)
        {
            var request = invocation.HttpContext.Request;
            var device = invocation.HttpContext.RequestServices.GetRequiredService<Store>().FindDevice(request.Headers["authKey"]);
            if (device == null || device.Udid != request.Headers["udid"])
            {
                return Fail("PSSFailedToAuthenticate", "Unknown authKey for this device.", failureStatus);
            }
            if (string.IsNullOrEmpty(request.Headers["x-garvarel-client"]))
            {
                return Fail("PSSMissingXGarvaRelClient", "No x-garvarel-client header.", failureStatus);
            }
            invocation.HttpContext.Items[typeof(Device)] = device;
            return await next(invocation);
        }

        private static Device CurrentDevice(HttpContext context)
        {
            return (Device)context.Items[typeof(Device)];
        }

        // This server's own address as the client reached it: the regional PSS and IWS base URL it hands out.
        private static string BaseUrl(HttpRequest request)
        {
            return request.Scheme + "://" + request.Host + request.PathBase;
        }

        private static async Task<T> ReadBody<T>(HttpContext context) where T : class
        {
            try
            {
                return await context.Request.ReadFromJsonAsync<T>();
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                return null;
            }
        }

        private static string FromBase64(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static JsonSerializerOptions ConfigureJson(JsonSerializerOptions options)
        {
            options.PropertyNamingPolicy = null;
            options.PropertyNameCaseInsensitive = true;
            options.ReadCommentHandling = JsonCommentHandling.Skip;
            options.AllowTrailingCommas = true;
            return options;
        }

        private static Envelope MakeEnvelope(string status, string message, object result = null)
        {
            if (status == "Ok" && willExpireOn.Value != null)
            {
                (status, message) = ("ApplicationWillExpire", willExpireOn.Value);
            }
            return new Envelope { StatusCode = status, StatusCodeString = status, StatusMessage = message, Result = result };
        }

        private static IResult Ok(object result)
        {
            return Results.Json(MakeEnvelope("Ok", "", result));
        }

        private static IResult Fail(string status, string message, int httpStatus = StatusCodes.Status200OK)
        {
            return Results.Json(MakeEnvelope(status, message), statusCode: httpStatus);
        }
    }
}
