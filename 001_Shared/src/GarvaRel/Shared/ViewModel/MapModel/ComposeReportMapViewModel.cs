/*
 * Map view model for picking a report's location. It carries a fixed title, the map center and the
 * user's location, hides the buttons and the no-object message, and shows the press-and-hold hint.
 */
namespace GarvaRel.Shared.ViewModel.MapModel
{
    public class ComposeReportMapViewModel : MapViewModel
    {
        public string Title { get; private set; }

        /// <summary>
        /// Unlike MapCenter, this has a public setter, so callers can move it after construction.
        /// </summary>
        public AHLatLng UserLocation { get; set; }

        public AHLatLng MapCenter { get; private set; }

        public ComposeReportMapViewModel(AHLatLng mapcenter, AHLatLng userlocation)
        {
            Title = Res.strings.change_location;
            UserLocation = userlocation;
            MapCenter = mapcenter;
        }

        public override bool ShowButtons()
        {
            return false;
        }

        public override bool ShowNoObjectMessage()
        {
            return false;
        }

        public override bool ShowPressAndHoldText()
        {
            return true;
        }
    }
}
