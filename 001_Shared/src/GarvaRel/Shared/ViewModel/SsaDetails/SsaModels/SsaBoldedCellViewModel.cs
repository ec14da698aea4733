/*
 * Supplies the heading text for a bold row in SSA details, chosen by the object's type.
 */
namespace GarvaRel.Shared.ViewModel.SsaDetails.SsaModels
{
    using GarvaRel.Shared.Model.Ssa;

    public class SsaBoldedCellViewModel : DetailsRowDescriptor
    {
        public override GeneralRowType RowType => GeneralRowType.BoldedCell;

        public SsaObject SsaObj { get; set; }

        public string Text
        {
            get
            {
                // SsaObj must be set before Text is read. A Person gives the contact-information
                // heading, a Report event gives its own title, and every other type or event kind
                // falls through to an empty string.
                switch (SsaObj.Type)
                {
                    case SsaObjectType.Person:
                        return Res.strings.contact_information;

                    case SsaObjectType.Event:
                        var ssaEvent = SsaObj as EventSsaObject;
                        if (ssaEvent.EventType == SsaEventType.Report)
                        {
                            return ssaEvent.Title;
                        }
                        break;
                }

                return string.Empty;
            }
        }
    }
}
