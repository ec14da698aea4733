/*
 * Holds one error's status, resource keys and code, and turns them into localized text for
 * display. Title and Message are resource keys resolved on each read. ErrorCode is prefixed with
 * the platform code from the DI container, and the constructor reads it to fill DisplayMessage, so
 * that container must be set up before any instance is built.
 */
using Res;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ErrorManagement
{
    public class ErrorInfo
    {
        private readonly string message;
        private readonly string title;
        private readonly string errorCode;
        private readonly Error statusCode;

        /// <summary>
        /// GetErrorString is due to the accessor not having correct name in 3.1 version of iOS required dictionary
        /// has been created to check for such occurences, until Alerts screens are migrated FOR iOS
        /// </summary>
        public string Message { get {
                // Tries the errors resources for the current culture, then the shared fallback
                // lookup, and finally returns the key itself; an empty string from the fallback is
                // returned as is, since ?? only replaces null.
                string messageStr = Res.errors.ResourceManager.GetString(message, Res.errors.Culture);
                if (string.IsNullOrEmpty(messageStr))
                {
                    messageStr = global::Shared.Utils.ResourceManager.GetErrorString(message);
                }
                return messageStr ?? message;
            }}
        public string Title { get {
                string titleStr = Res.errors.ResourceManager.GetString(title, Res.errors.Culture);
                if (string.IsNullOrEmpty(titleStr))
                {
                    titleStr = global::Shared.Utils.ResourceManager.GetErrorString(title);
                }
                return titleStr ?? title;
            } }
      
        /// <summary>
        /// Resolved on every read, e.g. platform code P and errorCode 0042 give P0042.
        /// </summary>
        public string ErrorCode { get { return DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().PlatformCode() + errorCode; } }

        public string DisplayMessage {get; set;}

        public Error StatusCode { get { return statusCode; } }
        public string DismissLabel { get; set; } = strings.dismiss;

        public ErrorInfo(Error statusCode, string title, string message, string errorCode)
        {
            this.statusCode = statusCode;
            this.title = title;
            this.message = message;
            this.errorCode = errorCode;
            // Computed once from the localized message, e.g. text "No network" with code P0042
            // gives "No network [P0042]"; it does not follow later culture changes unless
            // reassigned.
            this.DisplayMessage = string.Format("{0} [{1}]", Message, ErrorCode);
        }

        public override string ToString()
        {
            return string.Format("[ErrorInfo: ErrorCode={0}, StatusCode={1}]", ErrorCode, StatusCode);
        }
    }
}
