/*
 * Builds resource lookup keys from Error and TargetMethod values. An entry in the renamed table
 * wins; otherwise the member name is split into words and lowered.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.Utils
{
    // Enum member name -> resource key prefix: PssInvalidEmail -> pss_invalid_email.
    public static class ResxCodeExtensions
    {
        // Errors whose resource keys were written under another name.
        private static readonly Dictionary<Error, string> renamed = new Dictionary<Error, string>
        {
            { Error.VideoCompression, "video_compression_error" },
            { Error.URLEncodingError, "url_encoding" },
            { Error.PssInvalidGeolocatoin, "pss_invalid_geolocation" },
            { Error.PSSFailedToUnregisterDevice, "pss_failed_to_unregister" },
            { Error.RegistrationInvalidAccessCodeReturned, "registration_invalid_access_code" },
            { Error.LocationPermissionDenied, "location_access_denied" },
            { Error.PSSMissingXGarvaRelClient, "pss_missing_x_garvarel_client" },
        };

        public static string ToResxCode(this Error error)
        {
            string code;
            // URLEncodingError would become url_encoding_error, but the table's url_encoding is
            // returned instead.
            return renamed.TryGetValue(error, out code) ? code : ToSnakeCase(error.ToString());
        }

        public static string ToResxCode(this TargetMethod method)
        {
            return ToSnakeCase(method.ToString());
        }

        private static string ToSnakeCase(string name)
        {
            // The first pass ends an acronym before a capitalised word; the second splits a
            // lower-case letter or digit from the next capital. PSSFailedToUnregisterDevice
            // becomes PSS_FailedToUnregisterDevice, then pss_failed_to_unregister_device.
            var words = Regex.Replace(name, "([A-Z]+)([A-Z][a-z])", "$1_$2");
            return Regex.Replace(words, "([a-z0-9])([A-Z])", "$1_$2").ToLowerInvariant();
        }
    }
}
