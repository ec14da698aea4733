/*
 * Builds the detail rows for an emergency event: a header, a fixed emergency one-liner, a map, and
 * then one media row per report media item when the event has media. Only non-text media are added
 * to MediaList.
 */
using System.Collections.Generic;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using Res;
using GarvaRel.Shared.Model.Ssa;
namespace GarvaRel.Shared.Model.Event.EventDataSource
{
	public class EmergencyDataSource : EventBaseDataSource
	{
		public List<AHMediaItem> MediaList { get; private set; }

		public EmergencyDataSource(EmergencyEvent ev)
		{
			this.BaseEvent = ev;

			this.MediaList = new List<AHMediaItem>();

			//This is the first row of any alert event.
			this.Rows.Add(new HeaderCellViewModel(this.BaseEvent));

			OneLinerCellViewModel cell = new OneLinerCellViewModel();
			cell.OverrideTitle = strings.i_have_an_emergency;
			this.Rows.Add(cell);

			this.Rows.Add(new MapCellViewModel() { DescriptorEvent = ev });

			if (ev.HasMedia)
			{
				for (int i = 0; i < ev.Report.Media.Count; i++)
				{
					ReportMediaInfo mediaInfo = ev.Report.Media[i];
					// MediaIndex is MediaList's size before this item is added. For example, media
					// [Photo, Text, Video] get indexes 0, 1 and 1, and MediaList holds only the
					// photo and the video, at 0 and 1.
					this.Rows.Add(new MediaCellViewModel() { InfoMedia = mediaInfo, DescriptorEvent = ev, MediaIndex = MediaList.Count });
					if (mediaInfo.Type != MediaType.Text)
					{
						this.MediaList.Add(new AHMediaItem() { MediaPath = mediaInfo.Path, Type = mediaInfo.Type });
					}

				}
			}
		}
	}
}
