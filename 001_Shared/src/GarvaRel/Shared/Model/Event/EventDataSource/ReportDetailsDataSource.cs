using System.Collections.Generic;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Shared.Model.Ssa;
namespace GarvaRel.Shared.Model.Event.EventDataSource
{
	public class ReportDetailsDataSource : EventBaseDataSource
	{
		public List<AHMediaItem> MediaList { get; private set; }

		public ReportDetailsDataSource(ReportEvent ev)
		{
			this.BaseEvent = ev;

			var reportViewModel = new EventDetailReportViewModel(ev);

			this.MediaList = new List<AHMediaItem>();

			//This is the first row of any alert event.
			this.Rows.Add(new HeaderCellViewModel(this.BaseEvent));

			//In reports, there will always be the one-liner in the second row if there is a message.
			if (reportViewModel.ReportHasMessage)
			{
				this.Rows.Add(new OneLinerCellViewModel() { DescriptorEvent = ev });
			}

			// The map row always follows the header or the one-liner.
			this.Rows.Add(new MapCellViewModel() { DescriptorEvent = ev });

			if (ev.HasMedia)
			{
				// Every item, text included, enters MediaList, so MediaIndex equals the loop
				// index, unlike in EmergencyDataSource.
				for (int i = 0; i < ev.Report.Media.Count; i++)
				{
					ReportMediaInfo mediaInfo = ev.Report.Media[i];
					this.MediaList.Add(new AHMediaItem() { MediaPath = mediaInfo.Path, Type = mediaInfo.Type });
					this.Rows.Add(new MediaCellViewModel() { InfoMedia = mediaInfo, DescriptorEvent = ev, MediaIndex = i });
				}
			}
		}
	}
}
