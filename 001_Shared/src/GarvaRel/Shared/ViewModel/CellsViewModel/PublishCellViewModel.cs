/*
 * Wraps a PublishEvent for its list cell, exposing its status and a localized title; UpdateEvent
 * swaps in a newer event object.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class PublishCellViewModel:BaseCellViewModel
    {
        public PublishCellViewModel(PublishEvent ev)
            : base(ev)
        {
            UpdateEvent(ev);
        }

        public void UpdateEvent(PublishEvent ev)
        {
            publishEvent = ev;
        }

        #region Properties
        private PublishEvent publishEvent;
        public UserEventStatus Status
        {
            get { return publishEvent.Status; }
        }
        public string EventTitle
        {
            get
            {
                // Any status other than Failed shows the published-alert text with the event title
                // inserted; Failed shows the failure text without it.
                if (Status != UserEventStatus.Failed)
                    return string.Format(Res.strings.published_an_alert_title_format, publishEvent.Title);
                return Res.strings.publish_alert_failed_format;
            }
        }
        #endregion
    }
}
