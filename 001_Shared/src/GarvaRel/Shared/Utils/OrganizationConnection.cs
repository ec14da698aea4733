/*
 * Holds the single active organization connection and replaces it under a static async lock.
 * ConnectAsync closes any previous connection, publishes the new one as Instance and stores its id
 * in Settings. It then creates MediaProvider, SsaObjects and Events and starts two pollers;
 * DisconnectAsync reverses this and stores id 0. The configuration poller feeds
 * OnNewConfiguration, which swaps Configuration, notifies OnUpdateHandler and queues prompts with
 * ChangeConfigurationManager. Publishing and alert reporting are chosen on each call, either the
 * REST API or an SDK session opened by LoginToPublishServiceAsync and cleared by
 * OnPublishSessionExpired.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DSoft.Messaging;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Interface.Publishing;
using GarvaRel.Shared.Interface.Reporting;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Network.Iws;
using GarvaRel.Shared.Pollers;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Services.Collaboration;
using GarvaRel.Shared.Services.Reporting;
using Shared.Services.AuthService;
using Shared.Model.SelfService;

namespace GarvaRel.Shared.Utils
{
    // The session with the organization the app is connected to: its configuration, its server and the pollers that keep them fresh.
    public class OrganizationConnection
    {
        /// <summary>
        /// Its EventId is the text OrganizationConnectionChangedEvent, taken from the static
        /// property's name. One shared instance is posted on every connect and disconnect.
        /// </summary>
        private class ConnectionChangedEvent : MessageBusEvent
        {
            public override string EventId => nameof(OrganizationConnectionChangedEvent);
        }

        /// <summary>
        /// Static, so connects and disconnects from any caller run one at a time. It allows
        /// awaiting inside the locked block, which a plain lock statement forbids.
        /// </summary>
        private static readonly AsyncLock connectionLock = new AsyncLock();

        private OrganizationConfigurationPoller configurationPoller;
        private EventCategoriesPoller categoriesPoller;
        private IPublishingService publishService;
        private IwsServer publishServer;
        private string publishSessionId;

        /// <summary>
        /// Assigned before StartAsync runs, so code reached during start-up already sees the new
        /// connection; null while disconnected.
        /// </summary>
        public static OrganizationConnection Instance { get; private set; }

        public static bool IsConnected => Instance != null;

        public static MessageBusEvent OrganizationConnectionChangedEvent { get; } = new ConnectionChangedEvent();

        public event Action OnUpdateHandler;

        public Organization Configuration { get; private set; }
        public OrganizationUser User => Configuration.User;
        public int OrganizationId => Configuration.Id;
        public AuthorizedPssServer Server { get; private set; }
        public Events Events { get; private set; }
        public MediaProvider MediaProvider { get; private set; }
        public SsaObjects SsaObjects { get; private set; }
        /// <summary>
        /// Starts as an empty list so readers get no null before the categories poller delivers.
        /// The poller's callback then swaps in whole new objects.
        /// </summary>
        public EventCategories EventCategories { get; private set; } = new EventCategories(new List<EventCategory>());
        public Dictionary<string, Dictionary<string, DeviceOrAttribute>> SelfServiceCache { get; set; } = new Dictionary<string, Dictionary<string, DeviceOrAttribute>>();

        /// <summary>
        /// False until StartAsync has created Events, and whenever no tracking event is active.
        /// </summary>
        public bool IsTracking => Events?.ActiveTrackingEvent != null;
        public bool IsCollaborationEnabled => Configuration.IsCollaborationEnabled;
        // False only while CollaborationViewModel sets up collaboration: switching organizations waits for it.
        public bool IsCollabInitCompleted { get; set; } = true;
        public bool IsCollaborationAutoEnrolmentStarted { get; set; }
        public bool IsUserAuthenticatedViaBiometric { get; set; }
        public bool IsUserAuthenticationInFallbackMode { get; set; }
        public bool IsDialogOnOrgConfigChangeShowingForLocWithResponse { get; set; }
        public bool IsLogOutFeatureEnabled { get; private set; }

        private OrganizationConnection(Organization organization)
        {
            Configuration = organization;
            // Uses the organization's RemotePssUrl when it is non-empty, otherwise the stored
            // PssUrl or DefaultPssUrl. An organization with an empty RemotePssUrl on a device with
            // no stored PssUrl therefore talks to DefaultPssUrl.
            Server = new AuthorizedPssServer(string.IsNullOrEmpty(organization.RemotePssUrl) ? Settings.Instance.PssUrlOrDefault : organization.RemotePssUrl, organization.User);
        }

        public static async Task ConnectAsync(Organization organization)
        {
            using (await connectionLock.Lock())
            {
                if (Instance != null)
                {
                    // The old connection's pollers and stores are disposed before the new ones
                    // start. Instance is not nulled in between, only overwritten below.
                    Instance.Close();
                }
                Logger.Info("Connecting to organization " + organization.Id);
                var connection = new OrganizationConnection(organization);
                Instance = connection;
                Settings.Instance.ActiveOrganizationId = organization.Id;
                // A checkpoint of 0 tells both pollers this is a new registration.
                await connection.StartAsync(organization.Checkpoint == 0);
            }
            // Posted after the lock is released, so a handler that connects or disconnects does
            // not wait on it.
            MessageBus.Default.Post(OrganizationConnectionChangedEvent);
        }

        public static async Task DisconnectAsync()
        {
            using (await connectionLock.Lock())
            {
                if (Instance == null)
                {
                    return;
                }
                Logger.Info("Disconnecting from organization " + Instance.OrganizationId);
                // Awaited while the connection is still Instance and before anything is disposed.
                await CollaborationAPIService.OnOrganizationDisconnected(Instance.Configuration.Code);
                Instance.Close();
                Instance = null;
                // 0 is the value Settings returns when no organization is stored.
                Settings.Instance.ActiveOrganizationId = 0;
            }
            MessageBus.Default.Post(new DisconnectEvent());
            // DisconnectEvent goes out first, then the same changed event that ConnectAsync posts.
            MessageBus.Default.Post(OrganizationConnectionChangedEvent);
        }

        private async Task StartAsync(bool isNewRegistration)
        {
            // One media repository is shared by MediaProvider, SsaObjects and Events.
            var mediaRepository = new MediaRepository(new MediaDownloadManager(this));
            MediaProvider = new MediaProvider(mediaRepository);
            SsaObjects = new SsaObjects(this, mediaRepository);
            Events = new Events(this, mediaRepository);
            configurationPoller = new OrganizationConfigurationPoller(Server, Configuration, OnNewConfiguration, isNewRegistration);
            categoriesPoller = new EventCategoriesPoller(this, categories => EventCategories = categories, isNewRegistration);
            // Each start or init step is awaited before the next one begins, and the log-out flag
            // is read last.
            await configurationPoller.StartAsync();
            await categoriesPoller.StartAsync();
            await SsaObjects.InitAsync();
            await Events.InitAsync();
            await UpdateLogOutFeatureAsync();
        }

        private void Close()
        {
            // Null-conditional because Close can run on a connection whose StartAsync stopped
            // before creating these.
            configurationPoller?.Dispose();
            categoriesPoller?.Dispose();
            SsaObjects?.Dispose();
            Events?.Dispose();
        }

        private void OnNewConfiguration(Organization organization)
        {
            // Configuration is replaced before OnUpdateHandler runs, so handlers read the new
            // values.
            Configuration = organization;
            OnUpdateHandler?.Invoke();
            // Each Prev value that differs from its current value queues its own prompt. If only
            // the auth method changed, just UserAuthentication is queued.
            if (organization.PrevUserAuthMethod != organization.UserAuthMethod)
            {
                ChangeConfigurationManager.Instance.QueueOperation(new ViewModel.ReadChangeInConfigurationSetting { RequestType = ChangeConfigurationManager.UserAuthentication });
            }
            if (organization.PrevSendLocationWithResponse != organization.ShouldSendLocationWithResponse)
            {
                ChangeConfigurationManager.Instance.QueueOperation(new ViewModel.ReadChangeInConfigurationSetting { RequestType = ChangeConfigurationManager.LocationWithResponse });
            }
            // Called even when nothing was queued; it returns at once on an empty queue or while a
            // prompt is showing.
            ChangeConfigurationManager.Instance.ExecuteNextOperation();
        }

        public Task RefreshConfigurationAsync()
        {
            // Needs StartAsync to have created the poller.
            return configurationPoller.RefreshAsync();
        }

        // A new configuration carries a new IWS access token.
        public Task RefreshConfigurationForAccessTokenAsync()
        {
            return RefreshConfigurationAsync();
        }

        public Task RefreshCategoriesAsync()
        {
            return categoriesPoller.RefreshAsync();
        }

        public IAPIContext GetAPIContext()
        {
            // Returns the same shared APIContext for every organization, not one per connection.
            return APIContext.Instance;
        }

        // Signing out is offered while an operator token for this organization is stored.
        public async Task UpdateLogOutFeatureAsync()
        {
            // Reads the current Configuration.Code, so call it again after the tokens or the
            // organization change.
            IsLogOutFeatureEnabled = await APIContext.Instance.IsAuthenticationAccessTokenAvailable(Configuration.Code);
        }

        // Publishing goes through the IWS REST API where the organization's IWS offers it for publishing, else through the
        // SDK listener in the operator's session: null until the operator has logged in (LoginToPublishServiceAsync).
        public Task<IPublishingService> GetPublishService()
        {
            // The platform check runs on every call, so the result can switch between calls; a new
            // API service is built each time.
            if (DiContainer.Default.Resolve<IPlatformFeatures>().IsPublishingAPISupported())
            {
                return Task.FromResult<IPublishingService>(new PublishingAPIService());
            }
            return Task.FromResult(publishService);
        }

        // The operator's login to the SDK listener; its session serves publishing and delivery summaries until it expires.
        public async Task LoginToPublishServiceAsync(string password, CancellationToken token)
        {
            // The server is bound to the Configuration current at login and reports session expiry
            // through OnPublishSessionExpired.
            var server = new IwsServer(Configuration, OnPublishSessionExpired);
            var response = await server.PostAsync<LoginRequestPayload, LoginResponsePayload>(
                new LoginRequestPayload(User.OperatorUserName, password), null, Error.PublishingUnknownLoginError, token);
            // These fields change only after PostAsync returns, so a failed or cancelled login
            // leaves any earlier session in place.
            publishServer = server;
            publishSessionId = response.SessionId;
            publishService = new PublishingSDKService(server, response.SessionId);
        }

        // Reports through the IWS REST API where it can report on the alert, else through the SDK listener in the
        // operator's session (null without one).
        public Task<IAlertReportingService> GetAlertReportingService(PublishEvent publishEvent)
        {
            if (publishEvent.IsReportingApiSupported())
            {
                return Task.FromResult<IAlertReportingService>(new APIAlertReportingService());
            }
            // Builds a new SDK reporting service on each call, using the server and session stored
            // at login.
            return Task.FromResult<IAlertReportingService>(publishSessionId == null ? null : new SDKAlertReportingService(publishServer, publishSessionId));
        }

        private void OnPublishSessionExpired()
        {
            // All three session fields are cleared together, just as they are set together at
            // login. Afterwards the SDK paths give null until the next login.
            publishService = null;
            publishServer = null;
            publishSessionId = null;
        }
    }
}
