using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
namespace GarvaRel.Shared.Model.Event.EventDataSource
{
	public class CheckinCheckoutDataSource : EventBaseDataSource
	{
		public CheckinCheckoutDataSource(BaseCheckinCheckoutEvent ev)
		{
			this.BaseEvent = ev;
			//This is the first row of any alert event.
			this.Rows.Add(new HeaderCellViewModel(this.BaseEvent));

			// Check-in and check-out details always have exactly two rows: header, then map.
			this.Rows.Add(new MapCellViewModel() { DescriptorEvent = ev });
		}
	}
}
