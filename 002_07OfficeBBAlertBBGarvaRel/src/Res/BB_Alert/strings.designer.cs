#pragma warning disable 1591

namespace Res.BB_Alert {
    
    
    /// <summary>
    ///  Strings Class
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        ///</summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Res.BB_Alert.strings", typeof(strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        ///</summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string app_name {
            get {
                return ResourceManager.GetString("app_name", resourceCulture);
            }
        }
        
        public static string please_register_email {
            get {
                return ResourceManager.GetString("please_register_email", resourceCulture);
            }
        }
        
        public static string detailed_email_instruction {
            get {
                return ResourceManager.GetString("detailed_email_instruction", resourceCulture);
            }
        }
        
        public static string register_new_email {
            get {
                return ResourceManager.GetString("register_new_email", resourceCulture);
            }
        }
        
        public static string registration_first_time_dialog_regular {
            get {
                return ResourceManager.GetString("registration_first_time_dialog_regular", resourceCulture);
            }
        }
        
        public static string where_to_find_organization_code {
            get {
                return ResourceManager.GetString("where_to_find_organization_code", resourceCulture);
            }
        }
        
        public static string about_us_website {
            get {
                return ResourceManager.GetString("about_us_website", resourceCulture);
            }
        }
        
        public static string about_us_website_url {
            get {
                return ResourceManager.GetString("about_us_website_url", resourceCulture);
            }
        }
        
        public static string notifications_off_message {
            get {
                return ResourceManager.GetString("notifications_off_message", resourceCulture);
            }
        }
        
        public static string user_preference_title {
            get {
                return ResourceManager.GetString("user_preference_title", resourceCulture);
            }
        }
        
        public static string kTCCServiceMediaLibrary {
            get {
                return ResourceManager.GetString("kTCCServiceMediaLibrary", resourceCulture);
            }
        }
        
        public static string NSCameraUsageDescription {
            get {
                return ResourceManager.GetString("NSCameraUsageDescription", resourceCulture);
            }
        }
        
        public static string NSMicrophoneUsageDescription {
            get {
                return ResourceManager.GetString("NSMicrophoneUsageDescription", resourceCulture);
            }
        }
        
        public static string NSPhotoLibraryUsageDescription {
            get {
                return ResourceManager.GetString("NSPhotoLibraryUsageDescription", resourceCulture);
            }
        }
        
        public static string whats_new_account {
            get {
                return ResourceManager.GetString("whats_new_account", resourceCulture);
            }
        }
        
        public static string permission_required_header_phone {
            get {
                return ResourceManager.GetString("permission_required_header_phone", resourceCulture);
            }
        }
        
        public static string permission_required_header_photo {
            get {
                return ResourceManager.GetString("permission_required_header_photo", resourceCulture);
            }
        }
        
        public static string permission_required_header_storage {
            get {
                return ResourceManager.GetString("permission_required_header_storage", resourceCulture);
            }
        }
        
        public static string permission_required_header_microphone {
            get {
                return ResourceManager.GetString("permission_required_header_microphone", resourceCulture);
            }
        }
        
        public static string permission_required_registration_location_title {
            get {
                return ResourceManager.GetString("permission_required_registration_location_title", resourceCulture);
            }
        }
        
        public static string enable_app_location_permission {
            get {
                return ResourceManager.GetString("enable_app_location_permission", resourceCulture);
            }
        }
        
        public static string accountability_officer_response_dialog_bold {
            get {
                return ResourceManager.GetString("accountability_officer_response_dialog_bold", resourceCulture);
            }
        }
        
        public static string accountability_officer_response_dialog_button_title {
            get {
                return ResourceManager.GetString("accountability_officer_response_dialog_button_title", resourceCulture);
            }
        }
        
        public static string permission_required_header_photo_library {
            get {
                return ResourceManager.GetString("permission_required_header_photo_library", resourceCulture);
            }
        }
        
        public static string ble_device_bluetooth_ON_OFF_message {
            get {
                return ResourceManager.GetString("ble_device_bluetooth_ON_OFF_message", resourceCulture);
            }
        }
        
        public static string location_disclaimer_1 {
            get {
                return ResourceManager.GetString("location_disclaimer_1", resourceCulture);
            }
        }
        
        public static string NSBluetoothAlwaysUsageDescription {
            get {
                return ResourceManager.GetString("NSBluetoothAlwaysUsageDescription", resourceCulture);
            }
        }
        
        public static string os_security_compromised_message {
            get {
                return ResourceManager.GetString("os_security_compromised_message", resourceCulture);
            }
        }
        
        public static string biometric_authentication_title {
            get {
                return ResourceManager.GetString("biometric_authentication_title", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
