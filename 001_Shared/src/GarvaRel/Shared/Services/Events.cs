/*
 * Keeps one organization's events in memory as two lists, rawEvents and the aggregatedEvents built
 * from them, loaded from the IDao store and kept in step with it. Alerts arrive through
 * SaveAlerts/AddAlerts, and other events arrive through AddEvent. Every change follows the same
 * pattern: take updateEventListLock, copy rawEvents, write to the store, swap in new lists through
 * UpdateEventLists, release the lock, then notify subscribers. Personnel accountability alerts are
 * grouped by PersonnelAccountabilityInfo.RemoteId, where an "opr" target stands alone and "usr"
 * targets count as siblings. The lists are first assigned by InitAsync, so members that read them
 * depend on it having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Pollers;
using GarvaRel.Shared.Utils;
using Shared.Interface;
using Shared.Services;

namespace GarvaRel.Shared.Services
{
    public class Events : IDisposable
    {
        /// <summary>
        /// Used only by LoadAndDeleteEvents: an event whose Start lies more than 14 days before the
        /// current UTC time is deleted on load, so one started 15 days ago is removed and one
        /// started 13 days ago is kept.
        /// </summary>
        private readonly TimeSpan EventDaysLifeTime = TimeSpan.FromDays(14);
        /// <summary>
        /// Turns rawEvents into aggregatedEvents each time UpdateEventLists runs.
        /// </summary>
        private readonly EventsAggregator eventsAggregator = new EventsAggregator();
        /// <summary>
        /// Held by every method that writes to the store and swaps the lists. Readers such as All,
        /// FindAlert and IsRead do not take it.
        /// </summary>
        private AsyncLock updateEventListLock = new AsyncLock();

        //using volatile keyword because there are threads that may not get the updated list of events periodically or reads from cache
        private volatile List<OrganizationRelatedEvent> rawEvents;
        /// <summary>
        /// Always derived from rawEvents, never edited in place; both lists are replaced together
        /// in UpdateEventLists.
        /// </summary>
        private volatile List<OrganizationRelatedEvent> aggregatedEvents;

        /// <summary>
        /// Built with this instance and started only in InitAsync; its interval follows the
        /// connection's configuration.
        /// </summary>
        private readonly AlertsPoller alertsPoller;
        private readonly IDao dao;
        /// <summary>
        /// Taken from the connection configuration Id; it scopes every DAO query and is checked or
        /// stamped in AddEvent.
        /// </summary>
        private readonly int organizationId;
        private readonly OrganizationConnection connection;
        private readonly MediaRepository mediaRepository;

        /// <summary>
        /// For a personnel accountability alert with an "opr" target, the alert's own flag decides.
        /// For any other target it counts as read only when no "usr" sibling with the same
        /// accountability RemoteId is unread. For example, two siblings with one unread give false,
        /// and no siblings at all give true, because Any over an empty sequence is false. The
        /// target compare ignores case and surrounding spaces.
        /// </summary>
        public bool IsRead(Alert alert)
        {
            // personnel account standard alert
            var paEvent = alert as PersonnelAccountabilityEvent;
            if (paEvent != null)
            {
                // only one organization should be marked as read (Although should updated multiple sibling alerts)
                if (paEvent.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("opr"))
                {
                    return alert.IsRead;
                }

                // look for any matching alerts. If not found then it is read
                return !FindPersonnelAccountabilityEvents(paEvent).Any(e => !e.IsRead);
            }

            return alert.IsRead;
        }

        /// <summary>
        /// Searches rawEvents, not the aggregated list, and returns a lazy query that reads
        /// whichever list is current when it is enumerated.
        /// </summary>
        private IEnumerable<PersonnelAccountabilityEvent> FindPersonnelAccountabilityEvents(PersonnelAccountabilityEvent paEvent)
        {
            return rawEvents.OfType<PersonnelAccountabilityEvent>().Where((e) =>
            {
              return e.PersonnelAccountabilityInfo.RemoteId == paEvent.PersonnelAccountabilityInfo.RemoteId
                    && e.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("usr");
            });
        }

        /// <summary>
        /// Hands out a copy so callers can enumerate it while the field is swapped for a new list.
        /// </summary>
        public List<OrganizationRelatedEvent> All => new List<OrganizationRelatedEvent>(aggregatedEvents);
        /// <summary>
        /// Counts each raw alert by its own flag, so every unread "usr" sibling is counted
        /// separately, unlike IsRead.
        /// </summary>
        public int UnreadAlertsCount => rawEvents.OfType<Alert>().Count(a => !a.IsRead);

        /// <summary>
        /// Matches tracking events of the Start type that are still in progress; shared by
        /// NumberOfTrackingEvents and ActiveTrackingEvent.
        /// </summary>
        private Func<TrackingEvent, bool> TrackingEventsFilter() => a => a.TrackingEventType == TrackingEventType.Start && a.Status == UserEventStatus.InProgress;

        /// <summary>
        /// Marks a personnel accountability alert as read.
        /// For user targeted alerts all sibling alerts with the same accountability id are marked as read.
        /// </summary>
        /// <param name="ev">PersonnelAccountabilityEvent which needs to be marked as read.</param>
        public async Task MarkAlertAsReadAsync(PersonnelAccountabilityEvent ev)
        {

            var remoteId = ev.PersonnelAccountabilityInfo.RemoteId;
            var didChange = false;
            using (await updateEventListLock.Lock())
            {
                // only one organization should be marked as read (Although should updated multiple sibling alerts)
                if (ev.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("opr"))
                {
                    if (ev.IsRead)
                    {
                        return;
                    }

                    ev.IsRead = true;
                    didChange = true;
                    await dao.Update(ev);
                }
                else
                {
                    // match sibling alerts with same remoteid and is target users.
                    var found = rawEvents.OfType<PersonnelAccountabilityEvent>().Where(pa => pa.PersonnelAccountabilityInfo.RemoteId == remoteId
                                                                                             && pa.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("usr"))
                                                                                             .ToList();
                    foreach (var match in found)
                    {
                        if (!match.IsRead)
                        {
                            match.IsRead = true;
                            didChange = true;
                        }
                    }

                    await dao.InsertOrReplaceAll(found);
                }
            }

            // Handlers run after the lock is released and only when a flag actually changed;
            // passing false means OnNewEvent is not raised.
            if (didChange)
            {
                ActivateHandlers(false);
            }
        }

        /// <summary>
        /// Marks an Alert as read, saves it to the DB and notifies the listeners.
        /// </summary>
        /// <param name="alert">Alert which needs to be marked as read.</param>
        public async Task MarkAlertAsReadAsync(Alert alert)
        {
            // The overload is chosen at compile time, so a personnel accountability alert held in
            // a variable typed as Alert lands here and skips the sibling logic. This version
            // writes and notifies even when the alert was already read.
            using (await updateEventListLock.Lock())
            {
                alert.IsRead = true;
                await dao.Update(alert);
            }

            ActivateHandlers(false);
        }

        /// <summary>
        /// Reloads this alert's attachment rows from the store and attaches them to the in-memory
        /// alert. The cast relies on FindAll returning a List&lt;AlertAttachmentFile&gt; instance.
        /// SingleOrDefault throws if two raw alerts share the remote id within this organization.
        /// No handlers are fired afterwards.
        /// </summary>
        public async Task UpdateAlertAttachment(string remoteId)
        {
            using (await updateEventListLock.Lock())
            {
                IEnumerable<AlertAttachmentFile> attachments = await dao.FindAll<AlertAttachmentFile>(o => (o.AlertRemoteId == remoteId) && (o.OrganizationId == organizationId));
                if (attachments != null)
                {
                    var tmpRawEvents = new List<OrganizationRelatedEvent>(rawEvents);
                    var alert = rawEvents.OfType<Alert>().SingleOrDefault(o => (o.RemoteId == remoteId) && (o.OrganizationId == organizationId));
                    if (alert == null)
                    {
                        return;
                    }

                    // Removing and re-adding moves the alert to the end of the copied list; the
                    // aggregator then runs again over the new list.
                    tmpRawEvents.Remove(alert);
                    alert.AlertAttachments = (List<AlertAttachmentFile>)attachments;
                    tmpRawEvents.Add(alert);
                    UpdateEventLists(tmpRawEvents);
                }
            }
        }

        public int NumberOfTrackingEvents => aggregatedEvents.OfType<TrackingEvent>().Count(TrackingEventsFilter());

        public TrackingEvent ActiveTrackingEvent => aggregatedEvents.OfType<TrackingEvent>().FirstOrDefault(TrackingEventsFilter());

        /// <summary>
        /// Virtual; picks the first in-progress check-in from the aggregated list, or returns null
        /// when there is none.
        /// </summary>
        public virtual CheckinEvent ActiveCheckInEvent => aggregatedEvents.OfType<CheckinEvent>()
                                                                    .FirstOrDefault(a => a.Status == UserEventStatus.InProgress);

        public event Action OnNewEvent;
        /// <summary>
        /// A handler is called right after it is added, synchronously on the subscriber's thread,
        /// so a new subscriber renders the current state at once.
        /// </summary>
        public event Action OnUpdateHandler
        {
            add { onUpdateHandler += value; value(); }
            remove { onUpdateHandler -= value; }
        }

        /// <summary>
        /// Backing event behind OnUpdateHandler; ActivateHandlers and AddAlerts invoke it directly.
        /// </summary>
        private event Action onUpdateHandler;

        /// <summary>
        /// The DAO comes from the DI container. The poller is created here but not started, and
        /// each connection update resets its interval from the configuration's GetAlertsInterval.
        /// </summary>
        public Events(OrganizationConnection connection, MediaRepository mediaRepository)
        {
          dao = DiContainer.Default.Resolve<IDao>();
          alertsPoller = new AlertsPoller(connection.Server, connection.Configuration, this);
          connection.OnUpdateHandler += () => alertsPoller.ChangeInterval(connection.Configuration.GetAlertsInterval);
          organizationId = connection.Configuration.Id;
          this.connection = connection;
          this.mediaRepository = mediaRepository;
        }

        /// <summary>
        /// The order matters: the lists must exist before FailEventsAndMediaInProgress reads All
        /// and before the poller can deliver alerts. Stored attachments go to the media repository
        /// last.
        /// </summary>
        public async Task InitAsync()
        {
          UpdateEventLists(await LoadEvents());
          FailEventsAndMediaInProgress();
          await alertsPoller.StartAsync();
          await LoadAlertAttachmentAsync();
        }

        /// <summary>
        /// Looks in rawEvents, where SingleOrDefault throws if more than one alert has this remote
        /// id. An "opr" target is returned as found. A "usr" target is replaced by the matching
        /// entry from aggregatedEvents, which can be null.
        /// </summary>
        public Alert FindAlert(string remoteId)
        {
            var alert = rawEvents.OfType<Alert>().SingleOrDefault(a => a.RemoteId == remoteId);
            if (alert == null)
            {
                return null;
            }

            Logger.Verbose($"Find Alert: {alert.Type} {remoteId}");
            if (alert.Type == EventType.PersonnelAccountabilityEvent)
            {
                var paEvent = (PersonnelAccountabilityEvent)alert;
                Logger.Verbose($"Find Alert: {paEvent.PersonnelAccountabilityInfo.Target}_{paEvent.PersonnelAccountabilityInfo.Type} {paEvent.RemoteId}_{paEvent.PersonnelAccountabilityInfo.RemoteId}");
                if (paEvent.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("opr"))
                {
                    return alert;
                }

                // found one one must return the parent if it exists
                alert = FindParentAlert((PersonnelAccountabilityEvent)alert);
            }

            return alert;
        }

        /// <summary>
        /// Searches aggregatedEvents rather than rawEvents, so the result is the entry the
        /// aggregator kept for this accountability id, and SingleOrDefault throws if it kept more
        /// than one.
        /// </summary>
        private Alert FindParentAlert(PersonnelAccountabilityEvent paEvent)
        {
            var paId = paEvent.PersonnelAccountabilityInfo.RemoteId;
            return aggregatedEvents.OfType<PersonnelAccountabilityEvent>().SingleOrDefault(e => e.PersonnelAccountabilityInfo.RemoteId == paId
                                                                                                && e.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("usr"));
        }

        /// <summary>
        /// Works only on the store, type by type for this organization, then removes every
        /// EventUserStatuses row. The in-memory lists stay as they are.
        /// </summary>
        public async Task DeleteEvents()
        {
            await DeleteEvents<Alert>();
            await DeleteEvents<CheckinEvent>();
            await DeleteEvents<CheckoutEvent>();
            await DeleteEvents<ReportEvent>();
            await DeleteEvents<EmergencyEvent>();
            await DeleteEvents<PublishEvent>();
            await DeleteEvents<TrackingEvent>();
            await dao.DeleteAll<EventUserStatuses>();
        }

        private async Task DeleteEvents<TEvent>() where TEvent : OrganizationRelatedEvent, new()
        {
            var toDelete = await dao.FindAll<TEvent>(e => e.OrganizationId == organizationId);
            await dao.DeleteAll(toDelete);
        }

        /// <summary>
        /// SSA Objects are returned in alert summaries. They are retreived individually
        /// and are stored with the alert summaries.
        /// This method checks which objects are needed, then calls the SsaRepository
        /// to retreive them in the background.
        /// </summary>
        /// <param name="alert"></param>
        private void RequestSsaObjects(Alert alert)
        {
            // The connection's SsaObjects repository receives only alerts flagged HasSsaObjects.
            if (alert.HasSsaObjects)
            {
                connection.SsaObjects.RequestSsaObjects(alert.SsaObjects);
            }
        }

        public async Task RefreshAsync()
        {
            await alertsPoller.RefreshAsync();
        }

        /// <summary>
        /// Loads this organization's events of one type, deletes the ones older than
        /// EventDaysLifeTime from the store and returns the rest.
        /// </summary>
        private async Task<IEnumerable<TEvent>> LoadAndDeleteEvents<TEvent>() where TEvent : OrganizationRelatedEvent, new()
        {
            var events = (await dao.FindAll<TEvent>(e => e.OrganizationId == organizationId)).ToList();

            var oldEvents = events.Where(x => (DateTime.UtcNow - x.Start) > EventDaysLifeTime);
            await dao.DeleteAll(oldEvents);

            return events.ToList().Except(oldEvents);
        }

        /// <summary>
        /// Alerts, personnel accountability events and connection events are loaded without the age
        /// purge; the other user event types go through LoadAndDeleteEvents.
        /// </summary>
        private async Task<List<OrganizationRelatedEvent>> LoadEvents()
        {
            var newEvents = new List<OrganizationRelatedEvent>();
            newEvents.AddRange(await dao.FindAll<Alert>(a => a.OrganizationId == organizationId));
            newEvents.AddRange(await dao.FindAll<PersonnelAccountabilityEvent>(a => a.OrganizationId == organizationId));
            newEvents.AddRange(await LoadAndDeleteEvents<CheckinEvent>());
            newEvents.AddRange(await LoadAndDeleteEvents<CheckoutEvent>());
            newEvents.AddRange(await dao.FindAll<ConnectedToOrganizationEvent>(a => a.OrganizationId == organizationId));
            newEvents.AddRange(await LoadAndDeleteEvents<ReportEvent>());
            newEvents.AddRange(await LoadAndDeleteEvents<EmergencyEvent>());
            newEvents.AddRange(await LoadAndDeleteEvents<PublishEvent>());
            newEvents.AddRange(await LoadAndDeleteEvents<TrackingEvent>());
            return newEvents;
        }

        /// <summary>
        /// Subscribers are notified only when SaveAlerts reports an insert or update; OnNewEvent is
        /// never raised from here.
        /// </summary>
        public async Task AddAlerts(IEnumerable<Alert> alerts)
        {
            if (!await SaveAlerts(alerts))
            {
                return;
            }

            if (onUpdateHandler != null)
            {
                onUpdateHandler();
            }
        }

        /// <summary>
        /// The row is deleted from the store first; then List.Remove drops the first element equal
        /// to orgEvent from the copy before the lists are swapped.
        /// </summary>
        public async Task RemoveEvent<TEvent>(TEvent orgEvent) where TEvent : OrganizationRelatedEvent
        {
            using (await updateEventListLock.Lock())
            {
                await dao.Delete(orgEvent);
                var tmpRawEvents = new List<OrganizationRelatedEvent>(rawEvents);
                tmpRawEvents.Remove(orgEvent);
                UpdateEventLists(tmpRawEvents);
            }

            ActivateHandlers(false);
        }

        /// <summary>
        /// The update handlers always run; OnNewEvent runs only for a newly added event.
        /// </summary>
        private void ActivateHandlers(bool isNewEvent)
        {
            if (onUpdateHandler != null)
            {
                onUpdateHandler();
            }

            if (isNewEvent)
            {
                OnNewEvent?.Invoke();
            }
        }

        /// <summary>
        /// An OrganizationId of 0 is taken as unset and stamped with this connection's id. Any
        /// other mismatch throws, so with organizationId 7 an event carrying 0 becomes 7 and one
        /// carrying 5 is rejected. An Id of 0 marks the event as new; only new events are appended.
        /// Existing ones are re-saved, and the lists are rebuilt so aggregation reflects their
        /// changes.
        /// </summary>
        public virtual async Task AddEvent<TEvent>(TEvent orgEvent) where TEvent : OrganizationRelatedEvent
        {
            if (orgEvent.OrganizationId == 0)
            {
                orgEvent.OrganizationId = organizationId;
            }
            else if (orgEvent.OrganizationId != organizationId)
            {
                throw new InvalidOperationException(string.Format(Res.errors.wrong_ord_id_current_connect_to, orgEvent.OrganizationId, organizationId));
            }

            bool isNewEvent = orgEvent.Id == 0;
            using (await updateEventListLock.Lock())
            {
                await dao.InsertOrReplace(orgEvent);

                var tmpRawEvents = new List<OrganizationRelatedEvent>(rawEvents);
                if (isNewEvent)
                {
                    tmpRawEvents.Add(orgEvent);
                }

                UpdateEventLists(tmpRawEvents);
            }
            ActivateHandlers(isNewEvent);
        }

        /// <summary>
        /// Every caller passes a freshly built list, never the current one, so code still
        /// enumerating the previous lists is not affected.
        /// </summary>
        private void UpdateEventLists(List<OrganizationRelatedEvent> tmpRawEvents)
        {
            rawEvents = tmpRawEvents;
            aggregatedEvents = eventsAggregator.Aggregate(rawEvents);
        }

        /// <summary>
        /// True only in a DEBUG environment for an alert whose title equals Alert.ForceCrashTitle.
        /// </summary>
        private bool IsCrashingAlert(Alert alert)
        {
            if (DiContainer.Default.Resolve<IEnvironment>().IsDEBUG && alert.Title == Alert.ForceCrashTitle)
            {
                Logger.Warn($"Found alert with crash title. App will crash. Alert remote id: [{alert.RemoteId}]");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Throws CrashTheAppException only when the environment is DEBUG and a crashing alert was
        /// seen.
        /// </summary>
        private void CrashIfNeeded(bool shouldCrash)
        {
            if (DiContainer.Default.Resolve<IEnvironment>().IsDEBUG && shouldCrash)
            {
                Logger.Warn("Crashing the app");
                throw new CrashTheAppException("Oh my, I don't feel so well, I think I'm going to crash...");
            }
        }

        /// <summary>
        /// Save Alerts to DB.
        /// This method also checks Alert PurgeTime before saving, since we are getting the alerts whose Dismiss Time is not passed.
        /// At some point PurgeTime for the alerts might already have passed hence we should not save those alerts.
        /// </summary>
        private async Task<bool> SaveAlerts(IEnumerable<Alert> alerts)
        {
            // If we insert/update at least one alert, then we will notify that
            // there has been an update
            bool didWork = false;
            // Overwritten on each inserted alert, so it reflects the most recently inserted one.
            var foundCrashingAlert = false;
            using (await updateEventListLock.Lock())
            {
                var tmpRawEvents = new List<OrganizationRelatedEvent>(rawEvents);
                foreach (var alert in alerts)
                {
                    // The purge threshold is fetched again for each alert. An alert whose End
                    // difference is 90 against a threshold of 60 is skipped; one at 30 is saved.
                    int alertEndedTimeInMins = alert.End.GetCurrentDiffInMinutes();
                    double purgeMinutes = await UpdateDB.GetDefaultAlertPurgeTime();
                    //check if alert already passed the purgeTime inserted already in db hence don't save.
                    if (alertEndedTimeInMins >= purgeMinutes)
                    {
                        Logger.Verbose($"Alert Not Inserted in DB, PurgeMinuteThreshold=[{purgeMinutes}] RemoteId=[{alert.RemoteId}] MessageId=[{alert.MessageId}]");
                        continue;
                    }

                    // The match is made against the working copy, so when one batch holds two
                    // alerts with the same remote id, the second updates the one just inserted.
                    var oldAlert = tmpRawEvents.OfType<Alert>().FirstOrDefault(a => a.RemoteId == alert.RemoteId);
                    if (oldAlert != null)
                    {
                        // An update counts as work even when UpdateAlert deletes an archived
                        // alert.
                        await UpdateAlert(tmpRawEvents, oldAlert, alert);
                        didWork = true;
                    }
                    else
                    {
                        if (await InsertAlert(tmpRawEvents, alert))
                        {
                            didWork = true;
                            foundCrashingAlert = IsCrashingAlert(alert);
                        }
                    }
                }

                // The crash is thrown before the lists are swapped, while the store writes for
                // this batch have already been made.
                CrashIfNeeded(foundCrashingAlert);
                UpdateEventLists(tmpRawEvents);
            }

            return didWork;
        }

        /// <summary>
        /// Stores only attachments not yet saved for this organization, alert and MainMediaId,
        /// stamping each with the alert's remote id and the organization. It then queues downloads
        /// for all of the alert's attachments. Any exception is logged and swallowed, so saving the
        /// alert itself goes on.
        /// </summary>
        private async Task SaveAlertAttachmentFiles(Alert alert)
        {
            try
            {
                if (alert.AlertAttachments == null)
                {
                    return;
                }

                if (alert.AlertAttachments.Count > 0)
                {
                    foreach (var alertAttachmentFile in alert.AlertAttachments)
                    {
                        var exists = await dao.Find<AlertAttachmentFile>(o => (o.OrganizationId == organizationId) && (o.AlertRemoteId == alert.RemoteId) && (o.MainMediaId == alertAttachmentFile.MainMediaId));

                        if (exists == null)
                        {
                            alertAttachmentFile.AlertRemoteId = alert.RemoteId;
                            alertAttachmentFile.OrganizationId = organizationId;

                            Logger.Verbose($"Saving Attachment corresponding to Alert Id {alert.RemoteId}, Media Id {alertAttachmentFile.MainMediaId} and Thumbnail Id {alertAttachmentFile.ThumbnailId}");
                            await dao.Insert(alertAttachmentFile);
                        }
                    }

                    RequestAlertAttachment(alert.AlertAttachments);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error in saving Alert Attachment:" + e.Message);
            }
        }

        /// <summary>
        /// Each attachment is queued twice: once for its main media and once for its thumbnail.
        /// </summary>
        private void RequestAlertAttachment(List<AlertAttachmentFile> attachments)
        {
            QueueAlertMainMediaDownloads(mediaRepository, attachments);
            QueueAlertThumbnailDownloads(mediaRepository, attachments);
        }

        private void QueueAlertMainMediaDownloads(MediaRepository mediaRepository, List<AlertAttachmentFile> attachments)
        {
            if (attachments == null)
            {
              return;
            }

            // Each download is keyed by the attachment's own AlertRemoteId, which
            // SaveAlertAttachmentFiles sets before the row is first stored.
            attachments.ForEach(a => mediaRepository.QueueAttachmentResourceDownload(a.AlertRemoteId, a.MainMediaId, AlertAttachmentFileDownloader.AlertAttachmentFileType.MainMedia));
        }

        private void QueueAlertThumbnailDownloads(MediaRepository mediaRepository, List<AlertAttachmentFile> attachments)
        {
            if (attachments == null)
            {
              return;
            }

            attachments.ForEach(a => mediaRepository.QueueAttachmentResourceDownload(a.AlertRemoteId, a.ThumbnailId, AlertAttachmentFileDownloader.AlertAttachmentFileType.ThumbnailMedia));
        }

        /// <summary>
        /// Seeds the media repository with every stored attachment of this organization.
        /// </summary>
        private async Task LoadAlertAttachmentAsync()
        {
            IEnumerable<AlertAttachmentFile> loadedAttachments = await dao.FindAll<AlertAttachmentFile>(m => m.OrganizationId == organizationId);
            mediaRepository.Init(loadedAttachments.ToList());
        }

        /// <summary>
        /// Merges only when the counts differ, appending new attachments whose MainMediaId is not
        /// already stored. For example, stored [A, B] and incoming [A, B, C] give [A, B, C], while
        /// equal counts return the stored list unchanged. The stored list is modified in place and
        /// returned.
        /// </summary>
        private List<AlertAttachmentFile> UpdateAlertAttachments(List<AlertAttachmentFile> alertAttachments, Alert newAlert)
        {
            if (alertAttachments.Count != newAlert.AlertAttachments.Count)
            {
                foreach (var newAttachment in newAlert.AlertAttachments)
                {
                    var attachment = alertAttachments.Find(o => (o.MainMediaId == newAttachment.MainMediaId));

                    if (attachment == null)
                    {
                        alertAttachments.Add(newAttachment);
                    }
                }
            }

            return alertAttachments;
        }

        /// <summary>
        /// An archived status deletes the alert: its attachments are purged through the SSA path
        /// when SsaHelper reports media and through the alert path otherwise, then it is removed
        /// from the store and the working list. In any other case the existing instance is updated
        /// from newAlert, so the object already in the list stays the same reference.
        /// </summary>
        private async Task UpdateAlert(List<OrganizationRelatedEvent> events, Alert alert, Alert newAlert)
        {
            if (newAlert.Status == AlertStatus.Archived)
            {
                Logger.Verbose($"Deleting archived alert, RemoteId=[{alert.RemoteId}]");
                if (SsaHelper.HasMediaAttachment(alert))
                {
                    await UpdateDB.PurgeAttachmentsFromSSA(alert);
                }
                else
                {
                    await UpdateDB.PurgeAttachmentsFromAlert(alert);
                }

                await dao.Delete(alert);
                events.Remove(alert);
                return;
            }

            // The message is only built when this check passes, which keeps the string work out of
            // normal runs.
            if (Logger.MinimalSeverityForLogging >= Severity.Verbose)
            {
                var paEvent = alert as PersonnelAccountabilityEvent;
                var messageArray = new[] { $"Updating alert status [{alert.Status}] => [{newAlert.Status}], ",
                                           $"RemoteId=[{alert.RemoteId}, oldEndDate=[{alert.End}], newEndDate=[{newAlert.End}], ",
                                           $"title=[{alert.Title}], isPa=[{alert.Type == EventType.PersonnelAccountabilityEvent}], ",
                                           "PaEventId=[", paEvent?.PersonnelAccountabilityInfo?.RemoteId, "], PaTitle=[", paEvent?.PersonnelAccountabilityInfo?.Title, "]"};
                Logger.Verbose(string.Concat(messageArray));
            }

            IEnumerable<AlertAttachmentFile> attachments = await dao.FindAll<AlertAttachmentFile>(o => (o.AlertRemoteId == alert.RemoteId) && (o.OrganizationId == organizationId));

            // Stored attachments are merged into the incoming alert before alert.Update applies
            // it.
            if ((attachments != null) && (attachments.ToList().Count > 0))
            {
                newAlert.AlertAttachments = UpdateAlertAttachments(attachments.ToList(), newAlert);
            }

            alert.Update(newAlert);
            await dao.Update(alert);
            await SaveAlertAttachmentFiles(alert);
            RequestSsaObjects(alert);
        }

        /// <summary>
        /// Archived alerts are never inserted, and false means nothing was done. The alert is added
        /// to the working list before the store insert. When attachment rows already exist for its
        /// remote id, they replace the incoming ones, with the same reliance on FindAll returning a
        /// List.
        /// </summary>
        private async Task<bool> InsertAlert(List<OrganizationRelatedEvent> events, Alert alert)
        {
            if (alert.Status == AlertStatus.Archived)
            {
                return false;
            }

            events.Add(alert);
            IEnumerable<AlertAttachmentFile> attachments = await dao.FindAll<AlertAttachmentFile>(o => (o.AlertRemoteId == alert.RemoteId) && (o.OrganizationId == organizationId));

            if ((attachments != null) && (attachments.ToList().Count > 0))
            {
                alert.AlertAttachments = (List<AlertAttachmentFile>)attachments;
            }

            await dao.Insert(alert);
            await SaveAlertAttachmentFiles(alert);
            RequestSsaObjects(alert);
            return true;
        }

        /// <summary>
        /// Only the poller is disposed; the event subscription made in the constructor stays in
        /// place.
        /// </summary>
        public void Dispose()
        {
            alertsPoller.Dispose();
        }

        /// <summary>
        /// Runs once during InitAsync, on the copies from All, and changes objects in memory only,
        /// without writing to the store. Pending events other than tracking events become Failed.
        /// For completed events with a report that has media in progress, each in-progress media
        /// item becomes Failed.
        /// </summary>
        private void FailEventsAndMediaInProgress()
        {
            //Changing Status of any previous Pending Tracking/Checkin Event
            var eventWithStatus = All.OfType<EventWithStatus>()?.ToList();
            if ((eventWithStatus != null) && (eventWithStatus.Count > 0))
            {
                foreach (var e in eventWithStatus.FindAll(e => (e.OrganizationId == organizationId) && (e.Status == UserEventStatus.Pending) && !(e is TrackingEvent)))
                {
                    e.Status = UserEventStatus.Failed;
                }
            }

            // Changing Status for 'On Going' media down
            var eventWithReport = All.OfType<EventWithReport>()?.ToList();
            if ((eventWithReport != null) && (eventWithReport.Count > 0))
            {
                foreach (var e in eventWithReport.FindAll(e => (e.OrganizationId == organizationId) && (e.Status == UserEventStatus.Completed) && e.HasMediaInProgress))
                {
                    e.Report.Media.FindAll(m => (m.Status == MediaStatus.InProgress)).ForEach(obj => obj.Status = MediaStatus.Failed);
                }
            }
        }
    }
}
