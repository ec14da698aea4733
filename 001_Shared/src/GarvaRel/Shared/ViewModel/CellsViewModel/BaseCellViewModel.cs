/*
 * Keeps the event given at construction and exposes its originator text through FromName, which
 * subclasses can override.
 */
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class BaseCellViewModel : ViewModel
    {
        private IEvent iEvent;

        public BaseCellViewModel(IEvent iEvent)
        {
            this.iEvent = iEvent;
        }

        public virtual string FromName => iEvent.OriginatorText;
    }
}
