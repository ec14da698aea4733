/*
 * Wraps an Error value in an exception whose message is the value's text, and lets subclasses
 * override how ErrorInfo is built from it.
 */
using System;

namespace GarvaRel.Shared.ErrorManagement
{
    public class GarvaRelException : Exception
    {
        protected readonly Error error;

        public Error Error {
            get { return error;  }
        }

        public virtual ErrorInfo ErrorInfo
        {
            get { return Errors.ByStatusCode(error); }
        }

        public GarvaRelException(Error error, Exception e=null) : base(error.ToString(), e)
        {
            this.error = error;
        }
    }
}
