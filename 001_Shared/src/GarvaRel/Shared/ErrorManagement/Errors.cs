/*
 * Builds a table from every Error value to a prebuilt ErrorInfo whose title and message keys are
 * the value's resx code plus _title and _message. The static constructor fills the table once, and
 * Init can trigger that early. ByStatusCode hands out the same shared instance on each call, while
 * BySpecialStatusCode builds a fresh one each time.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Utils;
using System;

namespace GarvaRel.Shared.ErrorManagement
{
    public static class Errors
    {
        private static readonly Dictionary<Error, ErrorInfo> infos = new Dictionary<Error, ErrorInfo>();

        public static ErrorInfo ByStatusCode(Error statusCode)
        {
            if (!infos.ContainsKey(statusCode))
            {
                // Reached for values outside the enum, such as an integer cast to Error, since
                // every defined value is added at startup.
                throw new InvalidOperationException("StatusCode " + statusCode + " not found");
            }

            return infos[statusCode];
        } 
        /// <summary>
        /// Returns a fresh instance with OK as its dismiss label and DisplayMessage set to the bare
        /// message without the bracketed code; the table check only validates the value.
        /// </summary>
        public static ErrorInfo BySpecialStatusCode(Error statusCode)
        {
            if (!infos.ContainsKey(statusCode))
            {
                throw new InvalidOperationException("StatusCode " + statusCode + " not found");
            }
            string resxCode = statusCode.ToResxCode();
            var errorInfo = new ErrorInfo(statusCode, resxCode + "_title", resxCode + "_message", new ErrorCodes()[statusCode]);
            errorInfo.DismissLabel = Res.strings.OK;
            errorInfo.DisplayMessage = errorInfo.Message;
            return errorInfo;
        }

        public static ErrorInfo UnknownError(string message)
        {
            return new ErrorInfo(Error.UnknownGeneric, "Unknown Error", message, "ZZZZ");
        }

        public static void Init()
        {
            // just calls static constructor
            object x = infos == null;
        }

        static Errors()
        {
            var sessionErrorCodes = new ErrorCodes();
            try
            {
                foreach (Error error in Enum.GetValues(typeof(Error)))
                {
                    string resxCode = error.ToResxCode();
                    string errorCode = sessionErrorCodes[error];

                    infos.Add(error, new ErrorInfo(error, resxCode + "_title", resxCode + "_message", errorCode));
                }
            }
            catch (Exception e)
            {
                // Rethrown after logging; a failed static constructor makes every later use of
                // Errors throw TypeInitializationException.
                Logger.Error("Failed to initialize errors: {0}", e);
                throw;
            }
        }
    }
}
