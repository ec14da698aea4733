/*
 * Sends a check-in or check-out event, but only once both network connectivity and a location fix
 * are present. ExecuteAsync checks connectivity, asks the location request for a first position
 * and reports progress. If a position was found, it posts the report and, where the organization
 * supports checkout, saves the new check-in/check-out state. Every outcome is written to the
 * event's Status and Error through SetStatusAndError. The caller's callback runs in a finally
 * block, and a stored exception is rethrown after it. The exception field is shared between the
 * connectivity check and ExecuteAsync, and it is reset at the start of each run.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Utils;
using Plugin.Connectivity;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.UserTasks
{
    public class SendCheckInCheckOutWithLocation : IUserTask
    {
        private readonly ILocationRequest locationRequest;
        private readonly BaseCheckinCheckoutEvent userEvent;
        private readonly ReportPoster poster;
        private Exception exception;
        private OrganizationConnection organizationConnection;

        /// <summary>
        /// A null location request is rejected with an ArgumentException. This happens after
        /// userEvent has already been assigned.
        /// </summary>
        public SendCheckInCheckOutWithLocation(OrganizationConnection orgConnection, BaseCheckinCheckoutEvent userEvent, ILocationRequest locationRequest)
        {
            organizationConnection = orgConnection;
            this.userEvent = userEvent;
            if (locationRequest == null)
            {
                throw new ArgumentException("location request is null");
            }
            this.locationRequest = locationRequest;
            poster = new ReportPoster(orgConnection);
        }

        private async Task<Plugin.Geolocator.Abstractions.Position> InitLocationAsync(CancellationToken token)
        {
            var position = await locationRequest.GetFirstPosition(token);
            UpdateEventLocation(position);
            return position;
        }
        
        /// <summary>
        /// A null position is ignored, so any location already on the event is kept.
        /// </summary>
        private void UpdateEventLocation(Plugin.Geolocator.Abstractions.Position p)
        {
            if(p == null)
                return;
            var location = new LocationPod(p);
            userEvent.Location = location;
        }

        /// <summary>
        /// Only non-Ok errors are logged. Status and Error are always written together, so a later
        /// call replaces an earlier failure.
        /// </summary>
        private void SetStatusAndError(UserEventStatus status, Error error = Error.Ok)
        {
            if(error != Error.Ok)
                Logger.Error($"Error occured in sending {this.Name} event. ErrorCode: {error}");
            userEvent.Status = status;
            userEvent.Error = error;
        }

        /// <summary>
        /// Besides returning false, this sets both the exception and the Failed/CannotConnect
        /// status. As a result, the finally block in ExecuteAsync throws when the device is
        /// offline.
        /// </summary>
        private bool ChekNetworkConnectivity()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                exception = new GarvaRelException(Error.CannotConnect);
                SetStatusAndError(UserEventStatus.Failed, Error.CannotConnect);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only Checkin and Checkout events change the stored configuration. Any other type is
        /// logged and nothing is saved.
        /// </summary>
        private async Task UpdateStateInDBAsync()
        {
            var dao = DiContainer.Default.Resolve<Interface.IDao>();
            if (userEvent.Type == EventType.Checkin)
            {
                organizationConnection.Configuration.CheckinCheckoutStatus = CheckinCheckoutStatus.CheckIn;
            }
            else if(userEvent.Type == EventType.Checkout)
            {
                organizationConnection.Configuration.CheckinCheckoutStatus = CheckinCheckoutStatus.CheckOut;
            }
            else
            {
                Logger.Error($"Can't update state in DB. Invalid event {userEvent.Type} type.");
                return;
            }
            await dao.Update(organizationConnection.Configuration);
        }

        public async Task ExecuteAsync(Func<bool, Task> onUpdateEventAsync, CancellationToken token = new CancellationToken())
        {
            exception = null;
            Position position = null;
            var cancelEventCts = new MessageBusCancellationTokenSource<DisconnectEvent>(token);
            // Cancelling the caller's token also cancels the pending location lookup. The
            // registration is removed when the block ends.
            using (token.Register(locationRequest.Cancel))
            {
                // When offline, position stays null, so the post below is skipped, and the finally
                // block rethrows the CannotConnect exception.
                if (ChekNetworkConnectivity())
                {
                    position = await InitLocationAsync(token);
                    // The first progress update is sent with false before the outcome of the
                    // location lookup is known.
                    await onUpdateEventAsync(false);
                    if (position == null)
                    {
                        Logger.Info(Name + " - Location not found.");
                        // A missing position is reported as Cancelled if the token was cancelled.
                        // If the connection was lost meanwhile, the connectivity check marks
                        // CannotConnect and sets the exception. Otherwise the result is
                        // LocationNotFound, which is not thrown, because the exception is still
                        // null.
                        if (token.IsCancellationRequested)
                        {
                            SetStatusAndError(UserEventStatus.Cancelled, Error.Ok);
                        }
                        else if (ChekNetworkConnectivity())
                        {
                            SetStatusAndError(UserEventStatus.Failed, Error.LocationNotFound);
                        }
                    }
                }

                try
                {
                    // Without a position nothing is posted, and the status set above is kept.
                    if (position != null)
                    {
                        Logger.Info(Name + " - Location Acquired.");
                        Logger.Verbose(Name + " - Location with desired accuracy: " + position.Accuracy);
                        await poster.PostAsync(userEvent.Report, token);
                        SetStatusAndError(UserEventStatus.Completed, Error.Ok);
                        if (organizationConnection.Configuration.IsCheckoutFeatureSupported)
                        {
                            await UpdateStateInDBAsync();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Info(Name + " - cancelled");
                    SetStatusAndError(UserEventStatus.Cancelled, Error.Ok);
                }
                catch (RemoteReturnedNotOkException e)
                {
                    exception = e;
                    // These remote errors are all reported to the user as ServiceUnavailable. Any
                    // other remote error keeps its own code.
                    if (e.Error == Error.ServiceUnavailable || e.Error == Error.IwsNotLive || e.Error == Error.IwsNotLiveOrNotResponsive || e.Error == Error.PssRequestTimeout)
                    {
                        SetStatusAndError(UserEventStatus.Failed, Error.ServiceUnavailable);
                    }
                    else
                    {
                        SetStatusAndError(UserEventStatus.Failed, e.Error);
                    }
                }
                catch (GarvaRelException e)
                {
                    exception = e;
                    SetStatusAndError(UserEventStatus.Failed, e.Error);
                }
                catch (WebException e)
                {
                    exception = e;
                    // A failure to connect or to set up a secure channel counts as
                    // ServiceUnavailable. Every other web failure counts as CannotConnect.
                    switch (e.Status)
                    {
                        case WebExceptionStatus.ConnectFailure:
                        case WebExceptionStatus.SecureChannelFailure:
                            SetStatusAndError(UserEventStatus.Failed, Error.ServiceUnavailable);
                            break;
                        default:
                            SetStatusAndError(UserEventStatus.Failed, Error.CannotConnect);
                            break;
                    }
                }
                catch (Exception e)
                {
                    exception = e;
                    SetStatusAndError(UserEventStatus.Failed, Error.ServiceUnavailable);
                }
                finally
                {
                    // The callback gets true only for a cancelled event. The stored exception is
                    // thrown only after the callback, so the final status has been published by
                    // then.
                    if(userEvent.Status == UserEventStatus.Cancelled)
                        await onUpdateEventAsync(true);
                    else
                        await onUpdateEventAsync(false);
                    if (exception != null)
                        throw exception;
                }
            }            
        }

        public Task ExecuteAsync(Func<Task> updateEvent, CancellationToken token = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        public string Name => this.userEvent.Type.ToString();
        public EventWithStatus Event => userEvent;
    }
}
