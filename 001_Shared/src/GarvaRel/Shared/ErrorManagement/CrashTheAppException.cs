/*
 * Exception that ErrorHandler rethrows instead of reporting, letting it crash the app.
 */
using System;

namespace GarvaRel.Shared.ErrorManagement
{
    public class CrashTheAppException : Exception
    {
        public CrashTheAppException(string message) : base(message)
        {
        }
    }
}
