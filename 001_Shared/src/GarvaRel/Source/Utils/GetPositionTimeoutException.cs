/*
 * Exception type that only passes its message to the base Exception.
 */
using System;

namespace GarvaRel.Source.Utils
{
    public class GetPositionTimeoutException : Exception
    {
        public GetPositionTimeoutException(string message) : base(message)
        {

        }
    }
}
