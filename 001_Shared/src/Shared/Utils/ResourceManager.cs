/*
 * Holds the app's localized texts as public static readonly fields, each copied from the
 * Res.BB_GarvaRel strings, errors or faqs member of the same name, plus a small FAQ dictionary.
 * GetErrorString fetches any of these fields by name at run time through reflection. Because each
 * field is named exactly like the resource member it reads, one name works both for direct access
 * and for lookup. All values are read once, when the class is first initialized, and are not
 * refreshed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Shared.Utils
{
    /// <summary>
    /// Static, so it is never instantiated. Field initializers run in textual order during type
    /// initialization; if any resource member throws there, every later use of the class fails with
    /// TypeInitializationException.
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// Gets the error string from resource  using reflection.
        /// </summary>
        public static string GetErrorString(string name)
        {
            // Any failure while finding or reading the field becomes null, so callers only ever
            // get a string or null. For example, a null name makes GetField throw
            // ArgumentNullException, which the catch below turns into null.
            try
            {
                // GetField(string) searches public fields only, static or instance, and matches
                // case-sensitively. "not_found_message" finds a field but "Not_Found_Message" does
                // not. Methods and properties are never matched, so "GetErrorString" yields null.
                FieldInfo fieldInfo = typeof(ResourceManager).GetField(name);

                // An unknown name and a field holding null both give null, so callers cannot tell
                // the two apart.
                if (fieldInfo == null)
                    return null;

                // The null target suits static fields, and every field in this class is static.
                object fieldValue = fieldInfo.GetValue(null);
                // ToString returns a string field unchanged. For the FAQs field it returns the
                // dictionary's type text, not an entry, so FAQ texts must be read from the
                // dictionary by key.
                return fieldValue == null ? null : fieldValue.ToString();
            }
            catch (Exception)
            {
                // The exception is dropped without logging, so a failed lookup looks the same as a
                // missing name.
                return null;
            }
        }
        /// <summary>
        /// Keys repeat the faqs member names, and only these four exist. An indexer read of any
        /// other key throws KeyNotFoundException, while TryGetValue returns false. The initializer
        /// calls Add, so a repeated key would throw during type initialization and break the whole
        /// class.
        /// </summary>
        public static readonly Dictionary<string, string> FAQs = new Dictionary<string, string>
        {
            { "faq_answer_6", Res.BB_GarvaRel.faqs.faq_answer_6},
            { "faq_answer_7", Res.BB_GarvaRel.faqs.faq_answer_7},
            { "faq_question_9", Res.BB_GarvaRel.faqs.faq_question_9 },
            { "faq_answer_9", Res.BB_GarvaRel.faqs.faq_answer_9},
        };
        /// <summary>
        /// From here through NSBluetoothAlwaysUsageDescription, each field copies the
        /// Res.BB_GarvaRel.strings member of the identical name. To add a text, add a field with
        /// the resource's exact name so GetErrorString can find it.
        /// </summary>
        public static readonly string app_name = Res.BB_GarvaRel.strings.app_name;
        /// <summary>
        /// These fields are readonly, so assigning them anywhere but their initializer will not
        /// compile; to change a text, change the resource it copies.
        /// </summary>
        public static readonly string please_register_email = Res.BB_GarvaRel.strings.please_register_email;
        public static readonly string detailed_email_instruction = Res.BB_GarvaRel.strings.detailed_email_instruction;
        public static readonly string register_new_email = Res.BB_GarvaRel.strings.register_new_email;
        public static readonly string registration_first_time_dialog_regular = Res.BB_GarvaRel.strings.registration_first_time_dialog_regular;
        public static readonly string where_to_find_organization_code = Res.BB_GarvaRel.strings.where_to_find_organization_code;
        public static readonly string about_us_website = Res.BB_GarvaRel.strings.about_us_website;
        public static readonly string about_us_website_url = Res.BB_GarvaRel.strings.about_us_website_url;
        public static readonly string notifications_off_message = Res.BB_GarvaRel.strings.notifications_off_message;
        public static readonly string user_preference_title = Res.BB_GarvaRel.strings.user_preference_title;
        /// <summary>
        /// Lookup is by exact name, so a name built as "permission_required_header_" plus "phone"
        /// resolves to this field. A suffix with no matching field returns null.
        /// </summary>
        public static readonly string permission_required_header_phone = Res.BB_GarvaRel.strings.permission_required_header_phone;
        public static readonly string permission_required_header_photo = Res.BB_GarvaRel.strings.permission_required_header_photo;
        public static readonly string permission_required_header_storage = Res.BB_GarvaRel.strings.permission_required_header_storage;
        public static readonly string permission_required_header_microphone = Res.BB_GarvaRel.strings.permission_required_header_microphone;
        public static readonly string permission_required_registration_location_title = Res.BB_GarvaRel.strings.permission_required_registration_location_title;
        public static readonly string enable_app_location_permission = Res.BB_GarvaRel.strings.enable_app_location_permission;
        public static readonly string accountability_officer_response_dialog_bold = Res.BB_GarvaRel.strings.accountability_officer_response_dialog_bold;
        public static readonly string accountability_officer_response_dialog_button_title = Res.BB_GarvaRel.strings.accountability_officer_response_dialog_button_title;
        public static readonly string permission_required_header_photo_library = Res.BB_GarvaRel.strings.permission_required_header_photo_library;
        public static readonly string ble_device_bluetooth_ON_OFF_message = Res.BB_GarvaRel.strings.ble_device_bluetooth_ON_OFF_message;
        public static readonly string location_disclaimer_1 = Res.BB_GarvaRel.strings.location_disclaimer_1;
        public static readonly string os_security_compromised_message = Res.BB_GarvaRel.strings.os_security_compromised_message;
        public static readonly string biometric_authentication_title = Res.BB_GarvaRel.strings.biometric_authentication_title;
        /// <summary>
        /// These names keep the resource's casing, including kTCCServiceMediaLibrary and the
        /// NS-prefixed fields. GetErrorString needs that exact casing to find them.
        /// </summary>
        public static readonly string kTCCServiceMediaLibrary = Res.BB_GarvaRel.strings.kTCCServiceMediaLibrary;
        public static readonly string NSCameraUsageDescription = Res.BB_GarvaRel.strings.NSCameraUsageDescription;
        public static readonly string NSMicrophoneUsageDescription = Res.BB_GarvaRel.strings.NSMicrophoneUsageDescription;
        public static readonly string NSPhotoLibraryUsageDescription = Res.BB_GarvaRel.strings.NSPhotoLibraryUsageDescription;
        public static readonly string whats_new_account = Res.BB_GarvaRel.strings.whats_new_account;
        public static readonly string NSBluetoothAlwaysUsageDescription = Res.BB_GarvaRel.strings.NSBluetoothAlwaysUsageDescription;
        /// <summary>
        /// From here to the end, each field copies the Res.BB_GarvaRel.errors member of the same
        /// name. For example, GetErrorString("cannot_connect_to_garvarel") returns this field's
        /// value, while "cannot_connect" returns null.
        /// </summary>
        public static readonly string cannot_connect_to_garvarel = Res.BB_GarvaRel.errors.cannot_connect_to_garvarel;
        public static readonly string cannot_connect_to_garvarel_short = Res.BB_GarvaRel.errors.cannot_connect_to_garvarel_short;
        public static readonly string failed_to_get_ssa_objects_message = Res.BB_GarvaRel.errors.failed_to_get_ssa_objects_message;
        public static readonly string failed_to_get_user_ssa_permission_message = Res.BB_GarvaRel.errors.failed_to_get_user_ssa_permission_message;
        public static readonly string internal_server_error_message = Res.BB_GarvaRel.errors.internal_server_error_message;
        public static readonly string iws_not_live_message = Res.BB_GarvaRel.errors.iws_not_live_message;
        public static readonly string iws_not_live_or_not_responsive_message = Res.BB_GarvaRel.errors.iws_not_live_or_not_responsive_message;
        public static readonly string not_found_message = Res.BB_GarvaRel.errors.not_found_message;
        /// <summary>
        /// The pss_ prefix is part of each field name, so a lookup without it, such as
        /// "access_code_expired_message", returns null.
        /// </summary>
        public static readonly string pss_access_code_expired_message = Res.BB_GarvaRel.errors.pss_access_code_expired_message;
        public static readonly string pss_alert_map_unavailable_message = Res.BB_GarvaRel.errors.pss_alert_map_unavailable_message;
        public static readonly string pss_alerts_retrieval_error_message = Res.BB_GarvaRel.errors.pss_alerts_retrieval_error_message;
        public static readonly string pss_could_not_verify_email_msg_message = Res.BB_GarvaRel.errors.pss_could_not_verify_email_msg_message;
        public static readonly string pss_dlvflow_null_params_message = Res.BB_GarvaRel.errors.pss_dlvflow_null_params_message;
        public static readonly string pss_dlv_non_int_recpient_id_message = Res.BB_GarvaRel.errors.pss_dlv_non_int_recpient_id_message;
        public static readonly string pss_dlv_status_failure_message = Res.BB_GarvaRel.errors.pss_dlv_status_failure_message;
        public static readonly string pss_dlv_unauthorized_message = Res.BB_GarvaRel.errors.pss_dlv_unauthorized_message;
        public static readonly string pss_empty_alerts_job_param_message = Res.BB_GarvaRel.errors.pss_empty_alerts_job_param_message;
        public static readonly string pss_empty_org_token_message = Res.BB_GarvaRel.errors.pss_empty_org_token_message;
        public static readonly string pss_failed_to_authenticate_message = Res.BB_GarvaRel.errors.pss_failed_to_authenticate_message;
        public static readonly string pss_failed_to_register_device_message = Res.BB_GarvaRel.errors.pss_failed_to_register_device_message;
        public static readonly string pss_failed_to_register_unsupported_dtype_message = Res.BB_GarvaRel.errors.pss_failed_to_register_unsupported_dtype_message;
        public static readonly string pss_failed_to_unregister_message = Res.BB_GarvaRel.errors.pss_failed_to_unregister_message;
        public static readonly string pss_failure_add_media_to_event_message = Res.BB_GarvaRel.errors.pss_failure_add_media_to_event_message;
        public static readonly string pss_failure_dlv_track_message = Res.BB_GarvaRel.errors.pss_failure_dlv_track_message;
        public static readonly string pss_failure_to_add_media_data_message = Res.BB_GarvaRel.errors.pss_failure_to_add_media_data_message;
        public static readonly string pss_fail_to_track_response_message = Res.BB_GarvaRel.errors.pss_fail_to_track_response_message;
        public static readonly string pss_fail_user_response_message = Res.BB_GarvaRel.errors.pss_fail_user_response_message;
        public static readonly string pss_general_register_error_message = Res.BB_GarvaRel.errors.pss_general_register_error_message;
        public static readonly string pss_get_updates_out_fail_message = Res.BB_GarvaRel.errors.pss_get_updates_out_fail_message;
        public static readonly string pss_get_user_access_code_db_error_message = Res.BB_GarvaRel.errors.pss_get_user_access_code_db_error_message;
        public static readonly string pss_internal_error_message = Res.BB_GarvaRel.errors.pss_internal_error_message;
        public static readonly string pss_internal_error_with_exception_msg_message = Res.BB_GarvaRel.errors.pss_internal_error_with_exception_msg_message;
        public static readonly string pss_invalid_dlv_taskid_message = Res.BB_GarvaRel.errors.pss_invalid_dlv_taskid_message;
        public static readonly string pss_invalid_email_udid_hash_message = Res.BB_GarvaRel.errors.pss_invalid_email_udid_hash_message;
        public static readonly string pss_invalid_event_id_message = Res.BB_GarvaRel.errors.pss_invalid_event_id_message;
        public static readonly string pss_invalid_geolocation_message = Res.BB_GarvaRel.errors.pss_invalid_geolocation_message;
        public static readonly string pss_invalid_response_message = Res.BB_GarvaRel.errors.pss_invalid_response_message;
        public static readonly string pss_invalid_resp_option_message = Res.BB_GarvaRel.errors.pss_invalid_resp_option_message;
        public static readonly string pss_media_unavailable_message = Res.BB_GarvaRel.errors.pss_media_unavailable_message;
        public static readonly string pss_mis_match_recipient_id_message = Res.BB_GarvaRel.errors.pss_mis_match_recipient_id_message;
        public static readonly string pss_missed_response_cache_message = Res.BB_GarvaRel.errors.pss_missed_response_cache_message;
        public static readonly string pss_missing_content_type_message = Res.BB_GarvaRel.errors.pss_missing_content_type_message;
        public static readonly string pss_missing_media_id_message = Res.BB_GarvaRel.errors.pss_missing_media_id_message;
        public static readonly string pss_missing_media_type_message = Res.BB_GarvaRel.errors.pss_missing_media_type_message;
        public static readonly string pss_missing_udid_message = Res.BB_GarvaRel.errors.pss_missing_udid_message;
        public static readonly string pss_missing_x_garvarel_client_message = Res.BB_GarvaRel.errors.pss_missing_x_garvarel_client_message;
        public static readonly string pss_operator_map_unavailable_message = Res.BB_GarvaRel.errors.pss_operator_map_unavailable_message;
        public static readonly string pss_post_event_failure_message = Res.BB_GarvaRel.errors.pss_post_event_failure_message;
        public static readonly string pss_post_event_null_params_message = Res.BB_GarvaRel.errors.pss_post_event_null_params_message;
        public static readonly string pss_post_media_failure_message = Res.BB_GarvaRel.errors.pss_post_media_failure_message;
        public static readonly string pss_post_media_form_failure_message = Res.BB_GarvaRel.errors.pss_post_media_form_failure_message;
        public static readonly string pss_post_user_tracking_fail_message = Res.BB_GarvaRel.errors.pss_post_user_tracking_fail_message;
        public static readonly string pss_post_user_tracking_null_params_message = Res.BB_GarvaRel.errors.pss_post_user_tracking_null_params_message;
        public static readonly string pss_request_timeout_message = Res.BB_GarvaRel.errors.pss_request_timeout_message;
        public static readonly string pss_vps_map_unavailable_message = Res.BB_GarvaRel.errors.pss_vps_map_unavailable_message;
        /// <summary>
        /// Fields outside the pss_ group, like system_error_message, are found the same way; field
        /// order has no effect on lookup.
        /// </summary>
        public static readonly string system_error_message = Res.BB_GarvaRel.errors.system_error_message;
        public static readonly string system_error_at_check_mpn_enabled_for_vps_message = Res.BB_GarvaRel.errors.system_error_at_check_mpn_enabled_for_vps_message;
        public static readonly string user_not_active_message = Res.BB_GarvaRel.errors.user_not_active_message;
        public static readonly string uncaught_exception_message = Res.BB_GarvaRel.errors.uncaught_exception_message;
        public static readonly string url_encoding_message = Res.BB_GarvaRel.errors.url_encoding_message;
        public static readonly string location_services_disabled_message = Res.BB_GarvaRel.errors.location_services_disabled_message;
        public static readonly string event_check_in_location_message = Res.BB_GarvaRel.errors.event_check_in_location_message;
        public static readonly string event_generic_send_emergency_message = Res.BB_GarvaRel.errors.event_generic_send_emergency_message;
        public static readonly string mobile_pdf_downloading_error_message = Res.BB_GarvaRel.errors.mobile_pdf_downloading_error_message;
        public static readonly string mobile_notifier_generic_alerts_fetch_message = Res.BB_GarvaRel.errors.mobile_notifier_generic_alerts_fetch_message;
        public static readonly string location_access_denied_message = Res.BB_GarvaRel.errors.location_access_denied_message;
        public static readonly string certificate_user_not_active_message = Res.BB_GarvaRel.errors.certificate_user_not_active_message;
        public static readonly string certificate_user_not_found_message = Res.BB_GarvaRel.errors.certificate_user_not_found_message;
        /// <summary>
        /// Last errors field. A field added after it is initialized after all the fields above it.
        /// </summary>
        public static readonly string pss_cross_product_registration_error_message = Res.BB_GarvaRel.errors.pss_cross_product_registration_error_message;

    }
}
