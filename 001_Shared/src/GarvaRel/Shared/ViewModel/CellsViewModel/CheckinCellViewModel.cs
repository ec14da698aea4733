/*
 * Turns a check-in event's status and error into the title text shown in its cell. The constructor
 * gives the event to the base class and then calls UpdateEvent with it. GetEventTitle picks text
 * from Status, and only for Failed it hands off to GetEventFailedTitle, which picks text from
 * Error.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class CheckinCellViewModel : BaseCheckinCheckoutCellViewModel
    {

        public CheckinCellViewModel(CheckinEvent checkinEvent) : base(checkinEvent)
        {
			// The base constructor has already run at this point, so UpdateEvent works on an
			// object that was built from this same check-in event.
			UpdateEvent(checkinEvent);
		}

		public override string GetEventTitle (GarvaRel.Shared.Model.BaseCheckinCheckoutEvent baseCheckinCheckoutEvent)
        {
            switch (baseCheckinCheckoutEvent.Status) {
            // For example, an InProgress check-in shows the locating text, and a Completed one
            // shows the checked-in text.
            case UserEventStatus.InProgress:
                return Res.strings.check_in_locating_device;
            case UserEventStatus.Completed:
                return Res.strings.checked_in;
            case UserEventStatus.Failed:
                return GetEventFailedTitle(baseCheckinCheckoutEvent);
            default:
                // Statuses outside the three handled ones, such as Cancelled, are logged and shown
                // as a generic check-in failure instead of throwing.
                Logger.Error("Unknown State" + baseCheckinCheckoutEvent.Status.ToString());
                return Res.strings.check_in_failed;
            }
        }

		public override string GetEventFailedTitle (GarvaRel.Shared.Model.BaseCheckinCheckoutEvent baseCheckinCheckoutEvent)
        {
            switch (baseCheckinCheckoutEvent.Error) {
            case Error.CannotConnect:
                return Res.strings.check_in_failed_connection_lost;
            case Error.LocationNotFound:
                return Res.strings.check_in_failed_could_not_locate;
            case Error.ServiceUnavailable:
                return Res.strings.check_in_failed_service_unavailable;
            case Error.LocationPermissionDenied:
                return Res.strings.check_in_failed_location_permission_denied;
            case Error.LocationServicesDisabled:
                return Res.strings.check_in_failed_location_disable;
            default:
                // Any Error value without a case is logged and falls back to the generic check-in
                // failure text, so a title is still produced.
                Logger.Error("Unknown error occured during checkin " + baseCheckinCheckoutEvent.Error.ToString());
                return Res.strings.check_in_failed;
            }
        }
    }
}
