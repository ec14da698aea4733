/*
 * Keeps scheduled location tracking for the current organization and user. Received schedules are
 * stored or updated in the database, deleted or ended ones are purged, and the earliest live,
 * unfinished schedule becomes the active one. Tracking runs through a single
 * ScheduledLocationTrackingRequest, which is started only when an active schedule exists and the
 * user has started tracking, and stopped otherwise. The singleton shares two pieces of state
 * between its methods, activeSchedule and the running request, and readers copy activeSchedule
 * into a local first so one call always sees the same schedule. Start and end are built from a
 * date plus a time of day and read as UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel
{
    public class LocationTrackingViewModel
    {
        /// <summary>
        /// Assigned by SelectActiveScheduleAsync and cleared by ResumeOrStopLocationUpdateAsync
        /// when there is no connection; it stays null when no schedule qualifies.
        /// </summary>
        private LocationTrackingEvent activeSchedule;
        /// <summary>
        /// Non-null from StartSilentLocationUpdate until StopLocationTrackingAsync, which is how a
        /// second request is kept from starting.
        /// </summary>
        private ScheduledLocationTrackingRequest scheduledLocationTrackingRequest;

        /// <summary>
        /// Single shared instance, since the constructor is private.
        /// </summary>
        public static LocationTrackingViewModel Instance { get; } = new LocationTrackingViewModel();

        private LocationTrackingViewModel()
        {
        }

        public bool IsUserStartedLocationTracking => OrganizationConnection.Instance != null && OrganizationConnection.Instance.Configuration.UserStartedLocationTracking;

        /// <summary>
        /// Stored in the connection's configuration; with no connection the getter gives false and
        /// the setter does nothing.
        /// </summary>
        public bool IsLocationTrackingRunning
        {
            get { return OrganizationConnection.Instance != null && OrganizationConnection.Instance.Configuration.LocationTrackingRunning; }
            set
            {
                if (OrganizationConnection.Instance != null)
                {
                    OrganizationConnection.Instance.Configuration.LocationTrackingRunning = value;
                }
            }
        }

        /// <summary>
        /// An active schedule's ScheduleInterval is returned unconverted, while the fallback
        /// converts the configuration's seconds to whole minutes, truncating, so 150 s gives 2, and
        /// no connection gives 0.
        /// </summary>
        public int LocationTrackingIntervalInMinutes
        {
            get
            {
                var schedule = activeSchedule;
                if (schedule != null)
                {
                    return schedule.ScheduleInterval;
                }
                return OrganizationConnection.Instance == null ? 0 : (int)TimeSpan.FromSeconds(OrganizationConnection.Instance.Configuration.TrackingInterval).TotalMinutes;
            }
        }

        public List<DateTime> LocationUpdateTimeList
        {
            get
            {
                var schedule = activeSchedule;
                // A non-positive interval would give no usable spacing, so null is returned
                // instead of a list.
                if (schedule == null || schedule.ScheduleInterval <= 0)
                {
                    return null;
                }
                return schedule.CreateLocationUpdateTimeList(GetStartDateTime(schedule), GetEndDateTime(schedule));
            }
        }

        /// <summary>
        /// Gives STOPPED when there is no schedule, no connection or the schedule belongs to
        /// another org code. Before the UTC start it gives the stored state, and from the start on
        /// it gives STARTED even if the database row is not yet updated; with a 09:00 start, 08:30
        /// gives the stored state and 09:05 gives STARTED.
        /// </summary>
        public ScheduleRunningState GetActiveScheduleRunningState()
        {
            var schedule = activeSchedule;
            var connection = OrganizationConnection.Instance;
            if (schedule == null || connection == null || schedule.OrgCode != connection.Configuration.Code)
            {
                return ScheduleRunningState.STOPPED;
            }
            if (DateTime.UtcNow < GetStartDateTime(schedule))
            {
                return schedule.ScheduleRunningState;
            }
            return ScheduleRunningState.STARTED;
        }

        public DateTime GetActiveScheduleEndDateTime()
        {
            var schedule = activeSchedule;
            // DateTime.MinValue stands for no active schedule.
            return schedule == null ? DateTime.MinValue : GetEndDateTime(schedule);
        }

        /// <summary>
        /// Returns true only when the database changed. The schedule's state, interval and id are
        /// read from the event after ScheduleInfoJson is set, and any exception, including a null
        /// user or delivery info, is logged and yields false.
        /// </summary>
        public async Task<bool> SaveOrUpdateLocationTrackingInDbAsync(RemoteTaskDeliveryInfo deliveryTask, string orgCode, OrganizationUser user)
        {
            try
            {
                var received = new LocationTrackingEvent
                {
                    IWSID = OrganizationConnection.Instance?.Configuration.IwsID,
                    OrgCode = orgCode,
                    UserID = user.UserId,
                    ScheduleInfoJson = deliveryTask.AlertMessageInfo.MessageBody
                };

                // A state of None, or a non-delete schedule with no positive interval, is rejected
                // before any lookup.
                if (received.ScheduleState == ScheduleState.None
                    || (received.ScheduleState != ScheduleState.Delete && received.ScheduleInterval <= 0))
                {
                    Logger.Error("*****LocationTracking: Invalid schedule in alert " + deliveryTask.AlertMessageInfo.AlertId);
                    return false;
                }

                var dao = DiContainer.Default.Resolve<IDao>();
                var userId = user.UserId;
                var scheduleId = received.ScheduleId;
                // A schedule is identified by org code, user and schedule id together.
                var stored = await dao.Find<LocationTrackingEvent>(e => e.OrgCode == orgCode && e.UserID == userId && e.ScheduleId == scheduleId);

                // A delete only marks the stored row; ProcessLocationTrackingAlertAsync or
                // DeletePurgeEndedSchedules removes it later. False comes back when there is no
                // row or it is already marked.
                if (received.ScheduleState == ScheduleState.Delete)
                {
                    if (stored == null || stored.ScheduleState == ScheduleState.Delete)
                    {
                        return false;
                    }
                    stored.ScheduleState = ScheduleState.Delete;
                    await dao.Update(stored);
                    return true;
                }

                // Anything except STOPPED passes SelectActiveScheduleAsync's filter, so a new or
                // changed schedule becomes a candidate again.
                received.ScheduleRunningState = ScheduleRunningState.TOBEPROCESSED;
                if (stored == null)
                {
                    await dao.Insert(received);
                    return true;
                }

                // Equal content with the same start on a live row counts as a duplicate, while a
                // row marked Delete is always overwritten, which revives a re-sent schedule.
                if (stored.ScheduleState != ScheduleState.Delete && stored.Equals(received)
                    && GetStartDateTime(stored) == GetStartDateTime(received))
                {
                    return false;
                }

                // Keeping the stored Id makes Update replace the existing row.
                received.Id = stored.Id;
                await dao.Update(received);
                return true;
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("LocationTrackingViewModel.SaveOrUpdateLocationTrackingInDbAsync", e);
                return false;
            }
        }

        /// <summary>
        /// Order matters: delete-marked rows are purged first so they cannot be selected, then the
        /// active schedule is picked, the admin preference is applied to it, and tracking is
        /// started or stopped. With no connection nothing happens, and errors are logged.
        /// </summary>
        public async Task ProcessLocationTrackingAlertAsync()
        {
            try
            {
                var connection = OrganizationConnection.Instance;
                if (connection == null)
                {
                    return;
                }

                var organization = connection.Configuration;
                var dao = DiContainer.Default.Resolve<IDao>();
                var deleted = (await LoadSchedulesAsync(organization)).Where(s => s.ScheduleState == ScheduleState.Delete).ToList();
                if (deleted.Count > 0)
                {
                    Logger.Info("*****LocationTracking: Deleting " + deleted.Count + " schedule(s)");
                    await dao.DeleteAll(deleted);
                }

                await SelectActiveScheduleAsync(organization);
                var schedule = activeSchedule;
                if (schedule != null)
                {
                    await ApplyAdminPreferenceAsync(organization, schedule);
                }

                scheduledLocationTrackingRequest?.ResetLastUpdateValue();
                await StartOrStopLocationTrackingAsync(organization);
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("LocationTrackingViewModel.ProcessLocationTrackingAlertAsync", e);
            }
        }

        /// <summary>
        /// Selects again from the database, so callers need not select first. A running request is
        /// reused because StartSilentLocationUpdate returns early.
        /// </summary>
        public async Task StartOrStopLocationTrackingAsync(Organization organization)
        {
            await SelectActiveScheduleAsync(organization);
            if (activeSchedule != null && organization.UserStartedLocationTracking)
            {
                StartSilentLocationUpdate();
            }
            else
            {
                await StopLocationTrackingAsync();
            }
        }

        /// <summary>
        /// The field is cleared before stopping so a later start builds a fresh request. The work
        /// is synchronous and the returned task is already complete.
        /// </summary>
        public Task StopLocationTrackingAsync()
        {
            var request = scheduledLocationTrackingRequest;
            scheduledLocationTrackingRequest = null;
            request?.StopSilentLocationUpdate();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Marks the current schedule STOPPED and saves it so that selection skips it, then moves
        /// to the next schedule or stops. Without a connection it clears the active schedule and
        /// stops tracking.
        /// </summary>
        public async Task ResumeOrStopLocationUpdateAsync()
        {
            try
            {
                var schedule = activeSchedule;
                if (schedule != null)
                {
                    Logger.Info("*****LocationTracking: Schedule " + schedule.ScheduleId + " finished");
                    schedule.ScheduleRunningState = ScheduleRunningState.STOPPED;
                    await DiContainer.Default.Resolve<IDao>().Update(schedule);
                }

                if (OrganizationConnection.Instance == null)
                {
                    activeSchedule = null;
                    await StopLocationTrackingAsync();
                    return;
                }
                await StartOrStopLocationTrackingAsync(OrganizationConnection.Instance.Configuration);
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("LocationTrackingViewModel.ResumeOrStopLocationUpdateAsync", e);
            }
        }

        /// <summary>
        /// Removes rows marked Delete and rows whose UTC end is at or before now. Tracking is
        /// re-evaluated only when the active schedule was among them, matched by Id.
        /// </summary>
        public async Task DeletePurgeEndedSchedules(Organization organization)
        {
            try
            {
                var now = DateTime.UtcNow;
                var ended = (await LoadSchedulesAsync(organization))
                    .Where(s => s.ScheduleState == ScheduleState.Delete || GetEndDateTime(s) <= now)
                    .ToList();
                if (ended.Count == 0)
                {
                    return;
                }

                Logger.Info("*****LocationTracking: Deleting " + ended.Count + " ended schedule(s)");
                await DiContainer.Default.Resolve<IDao>().DeleteAll(ended);

                var schedule = activeSchedule;
                if (schedule != null && ended.Any(s => s.Id == schedule.Id))
                {
                    await StartOrStopLocationTrackingAsync(organization);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("LocationTrackingViewModel.DeletePurgeEndedSchedules", e);
            }
        }

        private void StartSilentLocationUpdate()
        {
            // A running request or a missing connection makes this a no-op.
            if (scheduledLocationTrackingRequest != null || OrganizationConnection.Instance == null)
            {
                return;
            }
            scheduledLocationTrackingRequest = new ScheduledLocationTrackingRequest();
            scheduledLocationTrackingRequest.StartSilentLocationUpdate();
        }

        /// <summary>
        /// An enforcing schedule turns tracking on for the user. The notice appears the first time,
        /// or when the enforce flag differs from the last one seen; for example, a previous false
        /// and a schedule enforcing true shows it again. The organization is saved once, before the
        /// notice, if anything changed.
        /// </summary>
        private async Task ApplyAdminPreferenceAsync(Organization organization, LocationTrackingEvent schedule)
        {
            var changed = false;
            if (schedule.EnforceAdminPreference && !organization.UserStartedLocationTracking)
            {
                Logger.Info("*****LocationTracking: Admin enforces location tracking");
                organization.UserStartedLocationTracking = true;
                changed = true;
            }

            var showIntimation = !organization.FirstTimeLocationTrackingDialogDisplayed
                                 || schedule.EnforceAdminPreference != organization.PrevLocationTrackingAdminPreference;
            if (showIntimation)
            {
                organization.FirstTimeLocationTrackingDialogDisplayed = true;
                organization.PrevLocationTrackingAdminPreference = schedule.EnforceAdminPreference;
                changed = true;
            }

            if (changed)
            {
                await DiContainer.Default.Resolve<IDao>().Update(organization);
            }
            if (showIntimation)
            {
                // Not awaited, so processing continues while the dialog is open.
                ShowIntimation();
            }
        }

        private async void ShowIntimation()
        {
            try
            {
                await DiContainer.Default.Resolve<ILocationTrackingIntimationUi>().ShowDialogAsync();
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("LocationTrackingViewModel.ShowIntimation", e);
            }
        }

        /// <summary>
        /// Candidates are rows that are not deleted, not STOPPED and end after now, and the
        /// earliest start wins. With A at 08:00–10:00, B at 09:00–12:00 and now 09:30, A is chosen
        /// and marked STARTED; a chosen schedule may also lie wholly in the future and stay
        /// unmarked.
        /// </summary>
        private async Task SelectActiveScheduleAsync(Organization organization)
        {
            var now = DateTime.UtcNow;
            var schedule = (await LoadSchedulesAsync(organization))
                .Where(s => s.ScheduleState != ScheduleState.Delete && s.ScheduleRunningState != ScheduleRunningState.STOPPED && GetEndDateTime(s) > now)
                .OrderBy(GetStartDateTime)
                .FirstOrDefault();

            if (schedule != null && GetStartDateTime(schedule) <= now && schedule.ScheduleRunningState != ScheduleRunningState.STARTED)
            {
                Logger.Info("*****LocationTracking: Schedule " + schedule.ScheduleId + " started");
                schedule.ScheduleRunningState = ScheduleRunningState.STARTED;
                await DiContainer.Default.Resolve<IDao>().Update(schedule);
            }
            activeSchedule = schedule;
        }

        private static async Task<List<LocationTrackingEvent>> LoadSchedulesAsync(Organization organization)
        {
            var orgCode = organization.Code;
            var userId = organization.User?.UserId;
            var schedules = await DiContainer.Default.Resolve<IDao>().FindAll<LocationTrackingEvent>(e => e.OrgCode == orgCode && e.UserID == userId);
            return schedules.ToList();
        }

        private static DateTime GetStartDateTime(LocationTrackingEvent schedule)
        {
            // The time of day is added to the date's midnight, and the kind is set to Utc without
            // conversion, so stored values are taken as already UTC; 14:30 on a date gives 14:30
            // UTC that day.
            return DateTime.SpecifyKind(schedule.ScheduleStartDate.Date + schedule.ScheduleStartTime, DateTimeKind.Utc);
        }

        private static DateTime GetEndDateTime(LocationTrackingEvent schedule)
        {
            return DateTime.SpecifyKind(schedule.ScheduleEndDate.Date + schedule.ScheduleEndTime, DateTimeKind.Utc);
        }
    }
}
