/*
 * Holds fixed values shared across the app and runs no logic. BLEConstants collects Bluetooth LE
 * button action names, state and key strings, GATT service and characteristic UUIDs and byte
 * payloads. Constants collects extra keys, request codes, media limits, per-flow location and
 * retry settings, notification channels, target types and server error codes. The values are
 * matched as exact strings or numbers by the code that sends and reads them, so both sides must
 * use the same constant. Most members are const; SCAN_PERIOD, the five byte arrays and the two
 * AUTO_ROTATE flags are static fields read at run time.
 */
using System;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    /// Bluetooth LE button values. UUID strings built on 0000xxxx-0000-1000-8000-00805f9b34fb are
    /// 16-bit Bluetooth SIG assigned numbers expanded into the Bluetooth base UUID; the fffffff
    /// ones are vendor-specific and follow no public assignment.
    /// </summary>
    public static class BLEConstants
    {
	/// <summary>
	/// 30 * 1000 = 30000, milliseconds per the trailing comment; static readonly rather than const,
	/// so callers read it at run time instead of having the value compiled into them.
	/// </summary>
	public static readonly long SCAN_PERIOD = 30 * 1000; //30 Seconds

	/// <summary>
	/// Action names are compared as exact, case-sensitive strings; the manual-disconnect value
	/// below writes 'action' in lower case unlike its neighbours, so it only matches text taken
	/// from this constant.
	/// </summary>
	public const string ACTION_CONNECT_BUTTON_MANUAL = "BLEService.Action.Connect.Button.Manual";
	public const string ACTION_DISCONNECT_BUTTON_MANUAL = "BLEService.action.Disconnect.Button.Manual";
	public const string ACTION_GET_BUTTON_BATTERY = "BLEService.Action.Get.Button.Battery";
	public const string ACTION_GET_BUTTON_RSSI = "BLEService.Action.Get.Button.RSSI";
	public const string ACTION_ENABLE_BUTTON_TESTMODE = "BLEService.Action.Enable.Button.TestMode";
	public const string ACTION_DISABLE_BUTTON_TESTMODE = "BLEService.Action.Disable.Button.TestMode";
	public const string ACTION_CONNECT_BUTTON_AUTO = "BLEService.Action.Connect.Button.Auto";
	public const string ACTION_BLE_DISCONNECT_BT_OFF = "BLEService.Action.Disconnect.Bluetooth.Off";
	public const string ACTION_STOP_SERVICE = "BLEService.Action.Stop.Service";
	/// <summary>
	/// The notification ids in this file (60000 here, 80000 below, 90000 for the location monitor)
	/// are distinct; Android replaces a shown notification when another is posted under the same
	/// id.
	/// </summary>
	public const int SERVICE_RUNNING_NOTIFICATION_ID = 3 * 20000; //60000
	public const string CHANNEL_ID = "garvarel.ble.button.service.channelId";
	public const string EXTRAS_DEVICE_ADDRESS = "DEVICE_ADDRESS";
	public const int BLE_BUTTON_STATE_NOTIFICATION_ID = 4 * 20000; //80000

	/// <summary>
	/// Vendor-specific 128-bit service UUID; the key-detection and app-verification characteristic
	/// UUIDs below share its -00f7-4000-b000-000000000000 tail.
	/// </summary>
	public const string SERVICE_VSN_SIMPLE_SERVICE = "fffffff0-00f7-4000-b000-000000000000";
	/// <summary>
	/// Immediate Alert service, 0x1802; its hex letters are upper case where most UUIDs here use
	/// lower case, so a case-sensitive string comparison with lower-case UUID text would not match.
	/// </summary>
	public const string SERVICE_VSN_IMMEDIATE_ALERT_SERVICE = "00001802-0000-1000-8000-00805F9B34FB";

	public const string CHARACTERISTIC_APP_VERIFICATION = "fffffff5-00f7-4000-b000-000000000000";
	/// <summary>
	/// Battery Service, 0x180F, and its Battery Level characteristic, 0x2A19, which the standard
	/// defines as one byte holding 0 to 100 percent.
	/// </summary>
	public const string SERVICE_BATTERY_LEVEL = "0000180F-0000-1000-8000-00805f9b34fb";
	public const string CHARACTERISTIC_BATTERY_LEVEL = "00002a19-0000-1000-8000-00805f9b34fb";
	/// <summary>
	/// Vendor key-detection characteristics; under GATT, notifications arrive only after the client
	/// writes the Client Characteristic Configuration descriptor (CLIENT_CHARACTERISTIC_CONFIG
	/// below) of the notifying characteristic.
	/// </summary>
	public const string CHARACTERISTIC_KEY_DETECTION_CONFIG = "fffffff2-00f7-4000-b000-000000000000";
	public const string CHARACTERISTIC_KEY_DETECTION_NOTIFY = "fffffff4-00f7-4000-b000-000000000000";

	/// <summary>
	/// Device Information service, 0x180A; by the assigned numbers 0x2A24, 0x2A25, 0x2A27 and
	/// 0x2A28 are the Model Number, Serial Number, Hardware Revision and Software Revision strings,
	/// each read as UTF-8 text.
	/// </summary>
	public const string SERVICE_DEVICE_INFORMATION_SERVICE = "0000180a-0000-1000-8000-00805f9b34fb";
	public const string MODEL_NUMBER_STRING_UUID = "00002a24-0000-1000-8000-00805f9b34fb";
	public const string SERIAL_NUMBER_STRING_UUID = "00002a25-0000-1000-8000-00805f9b34fb";
	public const string HARDWARE_NUMBER_STRING_UUID = "00002a27-0000-1000-8000-00805f9b34fb";
	public const string SOFTWARE_NUMBER_STRING_UUID = "00002a28-0000-1000-8000-00805f9b34fb";
	/// <summary>
	/// Client Characteristic Configuration descriptor, 0x2902: a 2-byte little-endian bit field
	/// where bit 0 turns notifications on and bit 1 indications; the NOTIFICATION_VALUE arrays
	/// below have this layout.
	/// </summary>
	public const string CLIENT_CHARACTERISTIC_CONFIG = "00002902-0000-1000-8000-00805f9b34fb";

	public const string ACTION_ALRT_BUTTON = "com.garvarel.bluetooth.le.ACTION_ALRT_BUTTON";
	public const string KEY_ALRT_BUTTON = "com.garvarel.bluetooth.le.KEY_ALRT_BUTTON";
	/// <summary>
	/// These state strings share the com.garvarel.bluetooth.le prefix and '.connected' is itself a
	/// prefix of '.connected.auto', so matching must compare whole strings, never prefixes.
	/// </summary>
	public const string ALRT_BUTTON_CONNECTED = "com.garvarel.bluetooth.le.connected";
	public const string ALRT_BUTTON_CONNECTION_FAILED = "com.garvarel.bluetooth.le.connection.failed";
	public const string ALRT_BUTTON_DISCONNECTED = "com.garvarel.bluetooth.le.disconnected";
	public const string ALRT_BUTTON_DISCONNECTED_AUTO = "com.garvarel.bluetooth.le.disconnected.auto";
	public const string ALRT_BUTTON_SERVICES_DISCOVERED = "com.garvarel.bluetooth.le.services.discovered";
	public const string ALRT_BUTTON_CONNECTED_AUTO = "com.garvarel.bluetooth.le.connected.auto";
	public const string ALRT_BUTTON_TEST_SUCCESS = "com.garvarel.bluetooth.le.test.success";
	public const string ALRT_BUTTON_TEST_FAILED = "com.garvarel.bluetooth.le.test.failed";
	public const string ACTION_ALRT_BUTTON_DATA = "com.garvarel.bluetooth.le.ACTION_ALRT_BUTTON_DATA";
	public const string KEY_ALRT_BUTTON_BATTERY_DATA = "com.garvarel.bluetooth.le.KEY_ALRT_BUTTON_BATTERY_DATA";
	public const string KEY_ALRT_BUTTON_SERIAL_NUMBER = "com.garvarel.bluetooth.le.KEY_ALRT_BUTTON_SERIAL_NUMBER";
	public const string KEY_ALRT_BUTTON_SIGNAL_STRENGTH = "com.garvarel.bluetooth.le.KEY_ALRT_BUTTON_SIGNAL_STRENGTH";
	public const string KEY_ALRT_BUTTON_KEYPRESS_DATA = "com.garvarel.bluetooth.le.KEY_ALRT_BUTTON_KEYPRESS_DATA";
	public const string EXTRA_BLE_FORCE_AUTO_CONNECTION_FAIL = "com.garvarel.bluetooth.le.EXTRA_BLE_FORCE_AUTO_CONNECTION_FAIL";
	public const string THREE_CLICKS = "1";

	/// <summary>
	/// Bluetooth state strings; the unsupported value is spelled UNSUPPOERTED, so text stored or
	/// compared elsewhere must use the value as written, not the constant's name.
	/// </summary>
	public const string DEVICE_BT_SWICHTED_OFF = "DEVICE_BT_SWICHTED_OFF";
	public const string DEVICE_BT_SWICHTED_ON = "DEVICE_BT_SWICHTED_ON";
	public const string DEVICE_BT_UNSUPPORTED = "DEVICE_BT_UNSUPPOERTED";
	public const string DEVICE_BT_UNAUTHORIZED = "DEVICE_BT_UNAUTHORIZED";
	public const string DEVICE_BT_UNKNOWN = "DEVICE_BT_UNKNOWN";

	/// <summary>
	/// Request kinds 1, 2 and 3 for characteristic read, characteristic write and descriptor write;
	/// 0 is not among them.
	/// </summary>
	public const int REQUEST_TYPE_READ_CHAR = 1;
	public const int REQUEST_TYPE_WRITE_CHAR = 2;
	public const int REQUEST_TYPE_WRITE_DESCRIPTOR = 3;

	public static byte[] NEW_APP_VERIFICATION_VALUE = new byte[] { (byte)0x80, (byte)0xbe, (byte)0xf5, (byte)0xac, (byte)0xff };
	public static byte[] ENABLE_KEY_DETECTION_VALUE = new byte[] { (byte)0x01 };
	/// <summary>
	/// Little-endian 0x0001 for the configuration descriptor: bit 0 set, notifications on.
	/// </summary>
	public static byte[] ENABLE_NOTIFICATION_VALUE = new byte[] { (byte)0x01, (byte)0x00 };
	/// <summary>
	/// new byte[2] is {0x00, 0x00}, clearing both the notification and indication bits.
	/// </summary>
	public static byte[] DISABLE_NOTIFICATION_VALUE = new byte[2];
	/// <summary>
	/// Little-endian 0x0003: bits 0 and 1 set, enabling notifications and indications together.
	/// </summary>
	public static byte[] ENABLE_NOTIFICATION_VALUE_NEW = new byte[] { (byte)0x03, (byte)0x00 };
	public const string BLE_RESTORE_IDENTIFIER = "GarvaRelBLECentralManagerIdentifier";
    }

    /// <summary>
    /// General app values; being const, each is copied into every assembly that uses it at compile
    /// time, so a changed value only takes effect in code rebuilt against it.
    /// </summary>
    public static class Constants
    {
	/// <summary>
	/// EXTRA_ strings are keys under which extra values are stored and looked up; only the string
	/// value matters for matching, and a few values differ from their constant names.
	/// </summary>
	public const string EXTRA_SHOW_DETAIL = "com.garvarel.panic.EXTRA_SHOW_DETAIL";
	public const string EXTRA_SHOW_ONLY_ALERTS = "com.garvarel.panic.EXTRA_SHOW_ONLY_ALERTS";
	public const string EXTRA_IS_USER_EVENT = "com.garvarel.panic.EXTRA_IS_USER_EVENT";
	public const string EXTRA_EVENT = "com.garvarel.panic.EXTRA_EVENT";
	public const string EXTRA_MEDIA_INFOS = "com.garvarel.panic.EXTRA_MEDIA_INFOS";
	/// <summary>
	/// The value has no dot between 'panic' and 'EXTRA', unlike its neighbours, so it matches only
	/// text taken from this constant.
	/// </summary>
	public const string EXTRA_MEDIA_INFO_ID = "com.garvarel.panicEXTRA_MEDIA_INFO_ID";
	public const string EXTRA_FILE_PATH = "com.garvarel.panic.EXTRA_FILE_PATH";
	public const string EXTRA_PERCENT_COMPLETE = "com.garvarel.panic.EXTRA_PERCENT_COMPLETE";
	public const string EXTRA_CLIP_START_TIME = "com.garvarel.panic.EXTRA_CLIP_START_TIME";
	public const string EXTRA_CLIP_END_TIME = "com.garvarel.panic.EXTRA_CLIP_END_TIME";
	public const string EXTRA_REGISTRATION_EXPIRED_FLAG = "com.garvarel.panic.EXTRA_REGISTRATION_EXPIRED_FLAG";
	public const string EXTRA_VIDEO_URI = "com.garvarel.panic.EXTRA_VIDEO_URI";
	/// <summary>
	/// The value ends in LAT_LNG, not LAT_LANG as the constant name reads.
	/// </summary>
	public const string EXTRA_LAT_LANG = "com.garvarel.panic.EXTRA_LAT_LNG";
	public const string EXTRA_POSITION = "com.garvarel.panic.EXTRA_POSITION";
	public const string EXTRA_ATTACHMENT_LIST = "com.garvarel.panic.EXTRA_ATTACHMENT_LIST";
	public const string EXTRA_EVENT_CATEGORY = "com.garvarel.panic.EXTRA_EVENT_CATEGORY";
	public const string EXTRA_EVENT_CATEGORY_ID = "com.garvarel.panic.EXTRA_EVENT_CATEGORY_ID";
	public const string EXTRA_TITLE = "com.garvarel.panic.EXTRA_TITLE";
	public const string EXTRA_MESSAGE = "com.garvarel.panic.EXTRA_MESSAGE";
	public const string EXTRA_TYPE = "com.garvarel.panic.EXTRA_TYPE";
	public const string EXTRA_SEVERITY = "com.garvarel.panic.EXTRA_SEVERITY";
	public const string EXTRA_LOCATION = "com.garvarel.panic.EXTRA_LOCATION";
	public const string EXTRA_SESSION_EXPIRED = "com.garvarel.panic.EXTRA_SESSION_EXPIRED";
	public const string EXTRA_SCENARIO_ID = "com.garvarel.panic.EXTRA_SCENARIO_ID";
	/// <summary>
	/// The value ends in SCENARIO_TITLE although the constant is named SCENARIO_NAME.
	/// </summary>
	public const string EXTRA_SCENARIO_NAME = "com.garvarel.panic.EXTRA_SCENARIO_TITLE";
	public const string EXTRA_SSA_OBJECT_ID = "com.garvarel.panic.EXTRA_SSA_OBJECT_ID";
	public const string EXTRA_ACCESS_CODE = "com.garvarel.panic.EXTRA_ACCESS_CODE";
	public const string EXTRA_EMAIL = "com.garvarel.panic.EXTRA_EMAIL";
	public const string EXTRA_CHANGING_ORGANIZATION_FLAG = "com.garvarel.panic.EXTRA_CHANGING_ORGANIZATION_FLAG";
	public const string EXTRA_ORGANIZATIONS = "com.garvarel.panic.EXTRA_ORGANIZATIONS";
	public const string EXTRA_SELECTED_ORGANIZATION = "com.garvarel.panic.EXTRA_SELECTED_ORGANIZATION";
	public const string EXTRA_SHOW_ONLY_ACTIVE_ORGANIZATION = "com.garvarel.panic.EXTRA_SHOW_ONLY_ACTIVE_ORGANIZATIONS";
	public const string EXTRA_HAS_ACTIVE_ORGANIZATION_FLAG = "com.garvarel.panic.EXTRA_HAS_ACTIVE_ORGANIZATION_FLAG";
	public const string EXTRA_ORGANIZATION_CODE = "com.garvarel.panic.EXTRA_ORGANIZATION_CODE";
	public const string EXTRA_ORGANIZATION_SWITCHED = "com.garvarel.panic.EXTRA_ORGANIZATION_SWITCHED";
	public const string EXTRA_ORGANIZATION_DELETED = "com.garvarel.panic.EXTRA_ORGANIZATION_DELETED";
	public const string EXTRA_ADDING_ORGANIZATION_FLAG = "com.garvarel.panic.EXTRA_ADDING_ORGANIZATION_FLAG";
	public const string EXTRA_ADDING_ORGANIZATION_FINAL_FLAG = "com.garvarel.panic.EXTRA_ADDING_ORGANIZATION_FINAL_FLAG";
	public const string EXTRA_ADDING_ORGANIZATION_DIALOG_NEGATIVE_FLAG = "com.garvarel.panic.EXTRA_ADDING_ORGANIZATION_DIALOG_NEGATIVE_FLAG";
	public const string EXTRA_DISABLE_BACK_BUTTON = "com.garvarel.panic.EXTRA_DISABLE_BACK_BUTTON";
	public const string EXTRA_EDIT_TEXT = "com.garvarel.panic.EXTRA_EDIT_TEXT";
	public const string EXTRA_EVENT_ID = "com.garvarel.panic.EXTRA_EVENT_ID";
	/// <summary>
	/// The value spells REMOTE where the constant name spells REMOT.
	/// </summary>
	public const string EXTRA_EVENT_REMOT_ID = "com.garvarel.panic.EXTRA_EVENT_REMOTE_ID";
	public const string IS_CAME_FROM_PUSH = "com.garvarel.panic.IS_CAME_FROM_PUSH";

	public const string EXTRA_EVENT_TYPE = "com.garvarel.panic.EXTRA_EVENT_TYPE";
	public const string EXTRA_HASH_VALUE = "com.garvarel.panic.EXTRA_HASH_VALUE";
	public const string EXTRA_UDID = "com.garvarel.panic.EXTRA_UDID";
	public const string EXTRA_SSA_OBJECT_REMOTE_ID = "com.garvarel.panic.EXTRA_SSA_OBJECT_REMOTE_ID";
	public const string EXTRA_SHOW_DETAIL_FOR_COLLAB = "com.garvarel.panic.EXTRA_SHOW_DETAIL_FOR_COLLAB";

	public const string SISKEY_MAP_HAS_RECENTERED = "com.garvarel.panic.SISKEY_MAP_HAS_RECENTERED";
	public const string SISKEY_MAP_WAS_SHOWN = "com.garvarel.panic.SISKEY_MAP_WAS_SHOWN";
	public const string SISKEY_MAP_ADDITIONAL_ITEMS_SHOWN = "com.garvarel.panic.SISKEY_MAP_ADDITIONAL_ITEMS_SHOWN";
	
	/// <summary>
	/// Request codes are distinct so a returned result can be matched to the request that started
	/// it; none repeat, and 103, 105 and 106 are not used in this list.
	/// </summary>
	public const int REQUEST_IMAGE = 100;
	public const int REQUEST_VIDEO = 101;
	public const int REQUEST_VIDEO_TRIM = 102;	
	public const int REQUEST_LOCATION_UPDATE = 104;
	public const int REQUEST_PUBLISH = 107;
	public const int REQUEST_CHANGE_ORGANIZATION = 108;
	public const int REQUEST_REPORT = 109;
	public const int REQUEST_EMERGENCY = 110;
	public const int REQUEST_PRODUCT_TOUR = 111;
	public const int REQUEST_OPEN_DOCUMENT_TREE = 112;

	public const string PREF_INSTALLED_SHORTCUT = "com.garvarel.panic.PREF_INSTALLED_SHORTCUT";

	/// <summary>
	/// A trim must keep at least 5000 ms and a video may run at most 60000 ms; the size cap
	/// 10485760 is 10 × 1024 × 1024 bytes, that is 10 MiB.
	/// </summary>
	public const int MINIMUM_VIDEO_TRIM_LENGTH_MS = 5000;//ms
	public const int MAXIMUM_VIDEO_LENGTH_MS = 60000;//ms
	public const int MAXIMUM_VIDEO_SIZE = 10485760;//bytes

	public const int IMAGE_SIZE = 500;//px
	public const int IMAGE_COMPRESSION_LOW = 50;//%
	public const int IMAGE_COMPRESSION_HIGH = 90;//%

	public const string SHAPE_MARKER_TITLE = "SHAPE_TITLE";
	public const string START_MARKER_TITLE = "START_MARKER_TITLE";
	public const string END_MARKER_TITLE = "END_MARKER_TITLE";
	/// <summary>
	/// MY_LOCATION_ZOOM (15) is far closer than MAP_ZOOM (3.1); float allows fractional levels such
	/// as 3.1.
	/// </summary>
	public const float MY_LOCATION_ZOOM = 15;
	public const float MAP_ZOOM = 3.1f;

	/// <summary>
	/// Each flow below (alert, check-in, report, emergency) has the same five settings: previous
	/// location age and accuracy, location timeout and accuracy, and fallback location age; alert
	/// uses 30000, 100, 10000, 100 and 0.
	/// </summary>
	public const int ALERT_PREVIOUS_LOCATION_AGE = 30000;
	public const float ALERT_PREVIOUS_LOCATION_ACCURACY = 100;
	public const int ALERT_LOCATION_TIMEOUT = 10000;
	public const float ALERT_LOCATION_ACCURACY = 100;
	public const int ALERT_FALLBACK_LOCATION_AGE = 0;

	/// <summary>
	/// Check-in is stricter on accuracy (40 against alert's 100), waits longer (30000 against
	/// 10000) and has the only non-zero fallback age, 300000, ten times its previous-location age.
	/// </summary>
	public const int CHECKIN_PREVIOUS_LOCATION_AGE = 30000;
	public const float CHECKIN_PREVIOUS_LOCATION_ACCURACY = 40;
	public const int CHECKIN_LOCATION_TIMEOUT = 30000;
	public const float CHECKIN_LOCATION_ACCURACY = 40;
	public const int CHECKIN_FALLBACK_LOCATION_AGE = 300000;

	/// <summary>
	/// Report uses exactly the alert values.
	/// </summary>
	public const int REPORT_PREVIOUS_LOCATION_AGE = 30000;
	public const float REPORT_PREVIOUS_LOCATION_ACCURACY = 100;
	public const int REPORT_LOCATION_TIMEOUT = 10000;
	public const float REPORT_LOCATION_ACCURACY = 100;
	public const int REPORT_FALLBACK_LOCATION_AGE = 0;

	/// <summary>
	/// Emergency pairs the strict accuracy of 40 with the shortest timeout, 5000, half of alert's
	/// 10000.
	/// </summary>
	public const int EMERGENCY_PREVIOUS_LOCATION_AGE = 30000;
	public const float EMERGENCY_PREVIOUS_LOCATION_ACCURACY = 40;
	public const int EMERGENCY_LOCATION_TIMEOUT = 5000;
	public const float EMERGENCY_LOCATION_ACCURACY = 40;
	public const int EMERGENCY_FALLBACK_LOCATION_AGE = 0;

	/// <summary>
	/// Tracking has only a timeout and an accuracy, equal to check-in's 30000 and 40.
	/// </summary>
	public const int TRACKING_LOCATION_TIMEOUT = 30000;
	public const float TRACKING_LOCATION_ACCURACY = 40;

	/// <summary>
	/// 15 attempts spaced 60000 apart span 15 × 60000 = 900000, exactly the timeout value.
	/// </summary>
	public const int API_REPORT_TIMEOUT = 900000;
	public const int API_REPORT_RETRY_INTERVAL = 60000;
	public const int API_REPORT_RETRY_ATTEMPTS = 15;

	/// <summary>
	/// Emergency uses the same timeout, interval and attempt count as report.
	/// </summary>
	public const int API_EMERGENCY_TIMEOUT = 900000;
	public const int API_EMERGENCY_RETRY_INTERVAL = 60000;
	public const int API_EMERGENCY_RETRY_ATTEMPTS = 15;

	/// <summary>
	/// Selector codes: the category group uses 1 to 3 and the organization group 1 to 2, so the
	/// values overlap and a bare number does not tell which group it belongs to.
	/// </summary>
	public const int LOAD_EVENT_CATEGORIES_CHECKIN = 1;
	public const int LOAD_EVENT_CATEGORIES_PANIC = 2;
	public const int LOAD_EVENT_CATEGORIES_REPORTS = 3;

	public const int LOAD_ORGANIZATION_ALL = 1;
	public const int LOAD_ORGANIZATION_DISTINCT_EMAIL = 2;

	public const string EXTRA_RESPONSE_OPTIONS = "com.garvarel.panic.EXTRA_RESPONSE_OPTIONS";
	public const string EXTRA_RESPONSE_OPTIONS_COUNT = "com.garvarel.panic.EXTRA_RESPONSE_OPTIONS_COUNT";

	/// <summary>
	/// Two parallel sets of five values follow, one here and one under GOOD_WORK: app name, app
	/// address, service name, service version and method.
	/// </summary>
	public const string GOOD_ACCESS_APP_NAME = "BlackBerry Access";
	public const string GOOD_ACCESS_APP_ADDRESS = "com.good.gdgma";
	public const string GOOD_ACCESS_SERVICE_NAME = "com.good.gdservice.open-url.http";
	public const string GOOD_ACCESS_SERVICE_VERSION = "1.0.0.0";
	public const string GOOD_ACCESS_SERVICE_METHOD = "open";

	public const string GOOD_ACCESS_TO_NATIVE_BROWSER = "Browser";
	public const string GOOD_ACCESS_TO_NATIVE_SETTINGS = "communicationSettings";
	public const string GOOD_ACCESS_TO_NATIVE_SETTINGS_ITEMS = "items";

	public const string GOOD_WORK_APP_NAME = "BlackBerry Work";
	public const string GOOD_WORK_APP_ADDRESS = "com.good.gcs";
	public const string GOOD_WORK_SERVICE_NAME = "com.good.gfeservice.send-email";
	public const string GOOD_WORK_SERVICE_VERSION = "1.0.0.0";
	public const string GOOD_WORK_SERVICE_METHOD = "sendEmail";

	public const string GOOD_ACCESS_TO_NATIVE_EMAIL = "Email";
	public const string GOOD_ACCESS_TO_NATIVE_PHONE = "Phone";
	public const string GOOD_ACCESS_TO_NATIVE_MAP = "Map";
	public const string GOOD_ACCESS_TO_NATIVE_PHOTO = "Photo";
	public const string GOOD_ACCESS_TO_NATIVE_PDF = "PDF";
	public const string GOOD_ACCESS_TO_NATIVE_VIDEO = "Video";

	/// <summary>
	/// Two distinct log file names, so the two logs are kept in separate files.
	/// </summary>
	public const string GARVAREL_LOG_FILE_NAME = "GarvaRelLog.txt";
	public const string GARVAREL_LOG_EXTENSION_FILE_NAME = "GarvaRelLogNSE.txt";

	public const string HOCKEY_APP_USER_EVENT_EMERGENCY = "Emergency_Sent";
	public const string HOCKEY_APP_USER_EVENT_MAP = "Maps_Viewed";
	public const string HOCKEY_APP_USER_EVENT_LOCATION_ALLOWED = "Location_Allowed_FirstTime";
	public const string HOCKEY_APP_USER_EVENT_LOCATION_DENIED = "Location_Denied_FirstTime";
	public const string HOCKEY_APP_USER_EVENT_CHEKED_IN = "Checked_In";
	public const string HOCKEY_APP_USER_EVENT_CHEKED_OUT = "Checked_Out";
	public const string HOCKEY_APP_USER_EVENT_TRACKING_STARTED = "Tracking_Started";
	public const string HOCKEY_APP_USER_EVENT_REPORT_SENT = "Report_Sent";
	public const string HOCKEY_APP_USER_EVENT_ALERT_PUBLISHED = "Alert_Published";
	public const string USER_PROFILE_VIEWED = "User_Profile_Viewed";
	public const string USER_PROFILE_UPDATED = "User_Profile_Updated";

	public const string APPCONFIG_FIRSTTIME_ORGCODE = "firsttime_orgcode";
	public const string APPCONFIG_FIRSTTIME_PSSURL = "firsttime_pssurl";
	public const string APPCONFIG_FIRSTTIME_EMAIL = "firsttime_email";
	/// <summary>
	/// The standard iOS user-defaults key under which managed app configuration from device
	/// management appears.
	/// </summary>
	public const string MDM_CONFIGURATION_KEY = "com.apple.configuration.managed";
	public const string SHORTCUT_ALERTPUBLISH = "AlertPublish";
	public const string SHORTCUT_LIVEALERT = "LiveAlert";
	public const string SHORTCUT_SENDEMEGENCY = "SendEmergency";
	public const string PA_EVENT_ORG_CODE = "PaEventOrgCode";
	public const string PA_EVENT_ID = "PaEventId";
	public const string PA_USER_LOGIN_ID = "PaUserLoginId";
	public const string PA_EVENT_SUBTITLE = "PaEventTitle";
	public const string AO_USER_NAME = "UserName";
	public const string AO_USER_STATUS = "UserStatus";
	public const string PA_EVENT_ENDED = "PaEventEnded";
	public const string DISPLAY_NAME = "DisplayName";
	public const int PUBLISHING_SESSION_EXPIRED_ID = 1001;
	/// <summary>
	/// Android keeps a channel's settings under its id, so the OLD and NEW ids are separate
	/// channels with separate settings.
	/// </summary>
	public const string NOTIFICATION_CHANNEL_ID_OLD = "notifier.alert.ChannelID.Droid";
	public const string NOTIFICATION_CHANNEL_ID_NEW = "notifier.alert.ChannelID.Droid.new";
	public const string LOCAL_NOTIFICATION_CHANNEL_ID_EMERGENCY = "local.notifier.emergency.ChannelID.Droid";
	public const string LOCAL_NOTIFICATION_CHANNEL_ID_COLLAB = "notifier.collab.ChannelID.Droid";
	public const string CHANNEL_NAME_EMERGENCY = "Emergency Channel";
	public const string CHANNEL_NAME_COLLABORATION = "Collaboration Channel";
	public const string COLLAB_ALERT_TYPE = "COLLABORATION";
	public const string TRACKING_ALERT_TYPE = "LOCATION_TRACKING";
	public const string ENABLED = "Enabled";
	public const string EMAIL_COMMON_NAME = "Email";
	public const string PHONE_COMMON_NAME = "Phone";

	// Location Monitor service
	public const int LOCATION_MONITOR_SERVICE_RUNNING_NOTIFICATION_ID = (20000 * 4) + 10000; //90000
	public const string LOCATION_MONITOR_CHANNEL_ID = "garvarel.location.monitor.service.channelId";
	/// <summary>
	/// Tracking and silent-ping actions mix casing ('tracking.Action', 'SilentPing.Action',
	/// 'silentping.Action'), so each must be used through its constant; retyped text with other
	/// casing would not match.
	/// </summary>
	public const string ACTION_STOP_TRACKING = "tracking.Action.stop";
	public const string ACTION_START_TRACKING = "tracking.Action.start";
	public const string ACTION_TRACKING_STARTED = "tracking.Action.started";
	public const string ACTION_TRACKING_STOPPED = "tracking.Action.stopped";
	public const string ACTION_STOP_LOCATION_SERVICE = "tracking.Action.stop.service";
	public const string ACTION_SILENT_PING_OFF = "SilentPing.Action.Off";
	public const string ACTION_START_SILENTPING = "silentping.Action.start";
	public const string ACTION_SILENTPING_STARTED = "SilentPing.Action.started";
	public const string ACTION_SILENTPING_STOPPED = "SilentPing.Action.stopped";
	/// <summary>
	/// Location fields travel as four separate keys under com.garvarel.location, one per coordinate
	/// or measure.
	/// </summary>
	public const string KEY_LOCATION_LATITUDE = "com.garvarel.location.KEY_LOCATION_LATITUDE";
	public const string KEY_LOCATION_LONGITUDE = "com.garvarel.location.KEY_LOCATION_LONGITUDE";
	public const string KEY_LOCATION_ACCURACY = "com.garvarel.location.KEY_LOCATION_ACCURACY";
	public const string KEY_LOCATION_ALTITUDE = "com.garvarel.location.KEY_LOCATION_ALTITUDE";
	public const string EXTRA_AUTOENROLLCOLLAB = "extra_autoenrollcollabuser";
	public const string ALERT_UID = "auid";
	public const string RESPONSE_ID = "responseId";
	public const string RESPONDED_USER_DETAILS = "respondedUserDetails";
	public const int OBFUSCATION_ENABLED_COUNT = 5;
	/// <summary>
	/// Setting keys are all lower case with no separators.
	/// </summary>
	public const string JAILBREAKPROTECTION = "jailbreakprotection";
	public const string SENDLOCATIONWITHRESPONSE = "sendlocationwithresponse";
	public const string SILENTPING = "silentping";
	public const string USERAUTHENTICATION = "userauthentication";
	public const string SMARTCARDAUTHFAILED = "smartcardauthfailed";

	// Device Type
	public const string MASS_DEVICE_TYPE = "mass";
	public const string PERSONAL_DEVICE_TYPE = "personal";

	// Target Selection
	public const string EXTRA_SEVERITY_DN_LIST = "com.garvarel.panic.EXTRA_SEVERITY_DN_LIST";
	/// <summary>
	/// Four list keys: severity and type, each in a DN and a CN form.
	/// </summary>
	public const string EXTRA_TYPE_DN_LIST = "com.garvarel.panic.EXTRA_TYPE_DN_LIST";
	public const string EXTRA_SEVERITY_CN_LIST = "com.garvarel.panic.EXTRA_SEVERITY_CN_LIST";
	public const string EXTRA_TYPE_CN_LIST = "com.garvarel.panic.EXTRA_TYPE_CN_LIST";

	/// <summary>
	/// Target kinds are case-sensitive text, so 'DistributionList' and 'DLFolder' are different
	/// kinds.
	/// </summary>
	public const string DISTRIBUTION_LIST_TYPE = "DistributionList";
	public const string DL_FOLDER_TYPE = "DLFolder";
	public const string ATTRIBUTE_TYPE = "Attribute";
	public const string HIERARCHY_COMMONNAME = "Dist Lists";
	public const string ORG_HIERARCHY_TYPE = "OrgHrchy";

	//INVITATION CONSTANTS
	// Added user to blocked group
	public const string INV_BLOCKED_GROUP = "INVVAL1107";
	// Invitation failed because group is already present in target group.
	public const string INV_TARGET_GROUP = "INVVAL1108";
	// Invitation failed because of an alert template is already created with the same name or with same location, date and time.
	public const string INV_ALERT_TEMPLATE = "INVVAL1159";
	// Invitation failed because of personal devices are not allowed.
	public const string INV_PERSONAL_DEVICE = "INVVAL1154";
	// Invitation failed because of feature not supported.
	public const string INV_USERPROFILE_GROUP = "INVVAL1282";
	// Invitation failed because of invalid json structure.
	public const string INV_USERPROFILE_JSON = "INVVAL1281";

	//Subscription respective error codes which we may get it from response 

	public const string INV_SUB_NOT_SUPPORTED_FOR_ENT = "INVVAL1279";
	/// <summary>
	/// Not every error code here starts with INVVAL: NOTSUP, INVPAY and REQFLD prefixes also occur,
	/// so a check that looks only for INVVAL would miss these.
	/// </summary>
	public const string INV_SUB_FEATURE_NOT_SUPPORTED = "NOTSUP1276";
	public const string INV_SUB_INVALID_PAYLOAD = "INVPAY1001";
	public const string INV_SUB_INVALID_END_DATE_FORMAT = "INVVAL1021";
	public const string INV_UPDATE_SUB_INVALID_END_DATE = "INVVAL1022";
	public const string INV_SUB_INVALID_START_DATE_FORMAT = "INVVAL1023";
	public const string INV_UPDATE_SUB_INVALID_START_DATE = "INVVAL1115";
	public const string INV_DELETEORGSUBSCRIPTION = "INVVAL1283";
	public const string INV_UPDATE_SUB_ALREADY_STARTED = "INVVAL1286";
	public const string INV_SUB_MISSING_MANDATORY_FIELD = "REQFLD1287";
	public const string INV_UPDATE_SUB_START_IN_DB_GREATER_THAN_END = "INVVAL1288";
	public const string INV_UPDATE_SUB_START_LATER_THAN_END_IN_DB = "INVVAL1289";
	public const string INV_UPDATE_SUB_START_DATE_MISSING = "INVVAL1290";
	public const string INV_ADD_SUB_EXCEED_LIMIT = "INVVAL1285";

	// Subscription Constants
	public static bool AUTO_ROTATE_ENABLED = true;
	/// <summary>
	/// Unlike the consts around them, AUTO_ROTATE_ENABLED and AUTO_ROTATE_VALUE_SET are mutable
	/// static fields: process-wide state starting at true and false, visible to every reader once
	/// assigned.
	/// </summary>
	public static bool AUTO_ROTATE_VALUE_SET = false;
	/// <summary>
	/// 'Device:' is 7 characters including the colon, so removing the prefix from 'Device:Phone'
	/// leaves 'Phone'.
	/// </summary>
	public const string DEVICE_FIELD_PREFIX = "Device:";

	// user attribute respective common name
	public const string ATTRIBUTE_GROUP_COMMON_NAME = "ATTRIBUTE";
	/// <summary>
	/// Device group names are upper case; the SMS group is 'TEXT-MESSAGING', with a hyphen.
	/// </summary>
	public const string DEVICE_GROUP_EMAIL_COMMON_NAME = "EMAIL";
	public const string DEVICE_GROUP_PHONE_COMMON_NAME = "PHONE";
	public const string DEVICE_GROUP_SMS_COMMON_NAME = "TEXT-MESSAGING";
	public const string ATTRIBUTE_FIRST_NAME = "FIRSTNAME";
	public const string ATTRIBUTE_LAST_NAME = "LASTNAME";
	public const string ATTRIBUTE_LOGIN_ID = "LOGIN_ID";
	public const string ATTRIBUTE_DISPLAY_NAME = "DISPLAYNAME";
	//Subscriptions
	public const string START_DATE = "StartDate";
	/// <summary>
	/// Field names 'StartDate' and 'EndDate' are in Pascal case.
	/// </summary>
	public const string END_DATE = "EndDate";
    }
}
