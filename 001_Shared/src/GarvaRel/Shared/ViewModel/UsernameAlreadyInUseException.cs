/*
 * Exception type with only a parameterless constructor, carrying no message of its own.
 */
using System;

namespace GarvaRel.Shared.ViewModel
{
    public class UserExistException : Exception
    {
        public UserExistException()
        {
        }
    }
}
