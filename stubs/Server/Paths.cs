// Stand-in for the app's back-end: every path the app's UriGenerator builds, as route templates.
namespace Telneria.Server
{
    /// <summary>
    /// One constant per template of 002_TelneRia/src/Services/Data/RestApi/network/UriGenerator.cs,
    /// with the same name, written as an ASP.NET Core route: "{0}" becomes "{guid}", a second slot
    /// gets its own name, and query parts are left out (the endpoint reads them). The last group
    /// holds paths UriGenerator writes by hand rather than from a constant. ASP.NET Core matches a
    /// path with or without a trailing '/', as UriGenerator sometimes adds one before the '?'.
    /// </summary>
    public static class Paths
    {
        public const string
            TOKEN = "/oauth/token",
            CHECK_TOKEN = "/oauth/check_token",
            USERS = "/v7/users",
            USER_ROLES_MANAGED = "/v7/users/current/roles/managed",
            USER_RESET_PASSWORD = "/v7/users/{guid}/credentials/password",
            USER = "/v7/users/{guid}",
            USER_BAN = "/v7/users/{guid}/ban",
            USER_ROLES = "/v7/users/{guid}/roles",
            USER_CURRENT = "/v7/users/current",
            USER_CURRENT_CREDENTIALS = "/v7/users/current/credentials",
            USER_CURRENT_ROLE_MANAGED = "/v7/users/current/roles/managed",
            SUPPORT_RECOVERY_ACCOUNT = "/v7/support/recovery/account",
            SUPPORT_RECOVERY_PASSWORD = "/v7/support/recovery/password",
            LOCATIONS = "/v7/locations",
            LOCATION = "/v7/locations/{guid}",
            LOCATIONS_EQUIPMENT = "/v7/locations/{guid}/equipment",
            LOCATION_SALES = "/v7/locations/{guid}/sales",
            LOCATIONS_TYPE = "/v7/locations/types",
            LOCATIONS_RANK = "/v7/locations/{guid}/rankings/{rankType}",
            LOCATIONS_TRANSFER = "/v7/locations/{guid}/transfer",
            EQUIPMENT = "/v7/equipment",
            EQUIPMENT_GUID = "/v7/equipment/{guid}",
            EQUIPMENT_DELETE = "/v7/equipment/{guid}",
            EQUIPMENT_NEWS = "/v7/equipment/{guid}/news",
            EQUIPMENT_CONTENT_TYPE = "/v7/equipment/models/{guid}/contentTypes",
            EQUIPMENT_PHOTOS = "/v7/equipment/{guid}/photos",
            EQUIPMENT_PHOTO = "/v7/equipment/{guid}/photos/{photoGuid}",
            EQUIPMENT_SALES = "/v7/equipment/{guid}/sales",
            EQUIPMENT_RANK = "/v7/equipment/{guid}/rankings/{rankType}",
            EQUIPMENT_CURRENT_INSTALLATION = "/v7/equipment/{guid}/installations/current",
            EQUIPMENT_PLANOGRAM = "/v7/equipment/{guid}/planogram",
            EQUIPMENT_THERMOSTAT = "/v7/equipment/{guid}/thermostat",
            EQUIPMENT_LOCK_REASON = "/v7/equipment/lockReason",
            EQUIPMENT_LOCK = "/v7/equipment/{guid}/lock",
            EQUIPMENT_SECTIONS = "/v7/equipment/{guid}/sections/{sectionGuid}",
            EQUIPMENT_FILTER_SETPOINT = "/v7/equipment/filters/{guid}/configuration/setpoint",
            EQUIPMENT_CONFIGURATION_SETPOINT = "/v7/equipment/{guid}/configuration/setpoint",
            EQUIPMENT_ALARMS = "/v7/equipment/{guid}/alarms",
            DEVICES = "/v7/devices",
            DEVICE_GUID = "/v7/devices/{guid}",
            EQUIPMENT_MODELS_COMPATIBLE_WITH_DEVICE = "/v7/devices/{guid}/equipmentModels",
            DEVICES_CONFIGURATION = "/v7/devices/{guid}/configuration",
            DEVICES_CONFIGURATION_OLD = "/v7/devices/{guid}/diagnostics/configurations",
            DEVICES_CONFIGURATION_BACKBONE = "/v7/devices/{guid}/configuration/backbone",
            DEVICES_CONFIGURATION_SOURCEGUID = "/v7/devices/{guid}/configuration/{sourceGuid}",
            DEVICES_INSTALLATIONS_CURRENT_INSTALLATIONS_GUID = "/v7/devices/{guid}/installations/current/{installationGuid}",
            DEVICE_MODELS = "/v7/devices/models",
            DEVICES_INSTALLATIONS_CURRENT = "/v7/devices/{guid}/installations/current",
            DEVICES_THERMOSTAT_MODELS = "/v7/devices/thermostatModels",
            DEVICES_THERMOSTAT_MODEL = "/v7/devices/models/thermostat/{guid}",
            DEVICE_LATEST_FIRMWARE = "/v7/devices/{guid}/firmware/latest",
            DEVICES_ALARM_TYPES = "/v7/devices/{guid}/alarmTypes",
            DEVICE_TESTS = "/v7/devices/{guid}/tests",
            DEVICE_LOG = "/v7/devices/{guid}/logs",
            DEVICES_RECLAIM = "/v7/devices/reclaim",
            THERMOSTAT_CONFIG_MEDIA = "/v7/devices/{guid}/configuration/messages/thermostat/{thermostatGuid}",
            DIAGNOSTIC_FILTERS = "/v7/filters/diagnostics",
            DEVICES_FILTERS = "/v7/filters/devices",
            LOCATIONS_FILTERS = "/v7/filters/locations",
            ALARMS_FILTERS = "/v7/filters/alarms",
            SUBSCRIPTIONS_SERVICES = "/v7/services/",
            SUBSCRIPTIONS_SERVICE = "/v7/services/{productCode}",
            SUBSCRIPTIONS_SERVICE_ACTIVATE = "/v7/services/{productCode}/activate",
            SUBSCRIPTIONS_SERVICE_CANCEL = "/v7/services/{productCode}/cancellationRequest",
            SUBSCRIPTIONS_SERVICE_CANCEL_STATUS = "/v7/services/{productCode}/cancellationRequest/{requestGuid}",
            SUBSCRIPTIONS_SERVICE_PRODUCT = "/v7/services/{productCode}/product/{productId}",
            SUBSCRIPTIONS_SERVICE_PLANS = "/v7/services/{guid}/plans",
            SUBSCRIPTIONS_DEVICES_PLANS = "/v7/devices/{guid}/plans",
            PRIVACY_POLICY = "/v7/media/docs/privacyPolicy",
            MEDIA = "/v7/media/{guid}",
            MEDIA_METADATA = "/v7/media/{guid}/metadata",
            FIRMWARE_MEDIA = "/v7/media/firmwares/{guid}",
            PLANTS = "/v7/plants/{guid}",
            RECIPES = "/v7/recipes",
            HACCP_CONFIGURATION = "/v7/equipment/{guid}/haccp",
            HACCP_REPORT = "/v7/equipment/{guid}/haccp/{diagnosticTypeGuid}/report",
            HACCP_REPORT_WITH_START_DATE = "/v7/equipment/{guid}/haccp/{diagnosticTypeGuid}/report",
            SINGLE_HACCP_CONFIGURATION = "/v7/equipment/{guid}/haccp/{diagnosticTypeGuid}",
            ALARMS_GUID = "/v7/alarms/{guid}",
            ALARM_ACTIVE = "/v7/alarms/active/{guid}",
            ALARM_TYPES = "/v7/alarms/types",
            ALARM_WORKORDER = "/v7/alarms/{guid}/workOrder",
            DIAGNOSTIC_TYPES_TREE = "/v7/diagnostics/types/{guid}/tree",
            EQUIPMENT_GUID_STOCKLEVEL = "/v7/equipment/{guid}/stockLevel",

            // UriGenerator's public templates (they write "v7" literally).
            FLOWMETER_TEST = "/v7/tests/flowmeterTest/{guid}",
            INSTALLATION_TEST = "/v7/tests/installationTest/{guid}",
            READING_TEST = "/v7/tests/readingTest/{guid}",
            TEST_CERTIFICATION = "/v7/tests/installationTest/{guid}/certification",
            TERMS_OF_SERVICE = "/v7/media/docs/termsOfService",

            // Paths UriGenerator builds without a constant.
            EQUIPMENT_MODELS = "/v7/equipment/models",                          // GetEquipmentModels
            EQUIPMENT_DIAGNOSTIC_TYPES = "/v7/equipment/{guid}/diagnostics/types", // GetEquipmentDiagnosticTypesUrl
            EQUIPMENT_DIAGNOSTICS = "/v7/equipment/{guid}/diagnostics",         // GetEquipmentDiagnosticsUrl
            EQUIPMENT_ALARMS_NOW = "/v7/equipment/{guid}/alarms/now";           // GetEquipmentAlarmNowUrl
    }
}
