/*
 * Thrown by SendEmailAsync when the email address fails validation.
 */
using System;

namespace GarvaRel.Shared.Registration
{
    public class InvalidEmailException : Exception
    {
        public InvalidEmailException(string message) : base(message)
        {
        }
    }
}
