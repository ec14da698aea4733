/*
 * Row descriptor for a contact entry in a details list, holding its text, its type label and a
 * link action.
 */
namespace GarvaRel.Shared.ViewModel.SsaDetails
{
    using System;

    public class ContactCellViewModel : DetailsRowDescriptor
    {
        public override GeneralRowType RowType => GeneralRowType.ContactCell;

        public Action OpenLink { get; set; }

        public string Value { get; set; }

        public bool IsPhone
        {
            get
            {
                // A null Type is never a phone; otherwise only the localized phone label counts.
                if (this.Type == null) { return false; }

                return this.Type == Res.strings.phone;
            }
        }

        public string Type { get; set; }

        public bool IsFirstCell { get; set; }
    }
}
