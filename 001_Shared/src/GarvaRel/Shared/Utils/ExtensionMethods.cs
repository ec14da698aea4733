/*
 * Static maintenance routines for the active organization's locally stored data. Each one resolves
 * the DAO from the DI container and looks the organization up by the active organization id from
 * Settings. They update the regional PSS URL, force live alerts to end, purge alerts and
 * accountability events that ended longer ago than the organization's purge interval, and delete
 * the media those events reference. Database changes are mirrored onto
 * OrganizationConnection.Instance so in-memory state matches the store. The two attachment purges
 * share one static async lock, and most routines catch and log exceptions instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Shared.Utils
{
    public static class UpdateDB
    {
        public static async Task UpdateRegionalPssInDb(string newRegionalPss)
        {
            try
            {
                GarvaRel.Shared.Interface.IDao dao = DiContainer.Default.Resolve<GarvaRel.Shared.Interface.IDao>();

                var org = await dao.Find<GarvaRel.Shared.Model.Organization>(GarvaRel.Shared.Utils.Settings.Instance.ActiveOrganizationId);
                if (org != null)
                {
                    Logger.Info("Update Regional PSS url in DB");

                    // The database row is updated before the live configuration, so if Update
                    // throws, the in-memory URL keeps its old value and the failure is only
                    // logged.
                    org.RemotePssUrl = newRegionalPss;
                    await dao.Update(org);

                    OrganizationConnection.Instance.Configuration.RemotePssUrl = newRegionalPss;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to update regional pss in db: " + e.Message);
            }
        }
        public static async Task DeletePurgeEndedAlerts()
        {
            try
            {
                GarvaRel.Shared.Interface.IDao dao = DiContainer.Default.Resolve<GarvaRel.Shared.Interface.IDao>();
               
                var org = await dao.Find<GarvaRel.Shared.Model.Organization>(GarvaRel.Shared.Utils.Settings.Instance.ActiveOrganizationId);
                var activeOrganization = org;
                // The purge interval is truncated to whole minutes, so 90.5 minutes becomes 90.
                // The 0 fallback applies only when no organization is found, and in that case
                // nothing below runs.
                var alertPurgeInterval = (int)(activeOrganization?.GetAlertPurgeInterval.TotalMinutes ?? 0);
                if (activeOrganization != null)
                {
                    Logger.Info(" process started to delete ended alerts from DB");

                    var alerts = await dao.FindAll<GarvaRel.Shared.Model.Alert>(a =>
                        a.OrganizationId == activeOrganization.Id);
                    foreach (var alert in alerts)
                    {
                        // An alert is purged only when it has ended and the
                        // GetCurrentDiffInMinutes value of its End reaches the interval. With a
                        // 120-minute interval, a value of 130 qualifies and 100 does not.
                        if (alert.HasEnded && alert.End.GetCurrentDiffInMinutes() >= alertPurgeInterval)
                        {
                            Logger.Info("deleted ended alert from DB");
                            // Attachments are removed before the row is deleted, while the alert's
                            // RemoteId and attachment lists are still available to the purge
                            // helpers. Those helpers catch their own errors, so a failed purge
                            // does not stop the deletion.
                            if (SsaHelper.HasMediaAttachment(alert))
                            {
                                await PurgeAttachmentsFromSSA(alert);
                            }
                            else
                            {
                                await PurgeAttachmentsFromAlert(alert);
                            }
                            await dao.Delete(alert);
                            // The in-memory event list is searched by type and id, so the deleted
                            // alert also leaves the live events without a reload.
                            var conAlert = OrganizationConnection.Instance.Events.All.Find(e => e.Type == EventType.Alert && e.Id == alert.Id);
                            if (conAlert != null)
                            {
                                Logger.Info("removed alert from events");
                                await OrganizationConnection.Instance.Events.RemoveEvent(conAlert);
                            }
                        }
                    }

                    // Purge PA Alerts
                    Logger.Info(" process started to delete ended PA alerts from DB");
                    var PAalerts =  await dao.FindAll<PersonnelAccountabilityEvent>(a =>
                       a.OrganizationId == activeOrganization.Id);
                    foreach (var PAalert in PAalerts)
                    {
                        // Accountability events use the same interval and the same
                        // purge-then-delete order as plain alerts.
                        if (PAalert.HasEnded && PAalert.End.GetCurrentDiffInMinutes() >= alertPurgeInterval)
                        {
                            Logger.Info("deleted ended PA alert from DB");
                            if (SsaHelper.HasMediaAttachment(PAalert))
                            {
                                await PurgeAttachmentsFromSSA(PAalert);
                            }
                            else
                            {
                                await PurgeAttachmentsFromAlert(PAalert);
                            }
                            await dao.Delete(PAalert);
                            var conPAalert = OrganizationConnection.Instance.Events.All.Find(e => e.Type == EventType.PersonnelAccountabilityEvent && e.Id == PAalert.Id);
                            if (conPAalert != null)
                            {
                                Logger.Info("removed PA alert from events");
                                await OrganizationConnection.Instance.Events.RemoveEvent(conPAalert);
                            }
                            // Delete Entry from user status if AO PA event
                            if(PAalert.PersonnelAccountabilityInfo.Target.ToLower().Trim().Equals("opr"))
                            {
                                var eventUserStatus = await dao.Find<EventUserStatuses>(a =>a.OrgCode == activeOrganization.Code &&  a.EventID == PAalert.PersonnelAccountabilityInfo.RemoteId);
                                if(eventUserStatus!=null)
                                {
                                    await dao.Delete(eventUserStatus);
                                    Logger.Info("deleted ended AO event status details:" + PAalert.PersonnelAccountabilityInfo.RemoteId);
                                }

                            }

                        }
                    }

                    
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole pass, so alerts after the failing one stay until
                // the next run, and only the message is logged.
                Logger.Error("Failed to delete alert from db: " + e.Message);
            }
        }
        public static async Task DeletePurgeEndedSchedules()
        {
            // There is no try/catch here, so failures from the lookup or from the view model's
            // purge propagate to the caller.
            var dao = DiContainer.Default.Resolve<IDao>();

            var org = await dao.Find<Organization>(Settings.Instance.ActiveOrganizationId);
            if (org != null)
            {
                Logger.Info("*****LocationTracking: process started to delete ended schedules from DB");
                await LocationTrackingViewModel.Instance.DeletePurgeEndedSchedules(org);
            }
        }

        public static async Task<double> GetDefaultAlertPurgeTime()
        {
            // The default long interval is returned only when no active organization is stored.
            // Otherwise the organization's interval is returned, truncated to whole minutes, so
            // 45.9 becomes 45.
            double alertPurgeInterval = Organization.DefaultLongInterval.TotalMinutes;

            var dao = DiContainer.Default.Resolve<IDao>();

            var org = await dao.Find<Organization>(Settings.Instance.ActiveOrganizationId);
            if (org != null)
            {
                alertPurgeInterval = (int)org.GetAlertPurgeInterval.TotalMinutes;
            }
            return alertPurgeInterval;
        }

        public static async Task EndLiveAlerts()
        {
            try
            {
                GarvaRel.Shared.Interface.IDao dao = DiContainer.Default.Resolve<GarvaRel.Shared.Interface.IDao>();

                var org = await dao.Find<Organization>(Settings.Instance.ActiveOrganizationId);
                var activeOrganization = org;
                if (activeOrganization != null)
                {
                    Logger.Info("Ending live alerts in DB....");

                    // Only records whose End is now or later are selected, and each one gets End
                    // set to the current UTC time.
                    var alerts = await dao.FindAll<Alert>(a =>
                        a.OrganizationId == activeOrganization.Id && a.End >= DateTime.UtcNow);
                    foreach (var alert in alerts)
                    {
                        alert.End = DateTime.UtcNow;
                        await dao.Update(alert);
                        // find alert in flow 
                        var conAlert = OrganizationConnection.Instance.Events.All.Find(e => e.Type == EventType.Alert && e.Id == alert.Id);
                        // The matching live event, if it is loaded, gets the same End, so the
                        // in-memory list and the database agree without a reload.
                        if(conAlert!=null)
                        {
                            (conAlert as Alert).End = alert.End;
                        }
                    }

                    // Update PA events
                    Logger.Info("Ending live PA Events in DB....");
                    var PAalerts = await dao.FindAll<PersonnelAccountabilityEvent>(a =>
                       a.OrganizationId == activeOrganization.Id && a.End >= DateTime.UtcNow);
                    foreach (var alert in PAalerts)
                    {
                        alert.End = DateTime.UtcNow;
                        // Accountability events are also flagged EventFromOldPSS, both in the
                        // database and on the live copy.
                        alert.EventFromOldPSS = true;
                        await dao.Update(alert);
                        // find alert in flow 
                        var conAlert = OrganizationConnection.Instance.Events.All.Find(e => e.Type == EventType.PersonnelAccountabilityEvent && e.Id == alert.Id);
                        if (conAlert != null)
                        {
                            (conAlert as PersonnelAccountabilityEvent).End = alert.End;
                            (conAlert as PersonnelAccountabilityEvent).EventFromOldPSS = alert.EventFromOldPSS;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to mark alert as ended in db: " + e.Message);
            }
        }
       
        public static async Task PurgeAttachmentsFromSSA(IEvent ev)
        {
            try
            {
                // The static lock serializes this method with PurgeAttachmentsFromAlert, so two
                // purges never count and delete shared media at the same time.
                using (await locker.Lock())
                {
                    GarvaRel.Shared.Interface.IDao dao = DiContainer.Default.Resolve<GarvaRel.Shared.Interface.IDao>();
                    var alert = ev as Alert;
                    var ssaObjects = SsaHelper.GetSsaFromAlert(alert);
                    foreach (var ssaObject in ssaObjects)
                    {
                        if (SsaHelper.ObjectHasAttachment(ssaObject))
                        {
                            var attachments = SsaHelper.GetAllMedia(ssaObject);
                            foreach (var ssaAttachment in attachments)
                            {
                                Logger.Info($"Purging attachment from SSA, Media Id:{ssaAttachment.MediaId} and Thumbnail Id:{ssaAttachment.ThumbnailId} of Alert Remote Id:{alert.RemoteId}");
                                // A media id is deleted only if no attachment-list row of another
                                // alert (one with a different RemoteId) uses it. For example, if
                                // two alerts share one media id, purging the first keeps the
                                // media, and purging the second then deletes it, because the first
                                // alert's rows are already gone.
                                var mediaCount = (await dao.FindAll<AlertAttachmentList>(o => o.AlertRemoteId != alert.RemoteId && o.MediaId == ssaAttachment.MediaId)).Count();
                                if (mediaCount == 0)
                                    await DeleteAttachment(ssaAttachment.MediaId);

                                var thumbnailCount = (await dao.FindAll<AlertAttachmentList>(o => o.AlertRemoteId != alert.RemoteId && o.MediaId == ssaAttachment.ThumbnailId)).Count();
                                if (thumbnailCount == 0)
                                    await DeleteAttachment(ssaAttachment.ThumbnailId);

                                // After each attachment, the container rows for this SSA object
                                // and every attachment-list row of the alert are removed, so later
                                // purges no longer count these references.
                                await dao.DeleteAll<SsaObjectContainer>(o=>o.RemoteId==ssaObject.RemoteId);
                                await dao.DeleteAll<AlertAttachmentList>(o => o.AlertRemoteId == alert.RemoteId);
                            }
                           
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to purged attachment from ssa: " + e.Message);
            }
        }

      
        public static async Task PurgeAttachmentsFromAlert(IEvent ev)
        {
            try
            {
                using (await locker.Lock())
                {
                    GarvaRel.Shared.Interface.IDao dao = DiContainer.Default.Resolve<GarvaRel.Shared.Interface.IDao>();
                    var alert = ev as Alert;
                    // An alert with no attachment list returns at once, inside the lock, and its
                    // AlertAttachmentFile rows are left untouched.
                    if (alert.AlertAttachments == null) return;
                    foreach (var alertAttachment in alert.AlertAttachments)
                    {
                        Logger.Info($"Purging attachment from Alert, Media Id:{alertAttachment.MainMediaId} and Thumbnail Id:{alertAttachment.ThumbnailId} of Alert Remote Id:{alert.RemoteId}");
                        // This follows the same reference rule as the SSA path: a file is deleted
                        // from disk only if no AlertAttachmentFile row of a different alert points
                        // at the same main media or thumbnail id.
                        var mediaCount = (await dao.FindAll<AlertAttachmentFile>(o => o.AlertRemoteId != alert.RemoteId && o.MainMediaId == alertAttachment.MainMediaId)).Count();
                        if (mediaCount == 0)
                            File.Delete(alertAttachment.MainMediaFullFileName);

                        var thumbnailCount = (await dao.FindAll<AlertAttachmentFile>(o => o.AlertRemoteId != alert.RemoteId && o.ThumbnailId == alertAttachment.ThumbnailId)).Count();
                        if (thumbnailCount == 0)
                            File.Delete(alertAttachment.ThumbnailId);
                    }
                    // The rows are removed only after the file loop, limited to this alert and the
                    // current organization.
                    await dao.DeleteAll<AlertAttachmentFile>(o => o.AlertRemoteId == alert.RemoteId && o.OrganizationId == OrganizationConnection.Instance.OrganizationId);

                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to purged attachment from alert: " + e.Message);
            }
        }

        private static async Task DeleteAttachment(string mediaId)
        {
            try
            {
                GarvaRel.Shared.Interface.IDao dao = DiContainer.Default.Resolve<GarvaRel.Shared.Interface.IDao>();
                // The media row is looked up by remote id within the current organization, and a
                // missing row makes this a no-op. The file entry is removed before the row. Any
                // error is logged for this id alone, so the caller's other deletion still runs.
                var media = await dao.Find<SsaMedia>(o => o.OrganizationId == OrganizationConnection.Instance.OrganizationId && o.RemoteId == mediaId);
                if (media != null)
                {
                    DiContainer.Default.Resolve<IFileManager>().DeleteFileEntry(media);
                    await dao.Delete(media);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Failed to delete attachment {mediaId}:{e.Message}");
            }
        }

        /// <summary>
        /// The lock is shared by both attachment purges, and because it is static it spans every
        /// caller in the process.
        /// </summary>
        private static AsyncLock locker = new AsyncLock();
    }
}//ns
