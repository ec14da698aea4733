/*
 * Result of an IWS API call together with its status. Setting IWSAPIError also copies that
 * exception's Error into ErrorStatusCode, so IsResponseSuccess reflects the failure.
 */
using System.Collections.Generic;
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.Network.IWSAPI
{
    public class RemoteIWSAPIResponse<T>
    {
        private IWSAPIException iwsApiError;

        public T Result { get; set; }

        public Error ErrorStatusCode { get; set; }

        public List<IWSAPIError> APIErrorsList { get; set; }

        public IWSAPIException IWSAPIError
        {
            get { return iwsApiError; }
            set
            {
                iwsApiError = value;
                // A null exception leaves ErrorStatusCode as it was.
                if (value != null)
                {
                    ErrorStatusCode = value.Error;
                }
            }
        }

        /// <summary>
        /// True only when the code equals IWSAPIResponseSuccess.
        /// </summary>
        public bool IsResponseSuccess()
        {
            return ErrorStatusCode == Error.IWSAPIResponseSuccess;
        }
    }
}
