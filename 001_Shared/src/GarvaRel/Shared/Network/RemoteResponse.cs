/*
 * Server response holding a status code, its string form, a message and a typed result.
 */
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.Network
{
    public class RemoteResponse<T>
    {
        public Error StatusCode { get; set; }
        public string StatusCodeString { get; set; }
        public string StatusMessage { get; set; }
        public T Result { get; set; }

        /// <summary>
        /// ApplicationWillExpire counts as OK along with Ok, so such a reply is not treated as a
        /// failure.
        /// </summary>
        public bool IsOkResponse()
        {
            return StatusCode == Error.Ok || StatusCode == Error.ApplicationWillExpire;
        }
    }
}
