/*
 * Holds the texts and callbacks a view needs to show a single-button dialog. ButtonAction and
 * OnClose are separate callbacks, and either may be null.
 */
using System;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class OneButtonDialogViewModel
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string ButtonText { get; set; }
        public Action ButtonAction { get; set; }
        public Action OnClose { get; set; }

        public OneButtonDialogViewModel(string dialogTitle, string messageBody, string buttonText, Action buttonAction = null, Action onClose = null)
        {
            Title = dialogTitle;
            Body = messageBody;
            ButtonText = buttonText;
            ButtonAction = buttonAction;
            OnClose = onClose;
        }

        /// <summary>
        /// Leaves every property at null so callers can fill them through the setters.
        /// </summary>
        public OneButtonDialogViewModel() { }
    }
}
