/*
 * Thrown by SendEmailAsync when the configured PSS url is malformed.
 */
using System;

namespace GarvaRel.Shared.Registration
{
    public class InvalidPssUrlException : Exception
    {
        public InvalidPssUrlException(string message) : base(message)
        {

        }
    }
}
