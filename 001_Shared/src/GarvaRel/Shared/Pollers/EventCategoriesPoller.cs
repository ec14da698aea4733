/*
 * Keeps the organization's event categories in the local database in step with the server by long
 * polling. Init loads the stored categories and publishes them through the callback before any
 * request, then picks how the first fetch is scheduled. Each response is converted and used to set
 * the checkout feature flag. The organization's rows are then fully replaced, the new list goes to
 * the callback, and a connection change is posted on the message bus. No request is made when the
 * configuration says categories are not needed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Utils;
using DSoft.Messaging;

namespace GarvaRel.Shared.Pollers
{
    /// <summary>
    /// Wire shape of one category; ConvertCategories copies it field by field, with Id becoming
    /// RemoteId.
    /// </summary>
    public class RemoteEventCategory
    {
        public bool Default { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }

        public string Image { get; set; }
        public string ImageType { get; set; }
        public string Message { get; set; }
        public string Provider { get; set; }
        public string ScenarioCommonName { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public int ScenarioId { get; set; }
        public int Severity { get; set; }
    }

    public class EventCategoriesPoller : LongPoller<List<RemoteEventCategory>>
    {
        private readonly IDao dao;
        private readonly Action<EventCategories> onNewEventCategories;
        private readonly OrganizationConnection conn;
        /// <summary>
        /// Scratch copies of two configuration flags kept across the database writes in
        /// UpdateCategories.
        /// </summary>
        private bool tempUserLocationPreference;
        private bool tempShowDeviceLocationDialog;        
        private readonly ErrorHandler errorHandler = ErrorHandler.LoggingErrorHandler;
        /// <summary>
        /// Chosen by the caller; false makes InitAsync ask for RefreshAfterLaunchFromKill.
        /// </summary>
        private readonly bool isNewRegistration = true;

        public EventCategoriesPoller(OrganizationConnection conn, Action<EventCategories> onNewEventCategories, bool isNewRegistration)
            : base(conn.Server, conn.Configuration.GetCategoriesInterval)
        {
            this.conn = conn;
            dao = DiContainer.Default.Resolve<IDao>();
            this.onNewEventCategories = onNewEventCategories;
            this.isNewRegistration = isNewRegistration;
        }

        protected override async Task<InitResult> InitAsync()
        {
            Logger.Info("Categories Poller started for Organization");
            var categories = await LoadCategories();
            onNewEventCategories.Invoke(new EventCategories(categories));
            if(isNewRegistration)
            {
                // For a new registration, stored categories allow a randomized wait, while zero
                // stored rows force a synchronous refresh.
                return categories.Count > 0 ? InitResult.WaitRandomTime : InitResult.RefreshSynchronously;
            }
            return InitResult.RefreshAfterLaunchFromKill;
        }

        protected override async Task<RemoteResponse<List<RemoteEventCategory>>> GetAsync(AuthorizedPssServer server,
                                                                                          long checkpoint,
                                                                                          CancellationToken token)
        {
            if (!conn.Configuration.AreCategoriesNeeded)
            {
                // No request is made when the configuration turns categories off, and null is
                // returned in place of a response.
                return null;
            }

            return await server.GetAsync<List<RemoteEventCategory>>("/api/events/categories", null, token);
        }

        private async Task<List<EventCategory>> LoadCategories()
        {
            // Filters by the configuration id, the same key ConvertCategories stamps on each row
            // and UpdateCategories deletes by.
            return new List<EventCategory>(await dao.FindAll<EventCategory>(c => c.OrganizationId == conn.Configuration.Id));
        }

        private async Task UpdateCategories(List<EventCategory> categories)
        {
            // The two flags are read before the delete and insert and written back after, so
            // conn.Configuration ends with the values it had on entry.
            tempUserLocationPreference = conn.Configuration.UserLocationPreference;
            tempShowDeviceLocationDialog = conn.Configuration.ShowDeviceLocationDialog;
            // Delete then insert replaces the organization's whole set, so categories the server
            // no longer returns are removed.
            await dao.DeleteAll<EventCategory>(c => c.OrganizationId == conn.Configuration.Id);
            await dao.InsertOrReplaceAll(categories);
            conn.Configuration.UserLocationPreference = tempUserLocationPreference;
            conn.Configuration.ShowDeviceLocationDialog = tempShowDeviceLocationDialog;
        }

        protected override async Task<long> HandleResponseAsync(RemoteResponse<List<RemoteEventCategory>> response,
                                                                CancellationToken token)
        {            
            var eventCategories = new List<EventCategory>();
            foreach (RemoteEventCategory remote in response.Result)
            {
                EventCategory ec = ConvertCategories(remote);
                eventCategories.Add(ec);             
            }

            Logger.Info("Event categories were updated");
            // The flag is set before the rows are replaced and before subscribers hear of the new
            // list.
            await UpdateCheckoutFeatureSupportedFlagAsync(eventCategories);
            await UpdateCategories(eventCategories);
            onNewEventCategories.Invoke(new EventCategories(eventCategories));
            MessageBus.Default.Post(OrganizationConnection.OrganizationConnectionChangedEvent);
            // Returns 0 instead of any value from the response, which carries no checkpoint.
            return 0;
        }

        private async Task UpdateCheckoutFeatureSupportedFlagAsync(List<EventCategory> eventCatetories)
        {
            // Only an exact, case-sensitive Type of Checkout counts; e.g. types Alert and Checkout
            // give true, an empty list gives false.
            List<EventCategory> checkoutCtegory = eventCatetories.FindAll(delegate(EventCategory category)
            {
                return category.Type == "Checkout";
            });

            if(checkoutCtegory.Count > 0)
            {
                OrganizationConnection.Instance.Configuration.IsCheckoutFeatureSupported = true;
            }
            else
            {
                OrganizationConnection.Instance.Configuration.IsCheckoutFeatureSupported = false;
            }
            // The flag is written on the shared OrganizationConnection.Instance configuration and
            // saved, then copied to this poller's conn so both hold the same value.
            await dao.Update(OrganizationConnection.Instance.Configuration);
            conn.Configuration.IsCheckoutFeatureSupported = OrganizationConnection.Instance.Configuration.IsCheckoutFeatureSupported;
        }

        private EventCategory ConvertCategories(RemoteEventCategory eventCategoriesResult)
        {
            // OrganizationId comes from the connection, not the remote data, tying each row to the
            // organization LoadCategories and UpdateCategories filter by.
            return new EventCategory
            {
                Default = eventCategoriesResult.Default,
                Description = eventCategoriesResult.Description,
                RemoteId = eventCategoriesResult.Id,
                Image = eventCategoriesResult.Image,
                ImageType = eventCategoriesResult.ImageType,
                Message = eventCategoriesResult.Message,
                Provider = eventCategoriesResult.Provider,
                ScenarioCommonName = eventCategoriesResult.ScenarioCommonName,
                ScenarioId = eventCategoriesResult.ScenarioId,
                Severity = eventCategoriesResult.Severity,
                Title = eventCategoriesResult.Title,
                Type = eventCategoriesResult.Type,
                OrganizationId = conn.Configuration.Id
            };
        }

        protected override void HandleError(Exception e)
        {
            errorHandler.Handle(e, Error.UnknownGeneric);
        }
    }
}
