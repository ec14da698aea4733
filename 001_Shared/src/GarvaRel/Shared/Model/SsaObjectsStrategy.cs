/*
 * Keeps the organization's in-memory list of SSA objects in step with the server and the local
 * database. InitAsync loads stored objects and media, then starts a poller; when the map is
 * enabled, the poller feeds each fetched batch into UpdateSsaObjects, and otherwise on-demand
 * requests fetch through the service directly. Each update queues icon, thumbnail and media
 * downloads, stops if nothing changed, rewrites stored containers and alert-attachment rows, swaps
 * the list and raises OnUpdateHandler. Requests are serialized by an async lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Pollers;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Shared.Model
{
    public class SsaObjectsStrategy : ISsaObjectsStrategy, IDisposable
    {
        private readonly IPoller poller;
        private readonly OrganizationService service;
        private readonly Organization organization;
        private readonly IDao dao;
        private readonly bool polling;
        private readonly MediaRepository mediaRepository;
        /// <summary>
        /// Serializes RequestSsaObjectsAsync so two requests cannot check, fetch and update at the
        /// same time.
        /// </summary>
        private readonly AsyncLock requestLock = new AsyncLock();
        /// <summary>
        /// Replaced wholesale by InitAsync and by each changed update rather than edited in place;
        /// DidChange compares incoming batches against it.
        /// </summary>
        private List<SsaObject> all = new List<SsaObject>();
        private bool tempUserLocationPreference;
        private bool tempShowDeviceLocationDialog;
        private static readonly RemoteIdSsaObjectComparer remoteIdSsaObjectComparer = new RemoteIdSsaObjectComparer();
        public List<SsaObject> All
        {
            get
            {
                return all;
            }
        }

        public bool SsaEnabled { get { return true; } }
        event Action onUpdateHandler;
        /// <summary>
        /// Adding a handler also invokes it once at once, so a new subscriber sees the current
        /// state without waiting for the next update; removing one does not invoke it.
        /// </summary>
        public event Action OnUpdateHandler
        {
            add
            {
                onUpdateHandler += value;
                value();
            }
            remove
            {
                onUpdateHandler -= value;
            }
        }

        /// <summary>
        /// False until the first DidChange call, which then reports a change unconditionally, so
        /// the first batch is always saved and published.
        /// </summary>
        bool didDraw;
        public SsaObjectsStrategy(OrganizationConnection organizationConnection, MediaRepository mediaRepository)
        {
            this.mediaRepository = mediaRepository;
            organization = organizationConnection.Configuration;
            service = new OrganizationService(organizationConnection.Server.User, organization.RemotePssUrl);
            dao = DiContainer.Default.Resolve<IDao>();
            // With the map enabled, a real poller calls UpdateSsaObjects with each batch.
            // Otherwise a DummyPoller is used and polling stays false, which makes
            // RequestSsaObjectsAsync fetch through the service itself.
            if (organization.IsMapEnabled)
            {
                Logger.Info("Map is enabled. Initializing SsaObjectPoller.");
                poller = new SsaObjectsPoller(organization, organizationConnection.Server, UpdateSsaObjects);
                polling = true;
                // Added to the backing delegate directly, not through the event accessor, so it
                // does not run at construction; it runs on each published update and re-reads the
                // interval from the configuration then.
                onUpdateHandler += () => poller.ChangeInterval(organizationConnection.Configuration.GetSsaObjectsInterval);
            }
            else
            {
                Logger.Info("Map is disabled. Will not initialize SsaObjectPoller.");

                poller = new DummyPoller();
                polling = false;
            }
        }


        /// <summary>
        /// Loads stored state before starting the poller, so the first polled batch is compared
        /// against objects already in the database.
        /// </summary>
        public async Task InitAsync()
        {
            all = await LoadSsaObjectsAsync();
            await poller.StartAsync();
        }

        private async Task<List<SsaObject>> LoadSsaObjectsAsync()
        {
            // Only this organization's rows are read; the media list seeds the repository, and
            // each stored container yields its wrapped object.
            var medias = await dao.FindAll<SsaMedia>(m => m.OrganizationId == organization.Id);
            mediaRepository.Init(medias.ToList());
            var ssaObjectContainers = await dao.FindAll<SsaObjectContainer>(so => so.OrganizationId == organization.Id);
            var objs = ssaObjectContainers.Select(c => c.SsaObject).ToList();
            return objs;
        }


        /// <summary>
        /// Replaces this organization's stored containers with the deduplicated batch, deleting
        /// before inserting, then records alert attachment rows. The two organization flags are
        /// captured first and written back after the rewrite, so they end with their starting
        /// values.
        /// </summary>
        private async Task SaveSsaObjects(IEnumerable<SsaObject> ssaObjects)
        {
            var containers = ssaObjects.Distinct(remoteIdSsaObjectComparer).Select(o => new SsaObjectContainer(organization.Id, o));
            tempUserLocationPreference = organization.UserLocationPreference;
            tempShowDeviceLocationDialog = organization.ShowDeviceLocationDialog;
            await dao.DeleteAll<SsaObjectContainer>(c => c.OrganizationId == organization.Id);
            await dao.InsertAll(containers.ToList());
            organization.UserLocationPreference = tempUserLocationPreference;
            organization.ShowDeviceLocationDialog = tempShowDeviceLocationDialog;
            await saveAlertAttachmentList(ssaObjects);
        }
        /// <summary>
        /// Only Event, Shape and AlertAttachment objects carry attachments; any other type, or a
        /// null list, yields null, which the caller treats as nothing to record.
        /// </summary>
        private List<SsaAttachment> GetAttachments(SsaObject ssaObject)
        {
            if (ssaObject.Type == SsaObjectType.Event)
                return ((EventSsaObject)ssaObject).Attachments;
            if (ssaObject.Type == SsaObjectType.Shape)
                return ((ShapeSsaObject)ssaObject).Attachments;
            if (ssaObject.Type == SsaObjectType.AlertAttachment)
                return ((AlertAttachmentSsaObject)ssaObject).Attachments;
            return null;
        }
        /// <summary>
        /// For each object with attachments, finds an alert whose RawSsaObjects contains the
        /// object's remote id. Only if that alert has no rows yet does it write two rows per
        /// attachment, one for the media id and one for the thumbnail id. For example, three
        /// attachments give six rows, and later saves leave them unchanged.
        /// </summary>
        private async Task saveAlertAttachmentList(IEnumerable<SsaObject> ssaObjects)
        {
            foreach (var ssaObject in ssaObjects)
            {
                var ssaAttachments = GetAttachments(ssaObject);
                if (ssaAttachments != null)
                {
                    var alert = await dao.Find<Alert>(o => o.RawSsaObjects.Contains(ssaObject.RemoteId));
                    if (alert != null)
                    {
                        var alertattachments = await dao.FindAll<Model.AlertAttachmentList>(o => o.AlertRemoteId == alert.RemoteId);
                        if (alertattachments.Count() == 0)
                        {
                            foreach (var item in ssaAttachments)
                            {
                                Logger.Info($"Received Media Id:{item.MediaId} and Thumbnail Id:{item.ThumbnailId} of Alert Remote Id:{alert.RemoteId}");
                                var AlertAttachmentList = new Model.AlertAttachmentList(organization.Id, item.MediaId, alert.RemoteId);
                                await dao.Insert(AlertAttachmentList);
                                AlertAttachmentList = new Model.AlertAttachmentList(organization.Id, item.ThumbnailId, alert.RemoteId);
                                await dao.Insert(AlertAttachmentList);
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Reports a change if any incoming id is missing from all or has a different Checkpoint,
        /// or if any current object is absent from the batch. For example, with current {A@1, B@1},
        /// incoming {A@1, B@2} is true, incoming {A@1} is true, and an identical set is false.
        /// </summary>
        private bool DidChange(List<SsaObject> expandedObjects)
        {
            if (!didDraw)
            {
                didDraw = true;
                return true;
            }

            foreach (var newObject in expandedObjects)
            {
                var existingObject = all.SingleOrDefault(o => o.RemoteId == newObject.RemoteId);
                if (existingObject == null)
                {
                    return true;
                }
                if (existingObject.Checkpoint != newObject.Checkpoint)
                {
                    return true;
                }
            }
            foreach (var existingObject in all)
            {
                var newObject = expandedObjects.SingleOrDefault(o => o.RemoteId == existingObject.RemoteId);
                if (newObject == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deduplicates the batch and collects the ids referenced by alert and
        /// personnel-accountability events. It queues downloads before the change check, so media
        /// is queued even for unchanged batches.
        /// </summary>
        private async Task UpdateSsaObjects(IEnumerable<SsaObject> ssaObjects)
        {
            List<SsaObject> ssaAlertObjects = null;
            List<SsaObject> ssaNonAlertObjects = null;
            List<SsaObject> ssaObjectsToUpdate = null;
            var expandedObjects = ssaObjects.Distinct(remoteIdSsaObjectComparer).ToList();
            var ssaObjectIds = Shared.Utils.OrganizationConnection.Instance.Events.All
                .FindAll(x => x.Type == EventType.PersonnelAccountabilityEvent || x.Type == EventType.Alert)
                .Where(o => ((Alert)o).HasSsaObjects)
                .Select(o => ((Alert)o).SsaObjects).ToList();
            var lstSsaObjects = ssaObjectIds.SelectMany(l => l).Distinct().ToList();
            // AlertAttachment objects are kept only when some alert references them; with no
            // references, ssaAlertObjects stays null and every AlertAttachment object is left out
            // of the save.
            if (lstSsaObjects.Count > 0)
            {
                ssaAlertObjects = expandedObjects.FindAll(o => o.Type == SsaObjectType.AlertAttachment && lstSsaObjects.Contains(o.RemoteId));
                QueueMediaDownloads(ssaAlertObjects);
            }
            ssaNonAlertObjects = expandedObjects.FindAll(o => o.Type != SsaObjectType.AlertAttachment);
            QueueMediaDownloads(ssaNonAlertObjects);

            if (!DidChange(expandedObjects))
            {
                Logger.Verbose("SSA Objects - received objects from PSS but nothing changed");
                return;
            }

            // The saved set is the referenced alert attachments plus all non-alert objects, while
            // all is set to the full deduplicated batch, so unreferenced alert attachments stay in
            // memory but are not stored.
            if (ssaAlertObjects != null) ssaObjectsToUpdate = ssaAlertObjects;
            if (ssaNonAlertObjects != null)
            {
                if (ssaObjectsToUpdate == null)
                    ssaObjectsToUpdate = ssaNonAlertObjects;
                else
                    ssaObjectsToUpdate.AddRange(ssaNonAlertObjects);
            }
            await SaveSsaObjects(ssaObjectsToUpdate);
            all = expandedObjects;
            onUpdateHandler?.Invoke();
        }

        /// <summary>
        /// Under the lock, fetches only when some requested id is unknown. With polling on, it
        /// triggers a refresh whose batch arrives through the poller callback; otherwise it applies
        /// the service result here. For example, with {A, B} held, a request for [A] returns at
        /// once and one for [A, C] fetches.
        /// </summary>
        public async Task RequestSsaObjectsAsync(List<string> remoteIds)
        {
            using (await requestLock.Lock())
            {
                var ssaObjectsDictionary = all.ToDictionary(so => so.RemoteId, so => so);

                // Holds true when at least one requested id is missing, so the early return
                // happens only when every id is already present.
                var areAllInCache = remoteIds.Any(rid => !ssaObjectsDictionary.ContainsKey(rid));
                if (!areAllInCache)
                {
                    return;
                }

                if (polling)
                {
                    await poller.RefreshAsync();
                    return;
                }

                var remoteSsaObjects = (await service.GetSsaObjects()).Result;
                await UpdateSsaObjects(remoteSsaObjects.SsaObjects);
            }
        }

        /// <summary>
        /// Walks the batch twice: first icon resources and attachment thumbnails, then full
        /// attachment media, so every thumbnail is queued before any full media item from the same
        /// batch.
        /// </summary>
        private void QueueMediaDownloads(List<SsaObject> ssaObjects)
        {
            foreach (var ssaObject in ssaObjects)
            {
                QueueGeoObjectMediaDownloads(ssaObject.GeoObject);
                switch (ssaObject.Type)
                {
                    case SsaObjectType.Event:
                        QueueThumbnailDownloads(((EventSsaObject)ssaObject).Attachments);
                        break;
                    case SsaObjectType.Shape:
                        QueueThumbnailDownloads(((ShapeSsaObject)ssaObject).Attachments);
                        break;
                    case SsaObjectType.AlertAttachment:
                        QueueThumbnailDownloads(((AlertAttachmentSsaObject)ssaObject).Attachments);
                        break;
                }
            }
            foreach (var ssaObject in ssaObjects)
            {
                switch (ssaObject.Type)
                {
                    case SsaObjectType.Event:
                        QueueAttachmentDownloads(((EventSsaObject)ssaObject).Attachments);
                        break;
                    case SsaObjectType.Shape:
                        QueueAttachmentDownloads(((ShapeSsaObject)ssaObject).Attachments);
                        break;
                    case SsaObjectType.AlertAttachment:
                        QueueAttachmentDownloads(((AlertAttachmentSsaObject)ssaObject).Attachments);
                        break;
                }
            }
        }
        /// <summary>
        /// Skips attachments with an empty thumbnail id or not marked downloadable; a null list
        /// queues nothing.
        /// </summary>
        private void QueueThumbnailDownloads(List<SsaAttachment> attachments)
        {
            if (attachments == null) return;
            attachments.Where(a => !string.IsNullOrEmpty(a.ThumbnailId) && a.IsDownloadable).ToList()
                   .ForEach(a => mediaRepository.QueueResourceDownload(a.ThumbnailId, ResourceType.Media));
        }
        /// <summary>
        /// Queues the media id of every downloadable attachment, with no empty-id check.
        /// </summary>
        private void QueueAttachmentDownloads(List<SsaAttachment> attachments)
        {
            if (attachments == null) return;

            attachments.ForEach(a =>
            {
                if (!a.IsDownloadable) return;
                mediaRepository.QueueResourceDownload(a.MediaId, ResourceType.Media);
            });
        }

        /// <summary>
        /// Point styles and the start and end styles of polylines each contribute their icon
        /// resource; other geometry types and a null geometry queue nothing.
        /// </summary>
        private void QueueGeoObjectMediaDownloads(SsaGeoObject geoObject)
        {
            if (geoObject == null) return;
            switch (geoObject.Type)
            {
                case SsaGeoObjectType.Point:
                    var pointSsaGeoObject = (PointSsaGeoObject)geoObject;
                    QueuePointMediaDownloads(pointSsaGeoObject.Style);
                    break;
                case SsaGeoObjectType.Polyline:
                    var polylineSsaGeoObject = (PolylineSsaGeoObject)geoObject;
                    QueuePointMediaDownloads(polylineSsaGeoObject.StartPointStyle);
                    QueuePointMediaDownloads(polylineSsaGeoObject.EndPointStyle);
                    break;
            }
        }

        private void QueuePointMediaDownloads(SsaPointStyle style)
        {
            mediaRepository.QueueResourceDownload(style.IconResource, ResourceType.Icon);
        }

        /// <summary>
        /// Triggers a poller refresh without the cache check that RequestSsaObjectsAsync applies.
        /// </summary>
        public async Task RefreshSsaObjects()
        {
            await poller.RefreshAsync();
        }


        /// <summary>
        /// Async void lets callers fire without awaiting; the catch routes failures to
        /// LoggingErrorHandler because a caller cannot catch exceptions from an async void method.
        /// </summary>
        public async void RequestSsaObjects(List<string> remoteIds)
        {
            try
            {
                await RequestSsaObjectsAsync(remoteIds);
            }
            catch (Exception e)
            {
                LoggingErrorHandler.Handle(e);
            }
        }
        /// <summary>
        /// Disposes the poller created in the constructor, real or dummy.
        /// </summary>
        public void Dispose()
        {
            poller.Dispose();
        }
    }
}
