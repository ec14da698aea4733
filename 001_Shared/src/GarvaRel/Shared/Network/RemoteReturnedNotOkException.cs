/*
 * Exception for a server reply that was not OK, keeping its Error and the server's status message.
 */
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.Network
{
    public class RemoteReturnedNotOkException : GarvaRelException
    {
        public string StatusMessage { get; }

        public RemoteReturnedNotOkException(Error error, string statusMessage = null) : base(error)
        {
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// Copies the status code and message from a response without checking IsOkResponse.
        /// </summary>
        public static RemoteReturnedNotOkException FromResponse<T>(RemoteResponse<T> response)
        {
            return new RemoteReturnedNotOkException(response.StatusCode, response.StatusMessage);
        }

        /// <summary>
        /// Appends the status message after a colon only when it is non-empty: base text "X" with
        /// message "busy" gives "X: busy".
        /// </summary>
        public override string Message => string.IsNullOrEmpty(StatusMessage) ? base.Message : base.Message + ": " + StatusMessage;
    }
}
