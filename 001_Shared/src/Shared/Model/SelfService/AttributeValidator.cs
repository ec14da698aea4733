using GarvaRel.Shared;
using Res;
using System;

namespace Shared.Model.SelfService
{
    /// <summary>
    /// Attribute validator.
    /// </summary>
    public class AttributeValidator : IValidator
    {
        private DeviceOrAttribute deviceOrAttribute;
        /// <summary>
        /// One response object is reused, so every Validate call changes the instance returned
        /// earlier.
        /// </summary>
        private ValidationResponse result;
        public AttributeValidator(DeviceOrAttribute deviceOrAttribute)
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
            // Only IsValid is reset. ErrorMessage keeps the text from an earlier failure, so check
            // IsValid first.
            result.IsValid = true;
            // Null and whitespace-only input both count as empty. Length checks use the trimmed
            // text.
            value = (value ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(value)) //Is empty
            {
                if (deviceOrAttribute.IsMandatory) //Is empty and mandatory
                {
                    result.IsValid = false;
                    result.ErrorMessage = strings.mandatory_field;
                    return result;
                }
                else
                { //Value empty but is optional
                    return result;
                }
            }

            // Is valid MinValue parameter
            // value.Length < minValue 
            // return with error mesg
            if (!string.IsNullOrEmpty(deviceOrAttribute.MinValue) && value.Length < Convert.ToInt32(deviceOrAttribute.MinValue))
            {
                result.IsValid = false;
                result.ErrorMessage = string.Format(strings.minimum_field_length, deviceOrAttribute.MinValue);
                return result;
            }

            // Is valid MaxValue parameter
            // value.Length > maxValue 
            // return with error mesg
            if (!string.IsNullOrEmpty(deviceOrAttribute.MaxValue) && value.Length > Convert.ToInt32(deviceOrAttribute.MaxValue))
            {
                result.IsValid = false;
                result.ErrorMessage = string.Format(strings.maximum_field_length, deviceOrAttribute.MaxValue);
                return result;
            }

            return result;
        }
    }
}
