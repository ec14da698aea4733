/*
 * Exposes the organization configuration held by the shared connection singleton and the localized
 * select-button text; the title setter is private, so only this class can set it.
 */
using System;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel
{
    public class OrganizationDetailsViewModel : ViewModel
    {
        public Organization Organization { get { return OrganizationConnection.Instance.Configuration; } }

        public String ActionBarTitle { get; private set; }

        public String ActionBarRightButtonText { get { return Res.strings.select_button_text; } }

        public OrganizationDetailsViewModel()
        {
        }
    }

}
