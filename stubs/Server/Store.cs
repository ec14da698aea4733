// The stand-in's state: the organizations read from data.json, and in memory what clients registered and sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarvaRel.Stubs.Server
{
    // data.json
    public class StandInData
    {
        public List<Organization> Organizations { get; set; } = new List<Organization>();
        // App versions the PSS no longer serves, or soon will not (see Store.VersionExpiry).
        public List<AppVersionExpiry> AppVersions { get; set; } = new List<AppVersionExpiry>();
    }

    public class Organization
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public List<string> MappedDomains { get; set; } = new List<string>();
        public RemoteSettings Settings { get; set; } = new RemoteSettings();
        public List<EventCategory> EventCategories { get; set; } = new List<EventCategory>();
        // Alerts published to users of the organization (see AlertMessage).
        public List<AlertMessage> Alerts { get; set; } = new List<AlertMessage>();
        // The IWS API's self-service profile fields and subscribable organizations; collaboration, where it is set up.
        public SelfServiceData SelfService { get; set; } = new SelfServiceData();
        public CollaborationData Collaboration { get; set; }
        // The organization's IWS user accounts (operators), see IwsAccount.
        public List<IwsAccount> IwsAccounts { get; set; } = new List<IwsAccount>();
        // The templates, distribution lists and devices operators publish with (see PublishingData).
        public PublishingData Publishing { get; set; } = new PublishingData();
        // The people and personnel accountability events of the organization's IWS (see AccountabilityData).
        public AccountabilityData Accountability { get; set; } = new AccountabilityData();

        // Set by the server: unix seconds of the last change of the settings.
        [JsonIgnore] public long Checkpoint { get; set; }
        [JsonIgnore] public string LogoMediaId { get; set; }
    }

    public class EmailRegistration
    {
        public string Key { get; set; }
        public string Email { get; set; }
        public string Udid { get; set; }
        public string VerificationToken { get; set; }
        public bool Verified { get; set; }
        public string SignedAccessDbKey { get; set; }
        public string SignedAccessKey { get; set; }
        public string TimeStamp { get; set; }
    }

    public class Mail
    {
        public string To { get; set; }
        public string Link { get; set; }
    }

    public class User
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string OrgCode { get; set; }
        public string DisplayName { get; set; }
        public bool IsOperator { get; set; }
        public long OperatorId { get; set; }
        public string OperatorUsername { get; set; } = "";
        public string Pin { get; set; } = "";
        public string IwsAccessToken { get; set; }
        public string IwsRefreshToken { get; set; }
        public DateTimeOffset IwsAccessTokenExpires { get; set; }
        public long TokenCheckpoint { get; set; }
    }

    public class Device
    {
        public string AuthKey { get; set; }
        public string Udid { get; set; }
        public string AppCode { get; set; }
        public string DeviceInfo { get; set; }
        public User User { get; set; }
    }

    public class MediaFile
    {
        public string Id { get; set; }
        public string ContentType { get; set; }
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }

    public class LogEntry
    {
        public string UserId { get; set; }
        public string Udid { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }
        public DateTimeOffset Received { get; set; }
    }

    public partial class Store
    {
        public static readonly TimeSpan IwsAccessTokenLifetime = TimeSpan.FromHours(1);

        private readonly object gate = new object();
        private readonly byte[] secret = RandomNumberGenerator.GetBytes(32);
        private readonly List<Organization> organizations;
        private readonly List<EmailRegistration> registrations = new List<EmailRegistration>();
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        private readonly Dictionary<string, MediaFile> media = new Dictionary<string, MediaFile>();
        private readonly List<Mail> outbox = new List<Mail>();
        private readonly List<LogEntry> logs = new List<LogEntry>();
        private long nextUserId = 1001;

        public Store(string dataFile, JsonSerializerOptions options)
        {
            var data = JsonSerializer.Deserialize<StandInData>(File.ReadAllText(dataFile), options);
            organizations = data.Organizations;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            foreach (var org in organizations)
            {
                org.Checkpoint = now;
                org.LogoMediaId = "logo-" + org.Code.ToLowerInvariant();
                media[org.LogoMediaId] = new MediaFile
                {
                    Id = org.LogoMediaId,
                    ContentType = "image/png",
                    FileName = org.LogoMediaId + ".png",
                    Data = LogoPng.Create(org.Code)
                };
            }
            PublishDataFileAlerts();
            PublishAccountabilityEvents();
            SetVersionExpiries(data.AppVersions);
        }

        public IReadOnlyList<Organization> Organizations => organizations;

        public IReadOnlyList<Mail> Outbox { get { lock (gate) return outbox.ToList(); } }

        public IReadOnlyList<LogEntry> Logs { get { lock (gate) return logs.ToList(); } }

        public IReadOnlyList<User> Users { get { lock (gate) return users.ToList(); } }

        public static string NewKey(int bytes = 24)
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public string Sign(string text)
        {
            using (var hmac = new HMACSHA256(secret))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        // E-mail registration: "mails" a link; opening it verifies the address and signs the access key.
        public EmailRegistration CreateEmailRegistration(string email, string udid, string baseUrl)
        {
            var registration = new EmailRegistration
            {
                Key = NewKey(),
                Email = email.Trim().ToLowerInvariant(),
                Udid = udid,
                VerificationToken = NewKey()
            };
            var mail = new Mail { To = registration.Email, Link = baseUrl + "/verify?key=" + registration.VerificationToken };
            lock (gate)
            {
                registrations.Add(registration);
                outbox.Add(mail);
            }
            Console.WriteLine($"[mail] To: {mail.To}  Verify your GarvaRel address: {mail.Link}");
            return registration;
        }

        public EmailRegistration VerifyEmailLink(string verificationToken)
        {
            lock (gate)
            {
                var registration = registrations.FirstOrDefault(r => r.VerificationToken == verificationToken);
                if (registration != null && !registration.Verified)
                {
                    registration.Verified = true;
                    registration.SignedAccessDbKey = "sak-" + NewKey(12);
                    registration.TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                    registration.SignedAccessKey = Sign(AccessKeyText(registration));
                }
                return registration;
            }
        }

        private static string AccessKeyText(string dbKey, string email, string udid, string timeStamp)
        {
            return dbKey + "|" + email + "|" + udid + "|" + timeStamp;
        }

        private static string AccessKeyText(EmailRegistration r)
        {
            return AccessKeyText(r.SignedAccessDbKey, r.Email, r.Udid, r.TimeStamp);
        }

        public EmailRegistration FindRegistration(string key)
        {
            lock (gate) return registrations.FirstOrDefault(r => r.Key == key);
        }

        // The verified registration a signed access key was issued for.
        public EmailRegistration FindByAccessKey(string accessKey)
        {
            lock (gate) return registrations.FirstOrDefault(r => r.Verified && accessKey != null && r.SignedAccessKey == accessKey);
        }

        // The same, when the key's signature matches the key name, address, device and time stamp sent with it.
        public EmailRegistration FindBySignedAccessKey(string accessKey, string dbKey, string email, string udid, string timeStamp)
        {
            var registration = FindByAccessKey(accessKey);
            if (registration == null || registration.SignedAccessDbKey != dbKey
                || Sign(AccessKeyText(dbKey, email?.Trim().ToLowerInvariant(), udid, timeStamp)) != accessKey)
            {
                return null;
            }
            return registration;
        }

        public Organization FindOrganizationByCode(string code)
        {
            return organizations.FirstOrDefault(o => string.Equals(o.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public Organization FindOrganizationByEmail(string email)
        {
            var domain = email.Substring(email.LastIndexOf('@') + 1);
            return organizations.FirstOrDefault(o => o.MappedDomains.Any(d => string.Equals(d, domain, StringComparison.OrdinalIgnoreCase)));
        }

        // A device of a user of the organization; the user is created on first registration, the device's
        // earlier auth key (if any) stops working.
        public Device RegisterDevice(EmailRegistration registration, Organization org, string appCode, string deviceInfo)
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(u => u.Email == registration.Email && u.OrgCode == org.Code);
                if (user == null)
                {
                    user = new User
                    {
                        UserId = (nextUserId++).ToString(),
                        Email = registration.Email,
                        OrgCode = org.Code,
                        DisplayName = registration.Email.Substring(0, registration.Email.IndexOf('@'))
                    };
                    users.Add(user);
                    LinkIwsAccount(user, org);
                }
                foreach (var old in devices.Values.Where(d => d.User == user && d.Udid == registration.Udid).ToList())
                {
                    devices.Remove(old.AuthKey);
                }
                var device = new Device
                {
                    AuthKey = NewKey(32),
                    Udid = registration.Udid,
                    AppCode = appCode,
                    DeviceInfo = deviceInfo,
                    User = user
                };
                devices[device.AuthKey] = device;
                return device;
            }
        }

        public Device FindDevice(string authKey)
        {
            lock (gate) return authKey != null && devices.TryGetValue(authKey, out var device) ? device : null;
        }

        // The user's IWS access token (a JWT carrying USERNAME and DISPLAYNAME), renewed when it has expired.
        // Renewal changes the checkpoint of the user's configuration, so that the client fetches the new token.
        public User RenewIwsTokensIfExpired(User user, string issuer)
        {
            lock (gate)
            {
                var now = DateTimeOffset.UtcNow;
                if (user.IwsAccessToken == null || user.IwsAccessTokenExpires <= now.AddMinutes(1))
                {
                    user.IwsAccessTokenExpires = now + IwsAccessTokenLifetime;
                    user.IwsAccessToken = CreateJwt(new Dictionary<string, object>
                    {
                        { "iss", issuer },
                        { "sub", user.UserId },
                        { "USERNAME", user.Email },
                        { "DISPLAYNAME", user.DisplayName },
                        { "OrgCode", user.OrgCode },
                        { "jti", NewKey(12) },
                        { "nbf", now.ToUnixTimeSeconds() },
                        { "exp", user.IwsAccessTokenExpires.ToUnixTimeSeconds() }
                    });
                    user.IwsRefreshToken = NewKey(32);
                    // A later checkpoint than any the client has seen, even within the same second.
                    user.TokenCheckpoint = Math.Max(now.ToUnixTimeSeconds(), Math.Max(user.TokenCheckpoint, FindOrganizationByCode(user.OrgCode).Checkpoint) + 1);
                }
                return user;
            }
        }

        private string CreateJwt(Dictionary<string, object> claims)
        {
            string Part(object value) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(value))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var unsigned = Part(new Dictionary<string, string> { { "alg", "HS256" }, { "typ", "JWT" } }) + "." + Part(claims);
            return unsigned + "." + Sign(unsigned).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public MediaFile FindMedia(string id)
        {
            lock (gate) return media.TryGetValue(id, out var file) ? file : null;
        }

        public int AddLogs(Device device, IEnumerable<LogItem> items)
        {
            var entries = items.Where(i => i != null && !string.IsNullOrEmpty(i.Data)).Select(i => new LogEntry
            {
                UserId = device.User.UserId,
                Udid = device.Udid,
                Type = i.Type,
                Data = i.Data,
                Received = DateTimeOffset.UtcNow
            }).ToList();
            lock (gate) logs.AddRange(entries);
            return entries.Count;
        }
    }
}
