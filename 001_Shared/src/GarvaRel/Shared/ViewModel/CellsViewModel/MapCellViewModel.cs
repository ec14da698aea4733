/*
 * Provides the location for a map row, taken from the descriptor's event when that event carries
 * one.
 */
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class MapCellViewModel : DetailsRowDescriptor
    {

        public override GeneralRowType RowType { get { return GeneralRowType.MapCell; } }

        public LocationPod Location { 
            get {
                var hasLocation = DescriptorEvent as IEventWithLocation;
                // Null is returned in two cases: events that do not implement IEventWithLocation,
                // and check-in or checkout events whose status is Failed. In both cases no map
                // location is supplied.
                if (hasLocation != null && !IsFailedCheckInEvent(hasLocation))
                {
                    return hasLocation.Location;
                }
                return null; 
            } 
        }

        private bool IsFailedCheckInEvent(IEventWithLocation ev)
        {
			return ev is BaseCheckinCheckoutEvent && (ev as BaseCheckinCheckoutEvent).Status == UserEventStatus.Failed;
        }
    }
}
