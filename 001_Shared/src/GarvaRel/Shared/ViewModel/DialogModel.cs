/*
 * Holds the fixed title, message and button labels for one dialog, plus an optional close
 * callback. Each dialog is built either from plain strings or from an ErrorInfo.
 */
using System;
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.ViewModel
{
    public class DialogModel : IDialogModel
    {
        /// <summary>
        /// These are dialog result codes. The button codes 0, 1 and 2 match positions in
        /// ButtonLabels, while the close-icon code 101 is well apart from them.
        /// </summary>
        public const int CloseIconPressed = 101;
        public const int FirstButtonPressed = 0;
        public const int SecondButtonPressed = 1;
        public const int ThirdButtonPressed = 2;

        readonly string title;
        readonly string message;
        readonly string[] buttonLabels;
        Action onclose;
        public string Title => title;
        public string Message => message;
        public string[] ButtonLabels => buttonLabels;
        public Action OnClose => onclose;

        public DialogModel(string title, string message, string[] buttonLabels, Action onClose = null)
        {
            this.title = title;
            this.message = message;
            this.buttonLabels = buttonLabels;
            onclose = onClose;
        }

        /// <summary>
        /// Single-button form that shows the error's DisplayMessage, not its raw Message, with
        /// DismissLabel as the only label.
        /// </summary>
        public DialogModel(ErrorInfo errorInfo, Action onClose = null)
        {
            this.title = errorInfo.Title;
            this.message = errorInfo.DisplayMessage;
            this.buttonLabels = new[] { errorInfo.DismissLabel };
            onclose = onClose;
        }

        /// <summary>
        /// The error code is added in brackets after the raw message: Message "Timeout" with
        /// ErrorCode 42 gives "Timeout [42]". The labels are ordered dismiss first, then
        /// leftBtnLabel.
        /// </summary>
        public DialogModel(ErrorInfo errorInfo, string leftBtnLabel, Action onClose = null)
        {
            var message = errorInfo.Message;
            var errorCode = errorInfo.ErrorCode;
            this.message = $"{message} [{errorCode}]";
            this.title = errorInfo.Title;
            this.buttonLabels = new[] { errorInfo.DismissLabel, leftBtnLabel };
            onclose = onClose;
        }

        /// <summary>
        /// Same message format as above, but DismissLabel is not used and the labels run right then
        /// left, so index 0 holds rightBtnLabel.
        /// </summary>
        public DialogModel(ErrorInfo errorInfo, string leftBtnLabel, string rightBtnLabel, Action onClose = null)
        {
            var message = errorInfo.Message;
            var errorCode = errorInfo.ErrorCode;
            this.message = $"{message} [{errorCode}]";
            this.title = errorInfo.Title;
            this.buttonLabels = new[] { rightBtnLabel, leftBtnLabel };
            onclose = onClose;
        }

        /// <summary>
        /// The capitalised parameters are the title and message. Labels run right then left, as in
        /// the three-label ErrorInfo form.
        /// </summary>
        public DialogModel(string Title, string Message, string leftBtnLabel, string rightBtnLabel, Action onClose = null)
        {
            message = Message;
            title = Title;
            this.buttonLabels = new[] { rightBtnLabel, leftBtnLabel };
            onclose = onClose;
        }

    }
}
