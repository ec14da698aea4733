/*
 * Wraps any exception's message in a generic unknown-error ErrorInfo with code ZZZZ.
 */
using System;

namespace GarvaRel.Shared.ErrorManagement
{
    public static class ExceptionExtensions
    {
        public static ErrorInfo GetErrorInfo(this Exception e)
        {
            return Errors.UnknownError(e.Message);  
        }
    }
}
