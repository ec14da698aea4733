using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Shared.Utils;
namespace GarvaRel.Shared.Model.Event.EventDataSource
{
	public class TrackingDetailsDataSource :EventBaseDataSource
	{
		public TrackingDetailsDataSource(TrackingEvent ev)
		{
			this.BaseEvent = ev;

			// The view model is used only for StartDescription; the rows are header, an optional
			// one-liner, then map.
			var viewModel = new TrackMeDetailsViewModel(ev, OrganizationConnection.Instance);

			//This is the first row of any alert event.
			this.Rows.Add(new HeaderCellViewModel(this.BaseEvent));

			//In tracking, there will always be the one-liner in the second row if there is a start description.
			if (!string.IsNullOrEmpty(viewModel.StartDescription))
			{
				this.Rows.Add(new OneLinerCellViewModel() { DescriptorEvent = ev });
			}

			this.Rows.Add(new MapCellViewModel() { DescriptorEvent = ev });
		}
	}
}
