/*
 * Confirmation dialog for deleting an organization, with a fixed title and message, Cancel on the
 * left and OK on the right.
 */
using GarvaRel.Shared.Model;
using System;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class DeleteOrganizationDialogViewModel : TwoButtonDialogViewModel
    {
        public DeleteOrganizationDialogViewModel() : base(Res.strings.delete_title,
                                                          Res.strings.delete_message,
                                                          Res.strings.cancel,
                                                          Res.strings.OK)
        {

        }
        /// <summary>
        /// Chains to the parameterless constructor so all four texts exist before the optional
        /// actions are stored; a null action is stored as null.
        /// </summary>
        public DeleteOrganizationDialogViewModel
            (Action RightButtonAction = null, Action leftButtonAction = null) : this()
        {
            this.RightButtonAction = RightButtonAction;
            this.LeftButtonAction = leftButtonAction;
        }
    }
}
