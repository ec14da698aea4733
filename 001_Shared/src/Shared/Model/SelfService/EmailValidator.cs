using Res;
using System;
using System.Text.RegularExpressions;

namespace Shared.Model.SelfService
{
    /// <summary>
    /// Email validator.
    /// </summary>
    public class EmailValidator : IValidator
    {
        private DeviceOrAttribute deviceOrAttribute;
        /// <summary>
        /// One response object is reused across calls. ErrorMessage is not cleared when a later
        /// value passes.
        /// </summary>
        private ValidationResponse result;
        public EmailValidator(DeviceOrAttribute deviceOrAttribute)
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
            // Null stays null here; the emptiness check below covers both null and blank input.
            if (value != null)
            {
                value = value.Trim();
            }

            // is value empty ?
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
                    //Value empty but is optional
                    return result;
                }
            }

            // Is not empty
            // use regex to check if its a valid email
            // Return invalid email address
            string pattern = "^(([\\w!#$%&amp;'*+\\/=?`{|}~^-]+(?:\\.[\\w!#$%&amp;'*+\\/=?`{|}~^-]+)*)@([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]{0}\\.)+[a-zA-Z]{1,15})$";
            if (!Regex.Match(value, pattern).Success)
            {
                result.IsValid = false;
                result.ErrorMessage = strings.invalid_email;
                return result;
            }
            return result;
        }
    }
}
