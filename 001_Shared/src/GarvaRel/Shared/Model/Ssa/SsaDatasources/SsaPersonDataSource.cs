/*
 * Builds the display rows for a person: a header, a group cell only when the person has contacts,
 * then one cell per phone number followed by one per email address.
 */
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.SsaDetails;
using GarvaRel.Shared.ViewModel.SsaDetails.SsaModels;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Ssa.SsaDatasources
{
    public class SsaPersonDataSource : SsaBaseDataSource
    {
        public SsaPersonDataSource(PersonSsaObject ssaObject)
        {
            SsaObject = ssaObject;

            // Add header of person message
            rows.Add(new SsaHeaderCellViewModel(ssaObject));

            if (ssaObject.Contacts != null && ssaObject.Contacts.Count > 0)
            {
                // Add group information cell
                rows.Add(new SsaBoldedCellViewModel() { SsaObj = ssaObject });
            }

            // Add phone info cells
            List<SsaContact> phones = SsaHelper.GetAllPhones(ssaObject);
            if (phones != null)
            {
                for (int i = 0; i < phones.Count; i++)
                {
                    // IsFirstCell is true for index 0 of each list separately, so the first phone
                    // cell and the first email cell are both flagged; a null list adds no cells.
                    rows.Add(new ContactCellViewModel() { Type = Res.strings.phone, Value = phones[i].Value, IsFirstCell = i == 0 });
                }
            }

            // Add email info cells
            List<SsaContact> emails = SsaHelper.GetAllEmail(ssaObject);
            if (emails != null)
            {
                for (int i = 0; i < emails.Count; i++)
                {
                    rows.Add(new ContactCellViewModel() { Type = Res.strings.email, Value = emails[i].Value, IsFirstCell = i == 0 });
                }
            }
        }
    }
}
