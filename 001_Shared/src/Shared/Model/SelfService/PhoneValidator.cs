using GarvaRel.Shared;
using Res;
using System;

namespace Shared.Model.SelfService
{
    /// <summary>
    /// Any letter fails, including an "x" extension marker, so "555x12" is rejected. Digits, spaces
    /// and symbols like + - ( ) pass.
    /// </summary>
    public class PhoneValidator : IValidator
    {
        private DeviceOrAttribute deviceOrAttribute;
        /// <summary>
        /// One response object is reused across calls. ErrorMessage is not cleared on success.
        /// </summary>
        private ValidationResponse result;
        public PhoneValidator(DeviceOrAttribute deviceOrAttribute)
        {
            this.deviceOrAttribute = deviceOrAttribute;
            result = new ValidationResponse();
        }

        /// <summary>
        /// Validates the value.
        /// </summary>
        /// <returns>The validate.</returns>
        /// <param name="value">Value.</param>
        public ValidationResponse Validate(string value)
        {
            result.IsValid = true;

            // Is empty
            // trim
            if (value != null)
            {
                value = value.Trim();
            }

            if (string.IsNullOrEmpty(value))
            {
                // Is empty 
                // Is mandatory
                // Return error message
                if (deviceOrAttribute.IsMandatory)
                {
                    result.IsValid = false;
                    result.ErrorMessage = strings.mandatory_field;
                    return result;
                }
                else
                {
                    // Value empty but is optional
                    return result;
                }
            }
            else
            {
                // Is not empty
                // loop through all char
                // if a character
                // return error message
                for (var i = 0; i < value.Length; i++)
                {
                    if (char.IsLetter(value[i]))
                    {
                        result.IsValid = false;
                        result.ErrorMessage = strings.characters_not_allowed;
                        return result;
                    }
                }
            }
            return result;
        }
    }
}
