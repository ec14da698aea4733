/*
 * Base model for the two-button dialogs: settable texts for the title, body and both buttons, plus
 * callbacks for each button and for closing.
 */
using System;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class TwoButtonDialogViewModel
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string LeftButtonText { get; set; }
        public string RightButtonText { get; set; }
        public Action RightButtonAction { get; set; }
        public Action LeftButtonAction { get; set; }
        public Action OnClose { get; set; }

        /// <summary>
        /// Mind the parameter order: the left text comes before the right text, but the right
        /// action comes before the left action.
        /// </summary>
        public TwoButtonDialogViewModel(string dialogTitle, string messageBody, string leftButtonText, string rightButtonText, Action rightAction = null, Action leftAction = null, Action onClose = null)
        {
            Title = dialogTitle;
            Body = messageBody;
            LeftButtonText = leftButtonText;
            RightButtonText = rightButtonText;
            RightButtonAction = rightAction;
            LeftButtonAction = leftAction;
            OnClose = onClose;
        }
        /// <summary>
        /// Used by subclasses that set their properties after construction.
        /// </summary>
        public TwoButtonDialogViewModel()
        {
        }
    }
}
