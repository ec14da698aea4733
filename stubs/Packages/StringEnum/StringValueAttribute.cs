// Stand-in for the NuGet package StringEnum (not served by the registry): only the members GarvaRel calls.
using System;

namespace StringEnum
{
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
