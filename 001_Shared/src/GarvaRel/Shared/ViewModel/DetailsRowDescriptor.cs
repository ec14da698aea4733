/*
 * Abstract details-list row that gives its cell type and related event.
 */
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel
{
    public abstract class DetailsRowDescriptor : ViewModel
    {
        public abstract GeneralRowType RowType { get; }

        public IEvent DescriptorEvent { get; set; }
    }
}
