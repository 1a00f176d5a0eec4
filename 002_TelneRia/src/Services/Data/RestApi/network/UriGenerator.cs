/*
 * Builds absolute request URLs for a versioned REST API as plain strings. Each public method joins
 * the environment base address, held in URL_BASE, with one of the private path templates. It fills
 * the template's {0}/{1} slots through string.Format and then appends optional query pairs taken
 * from arguments or filter objects. Every public method returns a string ending in '?' or '&', so
 * a caller can append further name=value& pairs directly. Params supplies the query names, and
 * AddListOfParams repeats one name for each list element. Nothing in the class reassigns the base
 * after it is read, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Filters;
using Telneria.Models.Api.LocationsModels;
using Telneria.Models.Api.Sales;
using Telneria.Models.Api.Subscriptions;

namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>
    /// Stateless apart from the base address and constants. Methods differ only in which template
    /// they format and which query pairs they add.
    /// </summary>
    public static class UriGenerator
    {
        private static string URL_BASE = EnvironmentManager.EnvSettings.URI_BASE;

        /// <summary>
        /// These test paths and TERMS_OF_SERVICE spell the "v7" prefix literally instead of using
        /// API_VERSION. A change to the API version has to be made here by hand as well.
        /// </summary>
        public static string FLOWMETER_TEST = "v7/tests/flowmeterTest/{0}";
        public static string INSTALLATION_TEST = "v7/tests/installationTest/{0}";
        public static string READING_TEST = "v7/tests/readingTest/{0}";
        /// <summary>
        /// Shares its prefix with INSTALLATION_TEST. GetTestCertification fills the same {0} slot
        /// and then adds the "/certification" segment.
        /// </summary>
        public static string TEST_CERTIFICATION = "v7/tests/installationTest/{0}/certification";
        public static string TERMS_OF_SERVICE = "v7/media/docs/termsOfService";

        /// <summary>
        /// Absolute asset addresses that are used as they are. They are never combined with
        /// URL_BASE or given a trailing '?', unlike every other URL in this class.
        /// </summary>
        public static class RemoteResUrls
        {
            public static readonly string PIN_BASE =
                "https://assets.example/vebox/images/pin/mapPin-general.png";

            public static readonly string PIN_WITH_QUESTION_MARK =
                "https://assets.example/vebox/images/pin/mapPinQuestionMark.png";
        }

        /// <summary>
        /// Relative path templates that all start from API_VERSION. A {0} or {1} is filled
        /// positionally by string.Format in the matching builder, and the number of arguments
        /// passed must cover every placeholder or Format throws a FormatException. HACCP_REPORT and
        /// HACCP_REPORT_WITH_START_DATE already contain their query string, so their builder
        /// appends only '&amp;'. USER_ROLES_MANAGED and USER_CURRENT_ROLE_MANAGED hold the same
        /// path, as do EQUIPMENT_GUID and EQUIPMENT_DELETE. SUBSCRIPTIONS_SERVICES ends in '/',
        /// which gives ".../services/?".
        /// </summary>
        private const string
            API_VERSION = "v7",
            TOKEN = "oauth/token",
            CHECK_TOKEN = "oauth/check_token",
            USERS = API_VERSION + "/users",
            USER_ROLES_MANAGED = API_VERSION + "/users/current/roles/managed",
            USER_RESET_PASSWORD = API_VERSION + "/users/{0}/credentials/password",
            USER = API_VERSION + "/users/{0}",
            USER_BAN = API_VERSION + "/users/{0}/ban",
            USER_ROLES = API_VERSION + "/users/{0}/roles",
            USER_CURRENT = API_VERSION + "/users/current",
            USER_CURRENT_CREDENTIALS = API_VERSION + "/users/current/credentials",
            USER_CURRENT_ROLE_MANAGED = API_VERSION + "/users/current/roles/managed",
            SUPPORT_RECOVERY_ACCOUNT = API_VERSION + "/support/recovery/account",
            SUPPORT_RECOVERY_PASSWORD = API_VERSION + "/support/recovery/password",
            LOCATIONS = API_VERSION + "/locations",
            LOCATION = API_VERSION + "/locations/{0}",
            LOCATIONS_EQUIPMENT = API_VERSION + "/locations/{0}/equipment",
            LOCATION_SALES = API_VERSION + "/locations/{0}/sales",
            LOCATIONS_TYPE = API_VERSION + "/locations/types",
            LOCATIONS_RANK = API_VERSION + "/locations/{0}/rankings/{1}",
            LOCATIONS_TRANSFER = API_VERSION + "/locations/{0}/transfer",
            EQUIPMENT = API_VERSION + "/equipment",
            EQUIPMENT_GUID = API_VERSION + "/equipment/{0}",
            EQUIPMENT_DELETE = API_VERSION + "/equipment/{0}",
            EQUIPMENT_NEWS = API_VERSION + "/equipment/{0}/news",
            EQUIPMENT_CONTENT_TYPE = API_VERSION + "/equipment/models/{0}/contentTypes",
            EQUIPMENT_PHOTOS = API_VERSION + "/equipment/{0}/photos",
            EQUIPMENT_PHOTO = API_VERSION + "/equipment/{0}/photos/{1}",
            EQUIPMENT_SALES = API_VERSION + "/equipment/{0}/sales",
            EQUIPMENT_RANK = API_VERSION + "/equipment/{0}/rankings/{1}",
            EQUIPMENT_CURRENT_INSTALLATION = API_VERSION + "/equipment/{0}/installations/current",
            EQUIPMENT_PLANOGRAM = API_VERSION + "/equipment/{0}/planogram",
            EQUIPMENT_THERMOSTAT = API_VERSION + "/equipment/{0}/thermostat",
            EQUIPMENT_LOCK_REASON = API_VERSION + "/equipment/lockReason",
            EQUIPMENT_LOCK = API_VERSION + "/equipment/{0}/lock",
            EQUIPMENT_SECTIONS = API_VERSION + "/equipment/{0}/sections/{1}",
            EQUIPMENT_FILTER_SETPOINT = API_VERSION + "/equipment/filters/{0}/configuration/setpoint",
            EQUIPMENT_CONFIGURATION_SETPOINT = API_VERSION + "/equipment/{0}/configuration/setpoint",
            EQUIPMENT_ALARMS = API_VERSION + "/equipment/{0}/alarms",
            DEVICES = API_VERSION + "/devices",
            DEVICE_GUID = API_VERSION + "/devices/{0}",
            EQUIPMENT_MODELS_COMPATIBLE_WITH_DEVICE = API_VERSION + "/devices/{0}/equipmentModels",
            DEVICES_CONFIGURATION = API_VERSION + "/devices/{0}/configuration",
            DEVICES_CONFIGURATION_OLD = API_VERSION + "/devices/{0}/diagnostics/configurations",
            DEVICES_CONFIGURATION_BACKBONE = API_VERSION + "/devices/{0}/configuration/backbone",
            DEVICES_CONFIGURATION_SOURCEGUID = API_VERSION + "/devices/{0}/configuration/{1}",
            DEVICES_INSTALLATIONS_CURRENT_INSTALLATIONS_GUID = API_VERSION + "/devices/{0}/installations/current/{1}",
            DEVICE_MODELS = API_VERSION + "/devices/models",
            DEVICES_INSTALLATIONS_CURRENT = API_VERSION + "/devices/{0}/installations/current",
            DEVICES_THERMOSTAT_MODELS = API_VERSION + "/devices/thermostatModels",
            DEVICES_THERMOSTAT_MODEL = API_VERSION + "/devices/models/thermostat/{0}",
            DEVICE_LATEST_FIRMWARE = API_VERSION + "/devices/{0}/firmware/latest",
            DEVICES_ALARM_TYPES = API_VERSION + "/devices/{0}/alarmTypes",
            DEVICE_TESTS = API_VERSION + "/devices/{0}/tests",
            DEVICE_LOG = API_VERSION + "/devices/{0}/logs",
            DEVICES_RECLAIM = API_VERSION + "/devices/reclaim",
            THERMOSTAT_CONFIG_MEDIA = API_VERSION + "/devices/{0}/configuration/messages/thermostat/{1}",
            DIAGNOSTIC_FILTERS = API_VERSION + "/filters/diagnostics",
            DEVICES_FILTERS = API_VERSION + "/filters/devices",
            LOCATIONS_FILTERS = API_VERSION + "/filters/locations",
            ALARMS_FILTERS = API_VERSION + "/filters/alarms",
            SUBSCRIPTIONS_SERVICES = API_VERSION + "/services/",
            SUBSCRIPTIONS_SERVICE = API_VERSION + "/services/{0}",
            SUBSCRIPTIONS_SERVICE_ACTIVATE = API_VERSION + "/services/{0}/activate",
            SUBSCRIPTIONS_SERVICE_CANCEL = API_VERSION + "/services/{0}/cancellationRequest",
            SUBSCRIPTIONS_SERVICE_CANCEL_STATUS = API_VERSION + "/services/{0}/cancellationRequest/{1}",
            SUBSCRIPTIONS_SERVICE_PRODUCT = API_VERSION + "/services/{0}/product/{1}",
            SUBSCRIPTIONS_SERVICE_PLANS = API_VERSION + "/services/{0}/plans",
            SUBSCRIPTIONS_DEVICES_PLANS = API_VERSION + "/devices/{0}/plans",
            PRIVACY_POLICY = API_VERSION + "/media/docs/privacyPolicy",
            MEDIA = API_VERSION + "/media/{0}",
            MEDIA_METADATA = API_VERSION + "/media/{0}/metadata",
            FIRMWARE_MEDIA = API_VERSION + "/media/firmwares/{0}",
            PLANTS = API_VERSION + "/plants/{0}",
            RECIPES = API_VERSION + "/recipes",
            HACCP_CONFIGURATION = API_VERSION + "/equipment/{0}/haccp",
            HACCP_REPORT = API_VERSION + "/equipment/{0}/haccp/{1}/report?granularity={2}&unit={3}",
            HACCP_REPORT_WITH_START_DATE =
                API_VERSION + "/equipment/{0}/haccp/{1}/report?granularity={2}&startDate={3}&endDate={4}&unit={5}",
            SINGLE_HACCP_CONFIGURATION = API_VERSION + "/equipment/{0}/haccp/{1}",
            ALARMS_GUID = API_VERSION + "/alarms/{0}",
            ALARM_ACTIVE = API_VERSION + "/alarms/active/{0}",
            ALARM_TYPES = API_VERSION + "/alarms/types",
            ALARM_WORKORDER = API_VERSION + "/alarms/{0}/workOrder",
            DIAGNOSTIC_TYPES_TREE = API_VERSION + "/diagnostics/types/{0}/tree",
            EQUIPMENT_GUID_STOCKLEVEL = API_VERSION + "/equipment/{0}/stockLevel";

        /// <summary>
        /// Query-string parameter names used by the builders as the left side of name=value pairs.
        /// UrlParamGuid differs from the rest: it is a braced token, "{guid}", not a plain query
        /// name.
        /// </summary>
        public static class Params
        {
            public const string
                ParamToken = "token",
                ParamUsername = "username",
                ParamPassword = "password",
                ParamGrantType = "grant_type",
                ParamRefreshToken = "refresh_token",
                ParamAccount = "account",
                ParamCategoriesGuids = "categoryGuids",
                ParamComponentCategoryGuid = "componentCategoryGuid",
                ParamTypesGuids = "typeGuids",
                ParamHideUnregistered = "hideUnregistered",
                ParamFilterGuid = "filterGuid",
                ParamOffset = "offset",
                ParamLimit = "limit",
                ParamGenericName = "genericName",
                ParamLatitude = "latitude",
                ParamLongitude = "longitude",
                ParamRadius = "radius",
                ParamSort = "sort",
                ParamWithDevice = "withDevice",
                ParamWithActiveContract = "withActiveContract",
                ParamWithEquipment = "withEquipment",
                ParamChallenge = "challenge",
                ParamChallengeType = "challengeType",
                ParamTypesGuid = "typeGuid",
                ParamSerialNumberDevice = "serialNumberDevice",
                ParamEmail = "email",
                ParamName = "name",
                ParamSurname = "surname",
                ParamCompanyName = "companyName",
                ParamPrivacyPolicyOk = "privacyPolicyOK",
                ParamTermOfServiceOk = "termsOfServiceOK",
                ParamIsCheckedReceiveEmailNotifications = "isCheckedReceiveEmailNotifications",
                ParamIsCheckedReceivePushNotifications = "isCheckedReceivePushNotifications",
                ParamExactMatch = "exactMatch",
                ParamGuids = "guids",
                ParamKey = "key",
                ParamTarget = "target",
                ParamNotification = "notification",
                ParamEnabled = "enabled",
                ParamRoleIn = "roleIn",
                ParamRoleOut = "roleOut",
                ParamCode = "code",
                ParamInstalled = "installed",
                ParamNotes = "notes",
                ParamOnlyMine = "onlyMine",
                ParamStartDate = "startDate",
                ParamEndDate = "endDate",
                ParamDate = "date",
                ParamTimeGranularity = "timeGranularity",
                ParamFilter = "filter",
                UrlParamGuid = "{guid}",
                ParamReclaimedDevice = "reclaimedDevice",
                ParamAppname = "appname",
                ParamVersion = "version",
                ParamWithCustomInfo = "withCustomInfo",
                ParamPartialEquipmentCode = "partialEquipmentCode",
                ParamPartialEquipmentModelName = "partialEquipmentModelName",
                ParamCompanyComponentModelGuids = "companyComponentModelGuids",
                ParamCompatibleWithDevice = "compatibleWithDevice",
                ParamEquipmentModelGuids = "equipmentModelGuids",
                ParamExpiringBy = "expiringBy",
                ParamInstanceState = "instanceState",
                ParamPartialDeviceCode = "partialDeviceCode",
                ParamTrialState = "trialState",
                ParamcloseAsFalse = "closeAsFalse",
                ParamLockReason = "lockReason",
                ParamReasonGuid = "reasonGuid",
                ParamSignForDevice = "signForDevice";
        }

        /// <summary>
        /// Builds a URL for a path given relative to the API version, inserting the '/' itself. For
        /// example, path "recipes" becomes base + "v7/recipes?". The caller must not include the
        /// version or a leading slash, or the segment appears twice or the URL gets a double slash.
        /// </summary>
        public static string UrlFromRestApiPath(string path)
        {
            return URL_BASE + API_VERSION + '/' + path + "?";
        }

        public static string GetRolesUri(string userGuid)
        {
            return URL_BASE + string.Format(USER_ROLES, userGuid) + "?"; //"users/{0}/roles"
        }

        /// <summary>
        /// Formats the user's guid into the ban path. DeleteUserBan returns exactly the same
        /// string.
        /// </summary>
        public static string UserBan(string userGuid)
        {
            return URL_BASE + string.Format(USER_BAN, userGuid) + "?";
        }

        /// <summary>
        /// The guid fills the devices/{0}/alarmTypes slot, giving base +
        /// "v7/devices/d1/alarmTypes?" for "d1".
        /// </summary>
        public static string GetDeviceAlarmTypes(string telemetryDeviceGuid)
        {
            return URL_BASE + string.Format(DEVICES_ALARM_TYPES, telemetryDeviceGuid) + "?";
        }

        /// <summary>
        /// Produces a string identical to UserBan's for the same guid, because both format
        /// USER_BAN.
        /// </summary>
        public static string DeleteUserBan(string userGuid)
        {
            return URL_BASE + string.Format(USER_BAN, userGuid) + "?";
        }

        /// <summary>
        /// Always adds the lockReason pair, defaulting to "ALL" when the caller passes nothing. The
        /// call with no argument yields base + "v7/equipment/lockReason?lockReason=ALL&amp;".
        /// </summary>
        public static string GetEquipmentLockReason(string lockReason = "ALL")
        {
            return URL_BASE + EQUIPMENT_LOCK_REASON + '?' +
                   Params.ParamLockReason + '=' + lockReason + '&';
        }

        /// <summary>
        /// The reasonGuid pair is added only when a reason is supplied. For "e1" and "r1" the
        /// result is base + "v7/equipment/e1/lock?reasonGuid=r1&amp;". With a null reason it stops
        /// at "lock?".
        /// </summary>
        public static string GetEquipmentLock(string eqGuid, string reasonGuid = null)
        {
            var url = URL_BASE + string.Format(EQUIPMENT_LOCK, eqGuid) + '?';

            if (reasonGuid != null)
                url += Params.ParamReasonGuid + '=' + reasonGuid + '&';

            return url;
        }

        /// <summary>
        /// Both pairs are always written. A null note becomes an empty value, because C# string
        /// concatenation treats null as "". The bool is formatted with bool.ToString, giving "True"
        /// or "False". For example, alarm "a1", note "n", false gives
        /// ".../alarms/active/a1?notes=n&amp;closeAsFalse=False&amp;".
        /// </summary>
        public static string CloseAlarm(string alarmGuid, string noteWorkOrder, bool closeAsFalse)
        {
            return URL_BASE + string.Format(ALARM_ACTIVE, alarmGuid) + "?" +
                   Params.ParamNotes + '=' + noteWorkOrder + '&' + Params.ParamcloseAsFalse + '=' +
                   closeAsFalse + '&';
        }

        /// <summary>
        /// The alarm guid fills the alarms/{0}/workOrder slot; no query pairs are added.
        /// </summary>
        public static string AlarmWorkOrder(string alarmGuid)
        {
            return URL_BASE + string.Format(ALARM_WORKORDER, alarmGuid) + "?";
        }

        /// <summary>
        /// Same alarms/{0} resource as the work-order path, without the trailing segment.
        /// </summary>
        public static string GetAlarmDetails(string alarmGuid)
        {
            return URL_BASE + string.Format(ALARMS_GUID, alarmGuid) + "?";
        }

        /// <summary>
        /// Single-user path; the guid is the only variable part.
        /// </summary>
        public static string GetSpecificUser(string userGuid)
        {
            return URL_BASE + string.Format(USER, userGuid) + "?";
        }

        /// <summary>
        /// The guid is placed in the users/{0}/credentials/password path with no query pairs.
        /// </summary>
        public static string ResetUserPassword(string userGuid)
        {
            return URL_BASE + string.Format(USER_RESET_PASSWORD, userGuid) + "?";
        }


        /// <summary>
        /// Appends only the filter fields that are non-null, in the fixed order written below, so
        /// the same filter always produces the same string. Nullable values go through ToString, so
        /// a bool field renders as "True" or "False". List fields expand to one pair per element.
        /// For example, enabled=true and roleIn ["A","B"] give
        /// "v7/users?enabled=True&amp;roleIn=A&amp;roleIn=B&amp;". With an all-null filter the
        /// result ends at "users?".
        /// </summary>
        public static string GetUsers(Telneria.Models.Api.UserFilter.Map filterMap)
        {
            string url = URL_BASE + USERS + "?";

            if (filterMap.enabled != null)
                url += Params.ParamEnabled + "=" + filterMap.enabled.ToString() + "&";

            if (filterMap.exactMatch != null)
                url += Params.ParamExactMatch + "=" + filterMap.exactMatch.ToString() + "&";

            if (filterMap.filterGuid != null)
                url += Params.ParamFilterGuid + "=" + filterMap.filterGuid + "&";

            // AddListOfParams returns a new string, so the result must be assigned back to url. An
            // empty list leaves url unchanged.
            if (filterMap.guids != null)
                url = AddListOfParams(url, Params.ParamGuids, filterMap.guids);

            if (filterMap.key != null)
                url += Params.ParamKey + "=" + filterMap.key + "&";

            if (filterMap.limit != null)
                url += Params.ParamLimit + "=" + filterMap.limit.ToString() + "&";

            if (filterMap.notification != null)
                url += Params.ParamNotification + "=" + filterMap.notification + "&";

            if (filterMap.offset != null)
                url += Params.ParamOffset + "=" + filterMap.offset.ToString() + "&";

            if (filterMap.roleIn != null)
                url = AddListOfParams(url, Params.ParamRoleIn, filterMap.roleIn);

            if (filterMap.roleOut != null)
                url = AddListOfParams(url, Params.ParamRoleOut, filterMap.roleOut);

            if (filterMap.sort != null)
                url += Params.ParamSort + "=" + filterMap.sort + "&";

            if (filterMap.target != null)
                url += Params.ParamTarget + "=" + filterMap.target + "&";

            return url;
        }

        /// <summary>
        /// System.Uri's string constructor throws UriFormatException when the text is not an
        /// absolute URI.
        /// </summary>
        private static Uri GetUri(string path)
        {
            return new Uri(path);
        }

        /// <summary>
        /// The oauth token paths sit outside the versioned tree, so API_VERSION is not prefixed
        /// here.
        /// </summary>
        public static string GetTokenUrl()
        {
            return URL_BASE + TOKEN + "?";
        }

        /// <summary>
        /// Like GetTokenUrl, this is built on the unversioned oauth path.
        /// </summary>
        public static string GetCheckTokenUrl()
        {
            return URL_BASE + CHECK_TOKEN + "?";
        }

        /// <summary>
        /// Each device filter field is added only when non-null. installed is lowercased after
        /// ToString, so true becomes "installed=true". Elsewhere, boolean pairs keep the
        /// "True"/"False" form. offset and limit are concatenated directly, so they use their
        /// default string formatting.
        /// </summary>
        public static string GetDevicesUrl(DevicesFilter deviceFilter)
        {
            string url = URL_BASE + DEVICES + "?";
            if (deviceFilter.code != null)
                url += Params.ParamCode + "=" + deviceFilter.code + "&";
            if (deviceFilter.filterGuid != null)
                url += Params.ParamFilterGuid + "=" + deviceFilter.filterGuid + "&";
            if (deviceFilter.offset != null)
                url += Params.ParamOffset + "=" + deviceFilter.offset + "&";
            if (deviceFilter.limit != null)
                url += Params.ParamLimit + "=" + deviceFilter.limit + "&";
            if (deviceFilter.installed != null)
                url += Params.ParamInstalled + "=" + deviceFilter.installed.ToString().ToLower() + "&";
            return url;
        }

        /// <summary>
        /// Fixed path with no variable parts.
        /// </summary>
        public static string GetDeviceReclaimUrl()
        {
            return URL_BASE + DEVICES_RECLAIM + "?";
        }

        /// <summary>
        /// The device guid selects whose logs the devices/{0}/logs path points to.
        /// </summary>
        public static string GetDeviceLog(string deviceGuid)
        {
            return URL_BASE + string.Format(DEVICE_LOG, deviceGuid) + "?";
        }

        /// <summary>
        /// date is passed through as an already formatted string and is appended only when
        /// non-null. For example, guid "d1" and date "x" give ".../devices/d1?date=x&amp;".
        /// </summary>
        public static string GetDevice(string deviceGuid, string date = null)
        {
            string url = URL_BASE + string.Format(DEVICE_GUID, deviceGuid) + "?";
            if (date != null)
                url += Params.ParamDate + "=" + date + "&";
            return url;
        }

        /// <summary>
        /// Fixed path for the current user's credentials.
        /// </summary>
        public static string PutUserCurrentCredentialsUrl()
        {
            return URL_BASE + USER_CURRENT_CREDENTIALS + "?";
        }

        /// <summary>
        /// The guid fills the locations/{0} slot.
        /// </summary>
        public static string GetLocationUrl(string guid)
        {
            return URL_BASE + string.Format(LOCATION, guid) + "?";
        }

        public static string GetDeviceConfiguration(string deviceGuid)
        {
            return URL_BASE + string.Format(DEVICES_CONFIGURATION, deviceGuid) + "?"; //"devices/{0}/configuration"
        }

        /// <summary>
        /// Uses the diagnostics/configurations path, which differs from the one
        /// GetDeviceConfiguration uses.
        /// </summary>
        public static string GetDeviceConfigurationOld(string deviceGuid)
        {
            return URL_BASE + string.Format(DEVICES_CONFIGURATION_OLD, deviceGuid) +
                   "?"; // "devices/{0}/diagnostics/configurations"
        }

        public static string GetDeviceConfigurationBackbone(string deviceGuid)
        {
            return URL_BASE + string.Format(DEVICES_CONFIGURATION_BACKBONE, deviceGuid) +
                   "?"; //"devices/{0}/configuration/backbone"
        }

        /// <summary>
        /// Same path as GetDeviceConfigurationBySourceGuid, plus a setViaBLE pair that is always
        /// present. The bool renders as "True" or "False", so ("d1","s1",true) gives
        /// ".../devices/d1/configuration/s1?setViaBLE=True&amp;".
        /// </summary>
        public static string GetDevicesConfigurationUrl(string deviceGuid, string sourceGuid, bool setViaBLE)
        {
            return URL_BASE + string.Format(DEVICES_CONFIGURATION_SOURCEGUID, deviceGuid, sourceGuid) +
                   "?setViaBLE=" + setViaBLE.ToString() + '&';
        }

        public static string GetAlarmTypes()
        {
            return URL_BASE + ALARM_TYPES + "?"; //"alarms/types"
        }

        /// <summary>
        /// Appends the non-null location filter fields in a fixed order. Coordinates are written
        /// only as a complete pair: latitude is skipped unless longitude is also set, and radius is
        /// written only inside that pair. The list fields categories, types and
        /// companyComponentModelGuids expand to one pair per element through AddListOfParams.
        /// </summary>
        public static string GetLocationsUrl(LocationFilter.Map queryParams)
        {
            string url = URL_BASE + LOCATIONS + "?";

            if (queryParams.categories != null)
                url = AddListOfParams(url, Params.ParamCategoriesGuids, queryParams.categories);

            if (queryParams.types != null)
                url = AddListOfParams(url, Params.ParamTypesGuids, queryParams.types);

            if (queryParams.hideUnregistered != null)
                url += Params.ParamHideUnregistered + '=' + queryParams.hideUnregistered + '&';

            if (queryParams.filterGuid != null)
                url += Params.ParamFilterGuid + '=' + queryParams.filterGuid + '&';

            if (queryParams.offset != null)
                url += Params.ParamOffset + '=' + queryParams.offset + '&';

            if (queryParams.limit != null)
                url += Params.ParamLimit + '=' + queryParams.limit + '&';

            if (queryParams.genericName != null)
                url += Params.ParamGenericName + '=' + queryParams.genericName + '&';

            // Latitude without longitude, or longitude without latitude, adds neither coordinate
            // and no radius.
            if (queryParams.latitude != null)
            {
                if (queryParams.longitude != null)
                {
                    // The "F" format with en-GB gives a '.' decimal separator and that culture's
                    // default of two decimals, independent of the device culture. For example,
                    // 45.4567 becomes "45.46" and 9.1 becomes "9.10". The cast is safe because
                    // both values were checked for null above.
                    url += Params.ParamLatitude + '=' + ((double)queryParams.latitude).ToString("F",
                               CultureInfo.CreateSpecificCulture("en-GB")) +
                           '&';
                    url += Params.ParamLongitude + '=' + ((double)queryParams.longitude).ToString("F",
                               CultureInfo.CreateSpecificCulture("en-GB")) +
                           '&';

                    // Radius is appended with plain concatenation, not through the en-GB
                    // formatting used for the coordinates.
                    if (queryParams.radius != null)
                        url += Params.ParamRadius + '=' + queryParams.radius + '&';
                }
            }

            if (queryParams.sort != null)
                url += Params.ParamSort + "=" + queryParams.sort + '&';

            if (queryParams.withDevice != null)
                url += Params.ParamWithDevice + "=" + queryParams.withDevice + '&';

            if (queryParams.withActiveContract != null)
                url += Params.ParamWithActiveContract + "=" + queryParams.withActiveContract + '&';

            if (queryParams.withEquipment != null)
                url += Params.ParamWithEquipment + "=" + queryParams.withEquipment + '&';

            if (queryParams.partialEquipmentCode != null)
                url += Params.ParamPartialEquipmentCode + "=" + queryParams.partialEquipmentCode + '&';

            if (queryParams.partialEquipmentModelName != null)
                url += Params.ParamPartialEquipmentModelName + "=" + queryParams.partialEquipmentModelName + '&';

            if (queryParams.companyComponentModelGuids != null)
                url = AddListOfParams(url, Params.ParamCompanyComponentModelGuids,
                    queryParams.companyComponentModelGuids);

            return url;
        }

        /// <summary>
        /// The location guid comes from the filter and fills the path slot, and only offset and
        /// limit are read as query pairs. A null locationGuid gives an empty segment, producing
        /// ".../locations//equipment?".
        /// </summary>
        public static string GetLocationsEquipmentUrl(EquipmentFilter.Map queryParams)
        {
            string url = URL_BASE + string.Format(LOCATIONS_EQUIPMENT, queryParams.locationGuid) + "?";

            if (queryParams.offset != null)
                url += Params.ParamOffset + '=' + queryParams.offset + '&';

            if (queryParams.limit != null)
                url += Params.ParamLimit + '=' + queryParams.limit + '&';

            return url;
        }

        public static string GetLocationsTypeUrl()
        {
            return URL_BASE + LOCATIONS_TYPE + "?";
        }

        /// <summary>
        /// Same scheme as GetLocationsUrl: non-null fields in fixed order, and list fields repeated
        /// once per element. Coordinates are written with en-GB "F" formatting only when both
        /// latitude and longitude are present, and radius is written only alongside them. This
        /// overload does not read locationGuid from the filter.
        /// </summary>
        public static string GetEquipmentUrl(EquipmentFilter.Map queryParams)
        {
            string url = URL_BASE + EQUIPMENT + "?";

            if (queryParams.compatibleWithDevice != null)
                url += Params.ParamCompatibleWithDevice + '=' + queryParams.compatibleWithDevice + '&';

            if (queryParams.equipmentModelGuids != null)
                url = AddListOfParams(url, Params.ParamEquipmentModelGuids, queryParams.equipmentModelGuids);

            if (queryParams.exactMatch != null)
                url += Params.ParamExactMatch + '=' + queryParams.exactMatch + '&';

            if (queryParams.filterGuid != null)
                url += Params.ParamFilterGuid + '=' + queryParams.filterGuid + '&';

            if (queryParams.guids != null)
                url = AddListOfParams(url, Params.ParamGuids, queryParams.guids);

            if (queryParams.key != null)
                url += Params.ParamKey + '=' + queryParams.key + '&';

            // Latitude and longitude are written only together, with radius only inside that pair,
            // exactly as in GetLocationsUrl.
            if (queryParams.latitude != null)
            {
                if (queryParams.longitude != null)
                {
                    url += Params.ParamLatitude + '=' + ((double)queryParams.latitude).ToString("F",
                               CultureInfo.CreateSpecificCulture("en-GB")) +
                           '&';
                    url += Params.ParamLongitude + '=' + ((double)queryParams.longitude).ToString("F",
                               CultureInfo.CreateSpecificCulture("en-GB")) +
                           '&';

                    if (queryParams.radius != null)
                        url += Params.ParamRadius + '=' + queryParams.radius + '&';
                }
            }

            if (queryParams.offset != null)
                url += Params.ParamOffset + '=' + queryParams.offset + '&';

            if (queryParams.limit != null)
                url += Params.ParamLimit + '=' + queryParams.limit + '&';

            if (queryParams.sort != null)
                url += Params.ParamSort + '=' + queryParams.sort + '&';

            if (queryParams.target != null)
                url += Params.ParamTarget + '=' + queryParams.target + '&';

            return url;
        }

        /// <summary>
        /// The path is spelled inline rather than taken from a template. The bool renders as "True"
        /// or "False", for example "v7/equipment/models?withCustomInfo=True&amp;".
        /// </summary>
        public static string GetEquipmentModels(bool param)
        {
            return URL_BASE + API_VERSION + "/equipment/models?" + Params.ParamWithCustomInfo + '=' + param + '&';
        }

        /// <summary>
        /// startDate and timeGranularity are always written, while endDate is optional. A null
        /// startDate still yields "startDate=&amp;", because concatenating null gives "". The
        /// granularity is written as its enum member name. For example ("e1","s",null,g) gives
        /// ".../equipment/e1/sales?startDate=s&amp;timeGranularity=g&amp;", with g replaced by the
        /// member name.
        /// </summary>
        public static string GetEquipmentSales(string equipmentGuid, string startDate, string endDate,
            SalePeriod.TimeGranularity granularity)
        {
            string url = URL_BASE + string.Format(EQUIPMENT_SALES, equipmentGuid) + "?";

            url += Params.ParamStartDate + "=" + startDate + "&";

            if (endDate != null)
                url += Params.ParamEndDate + "=" + endDate + "&";

            url += Params.ParamTimeGranularity + "=" + granularity.ToString() + "&";

            return url;
        }

        /// <summary>
        /// rankType fills the second path slot, while startDate and the domain's enum name become
        /// the startDate and filter pairs. For example ("e1","s",d,"r") gives
        /// ".../equipment/e1/rankings/r?startDate=s&amp;filter=d&amp;", with d replaced by the
        /// member name.
        /// </summary>
        public static string GetEquipmentRank(string equipmentGuid, string startDate, RankType.Domain domain,
            string rankType)
        {
            return URL_BASE + string.Format(EQUIPMENT_RANK, equipmentGuid, rankType) + "?" +
                   Params.ParamStartDate + "=" + startDate + '&' + Params.ParamFilter + "=" + domain.ToString() +
                   '&';
        }

        /// <summary>
        /// Works like GetEquipmentRank but on the location path, and it always appends
        /// componentCategoryGuid. A null category yields an empty "componentCategoryGuid=&amp;"
        /// pair.
        /// </summary>
        public static string GetLocationRank(string locationGuid, string categoryGuid, string startDate,
            RankType.Domain domain, string rankType)
        {
            return URL_BASE + string.Format(LOCATIONS_RANK, locationGuid, rankType) + "?" +
                   Params.ParamStartDate + "=" + startDate + '&' + Params.ParamFilter + "=" + domain.ToString() + '&' +
                   Params.ParamComponentCategoryGuid + "=" + categoryGuid + '&';
        }

        /// <summary>
        /// Mirrors GetEquipmentSales on the location path: startDate and granularity are always
        /// present, and endDate is included only when non-null.
        /// </summary>
        public static string GetLocationSales(string locationGuid, string startDate, string endDate,
            SalePeriod.TimeGranularity granularity)
        {
            string url = URL_BASE + string.Format(LOCATION_SALES, locationGuid) + "?";

            url += Params.ParamStartDate + "=" + startDate + "&";

            if (endDate != null)
                url += Params.ParamEndDate + "=" + endDate + "&";

            url += Params.ParamTimeGranularity + "=" + granularity.ToString() + "&";

            return url;
        }

        /// <summary>
        /// The device guid fills the devices/{0}/equipmentModels slot.
        /// </summary>
        public static string GetEquipmentModelsByDevice(string telemetryDeviceGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_MODELS_COMPATIBLE_WITH_DEVICE, telemetryDeviceGuid) + "?";
        }

        /// <summary>
        /// Fixed path with no variable parts.
        /// </summary>
        public static string GetDeviceModels()
        {
            return URL_BASE + DEVICE_MODELS + "?";
        }

        /// <summary>
        /// Adds a '/' before the '?', so "e1" gives "v7/equipment/e1/?". The optional date is
        /// converted by the ToSendIso8601Zoned helper and appended as the date pair.
        /// </summary>
        public static string GetEquipmentUrl(string guid, DateTime? date = null)
        {
            var url = URL_BASE + string.Format(EQUIPMENT_GUID, guid) + '/' + '?';
            if (date != null)
            {
                url += Params.ParamDate + '=' + ((DateTime)date).ToSendIso8601Zoned() + '&';
            }

            return url;
        }

        /// <summary>
        /// Also ends in "/?", like GetEquipmentUrl, for example "v7/equipment/e1/stockLevel/?".
        /// </summary>
        public static string GetStockLevelUrl(string guid)
        {
            return URL_BASE + string.Format(EQUIPMENT_GUID_STOCKLEVEL, guid) + '/' + '?';
        }

        /// <summary>
        /// Formats EQUIPMENT_GUID, whose text equals EQUIPMENT_DELETE, so this is the
        /// single-equipment path without the extra '/' that GetEquipmentUrl adds.
        /// </summary>
        public static string GetDeleteEquipmentUrl(string guid)
        {
            return URL_BASE + string.Format(EQUIPMENT_GUID, guid) + '?';
        }

        /// <summary>
        /// The equipment guid fills the equipment/{0}/news slot.
        /// </summary>
        public static string GetEquipmentNewsUrl(string equipmentGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_NEWS, equipmentGuid) + "?";
        }

        /// <summary>
        /// Fixed path for the current user.
        /// </summary>
        public static string GetCurrentUserUrl()
        {
            return URL_BASE + USER_CURRENT + "?";
        }

        /// <summary>
        /// Fixed document path with no variable parts.
        /// </summary>
        public static string GetPrivacyPolicyUrl()
        {
            return URL_BASE + PRIVACY_POLICY + "?";
        }

        /// <summary>
        /// The optional device guid is sent under the signForDevice name. For example ("f1","d1")
        /// gives ".../media/firmwares/f1?signForDevice=d1&amp;".
        /// </summary>
        public static string GetFirmwareMedia(string firmwareGuid, string deviceGuid = null)
        {
            var url = URL_BASE + string.Format(FIRMWARE_MEDIA, firmwareGuid) + '?';

            if (deviceGuid != null)
                url += Params.ParamSignForDevice + '=' + deviceGuid + '&';

            return url;
        }

        /// <summary>
        /// Two positional slots: the device guid goes first and the thermostat guid second.
        /// </summary>
        public static string GetThermostatConfigMedia(string deviceGuid, string thermostatGuid)
        {
            return URL_BASE + string.Format(THERMOSTAT_CONFIG_MEDIA, deviceGuid, thermostatGuid) + '?';
        }

        /// <summary>
        /// The media guid fills the media/{0}/metadata slot.
        /// </summary>
        public static string GetMediaMetadataUrl(string mediaGuid)
        {
            return URL_BASE + string.Format(MEDIA_METADATA, mediaGuid) + "?";
        }

        /// <summary>
        /// Same media/{0} resource as GetMediaMetadataUrl, without the metadata segment.
        /// </summary>
        public static string GetMedia(string mediaGuid)
        {
            return URL_BASE + string.Format(MEDIA, mediaGuid) + "?";
        }

        /// <summary>
        /// Uses the public TERMS_OF_SERVICE path, which already carries the literal "v7".
        /// </summary>
        public static string getTermsOfServiceUrl()
        {
            return URL_BASE + TERMS_OF_SERVICE + '?';
        }

        /// <summary>
        /// Fixed path for the roles the current user manages.
        /// </summary>
        public static string GetUserRoleManagedUrl()
        {
            return URL_BASE + USER_ROLES_MANAGED + "?";
        }

        /// <summary>
        /// Writes one name=value&amp; pair per element, in list order, and returns the extended
        /// string because strings are immutable. For example ("x?", "guids", ["a","b"]) returns
        /// "x?guids=a&amp;guids=b&amp;". An empty list returns url unchanged, and the foreach
        /// dereferences the list, so callers check for null before calling.
        /// </summary>
        private static string AddListOfParams(string url, string queryName, List<string> paramsList)
        {
            foreach (var paramm in paramsList)
            {
                url += queryName + "=" + paramm + '&';
            }

            return url;
        }

        /// <summary>
        /// The path is assembled inline from the guid rather than from a template. availableOnCloud
        /// is written only when it has a value, and it renders as "True" or "False".
        /// </summary>
        public static string GetEquipmentDiagnosticTypesUrl(string guid, bool? availableOnCloud)
        {
            var url = URL_BASE + API_VERSION + '/' + "equipment" + '/' + guid + '/' + "diagnostics" + '/' + "types" + '?';
            if (availableOnCloud != null)
            {
                url += "availableOnCloud" + "=" + availableOnCloud + '&';
            }

            return url;
        }

        /// <summary>
        /// Built inline, with the '?' placed directly after the literal "now" segment.
        /// </summary>
        public static string GetEquipmentAlarmNowUrl(string guid)
        {
            return URL_BASE + API_VERSION + '/' + "equipment" + '/' + guid + '/' + "alarms" + '/' + "now?";
        }

        /// <summary>
        /// Fixed path to the diagnostic filter list; GetEquipmentDiagnosticsUrl takes a filterGuid
        /// pair built from it.
        /// </summary>
        public static string DiagnosticFilter()
        {
            return URL_BASE + DIAGNOSTIC_FILTERS + "?";
        }

        /// <summary>
        /// Fixed path to the device filter list.
        /// </summary>
        public static string DevicesFilter()
        {
            return URL_BASE + DEVICES_FILTERS + "?";
        }

        /// <summary>
        /// Fixed path to the location filter list.
        /// </summary>
        public static string LocationsFilter()
        {
            return URL_BASE + LOCATIONS_FILTERS + "?";
        }

        /// <summary>
        /// Fixed path to the alarm filter list.
        /// </summary>
        public static string AlarmsFilter()
        {
            return URL_BASE + ALARMS_FILTERS + "?";
        }

        /// <summary>
        /// filterGuid is always appended, so a null guid produces "filterGuid=&amp;".
        /// </summary>
        public static string GetEquipmentDiagnosticsUrl(string equipmentGuid, string diagnosticFilterGuid)
        {
            return URL_BASE + API_VERSION + '/' + "equipment" + '/' + equipmentGuid + '/' + "diagnostics" + '?' +
                   "filterGuid" + '=' + diagnosticFilterGuid + '&';
        }

        /// <summary>
        /// Fixed support path for account recovery.
        /// </summary>
        public static string GetSupportRecoveryAccount()
        {
            return URL_BASE + SUPPORT_RECOVERY_ACCOUNT + "?";
        }

        /// <summary>
        /// Fixed support path for password recovery.
        /// </summary>
        public static string GetSupportRecoveryPassword()
        {
            return URL_BASE + SUPPORT_RECOVERY_PASSWORD + "?";
        }

        /// <summary>
        /// The equipment guid fills the equipment/{0}/haccp slot.
        /// </summary>
        public static string GetHaccpConfigurationsUrl(string equipmentGuid)
        {
            return URL_BASE + string.Format(HACCP_CONFIGURATION, equipmentGuid) +
                   '?';
        }

        /// <summary>
        /// Two slots: the equipment guid and the diagnostic type guid.
        /// </summary>
        public static string GetSingleHaccpConfiguration(string equipmentGuid, string diagnosticTypeGuid)
        {
            return URL_BASE + string.Format(SINGLE_HACCP_CONFIGURATION, equipmentGuid, diagnosticTypeGuid) + '?';
        }

        /// <summary>
        /// Chooses between the two report templates according to whether startDate is non-null. In
        /// the dated form a null endDate becomes an empty value. Both forms end in '&amp;' because
        /// the templates already contain '?'. For example ("e1","t","g","s",null,"u") gives
        /// ".../equipment/e1/haccp/t/report?granularity=g&amp;startDate=s&amp;endDate=&amp;unit=u&amp;".
        /// Without startDate, endDate is ignored.
        /// </summary>
        public static string GetHaccpReportUrl(string equipmentGuid, string diagnosticType, string granularity,
            string startDate, string endDate, string unit)
        {
            return startDate != null
                ? URL_BASE + string.Format(HACCP_REPORT_WITH_START_DATE, equipmentGuid, diagnosticType,
                      granularity, startDate, endDate ?? "", unit) + '&'
                : URL_BASE + string.Format(HACCP_REPORT, equipmentGuid, diagnosticType, granularity, unit) + '&';
        }

        /// <summary>
        /// The model guid fills the equipment/models/{0}/contentTypes slot.
        /// </summary>
        public static string GetEquipmentContentType(string modelGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_CONTENT_TYPE, modelGuid) + "?";
        }

        /// <summary>
        /// Collection path for an equipment's photos; GetEquipmentPhotoUrl addresses a single one.
        /// </summary>
        public static string GetEquipmentPhotosUrl(string equipmentGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_PHOTOS, equipmentGuid) + "?";
        }

        /// <summary>
        /// onlyMine is hard-coded to true, so every call yields
        /// ".../diagnostics/types/t/tree?onlyMine=true&amp;" for guid "t".
        /// </summary>
        public static string GetDiagnosticTypesTree(string typeGuid)
        {
            return URL_BASE + string.Format(DIAGNOSTIC_TYPES_TREE, typeGuid) +
                   "?" + Params.ParamOnlyMine + "=true&"; //"diagnostics/types/{0}/tree"
        }

        /// <summary>
        /// Two slots: the equipment guid and the photo guid.
        /// </summary>
        public static string GetEquipmentPhotoUrl(string equipmentGuid, string photoGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_PHOTO, equipmentGuid, photoGuid) + "?";
        }

        /// <summary>
        /// The installation guid is added after the current-installation segment of the device
        /// path.
        /// </summary>
        public static string UninstallDevice(string deviceGuid, string installationGuid)
        {
            return URL_BASE + string.Format(DEVICES_INSTALLATIONS_CURRENT_INSTALLATIONS_GUID, deviceGuid,
                       installationGuid) +
                   '?';
        }

        /// <summary>
        /// Same path as GetDevicesConfigurationUrl but with no setViaBLE pair.
        /// </summary>
        public static string GetDeviceConfigurationBySourceGuid(string deviceGuid, string sourceGuid)
        {
            return URL_BASE + string.Format(DEVICES_CONFIGURATION_SOURCEGUID, deviceGuid, sourceGuid) + '?';
        }

        /// <summary>
        /// The location guid fills the locations/{0}/transfer slot.
        /// </summary>
        public static string GetLocationTransfer(string guid)
        {
            return URL_BASE + string.Format(LOCATIONS_TRANSFER, guid) + '?';
        }

        /// <summary>
        /// The equipment guid fills the equipment/{0}/planogram slot.
        /// </summary>
        public static string GetEquipmentPlanogram(string guid)
        {
            return URL_BASE + string.Format(EQUIPMENT_PLANOGRAM, guid) + '?';
        }

        /// <summary>
        /// filterGuid is always written, while limit and offset are each written only when
        /// non-null, through the inline conditionals. For example ("e1","f",20,null) gives
        /// ".../equipment/e1/alarms?filterGuid=f&amp;limit=20&amp;".
        /// </summary>
        public static string GetEquipmentAlarms(string eqGuid, string filterGuid, int? limit = null,
            int? offset = null)
        {
            return URL_BASE + string.Format(EQUIPMENT_ALARMS, eqGuid) +
                   '?' + Params.ParamFilterGuid + '=' + filterGuid + '&' +
                   (limit == null ? "" : Params.ParamLimit + '=' + limit + '&') +
                   (offset == null ? "" : Params.ParamOffset + '=' + offset + '&');
        }

        /// <summary>
        /// Fixed path with no variable parts.
        /// </summary>
        public static string GetRecipesUrl()
        {
            return URL_BASE + RECIPES + '?';
        }

        /// <summary>
        /// appname and version are independent optional pairs, each appended only when non-null.
        /// For example ("d1",null,3) gives ".../devices/d1/firmware/latest?version=3&amp;".
        /// </summary>
        public static string GetDeviceLatestFirmware(string deviceGuid, string appname, int? version)
        {
            var url = URL_BASE + string.Format(DEVICE_LATEST_FIRMWARE, deviceGuid) + '?';
            if (appname != null)
                url += Params.ParamAppname + '=' + appname + '&';

            if (version != null)
                url += Params.ParamVersion + '=' + version + '&';
            return url;
        }

        /// <summary>
        /// SUBSCRIPTIONS_SERVICES ends in '/', so the result is "v7/services/?".
        /// </summary>
        public static string GetSubscriptionServices()
        {
            return URL_BASE + SUBSCRIPTIONS_SERVICES + '?';
        }

        /// <summary>
        /// productCode goes into the path. expiringBy and partialDeviceCode are skipped when null
        /// or empty, whereas instanceState and trialState are skipped only when null. For example,
        /// productCode "p" with only partialDeviceCode "ab" set gives
        /// ".../services/p?partialDeviceCode=ab&amp;".
        /// </summary>
        public static string GetSubscriptionService(ServiceInstanceFilter serviceInstanceFilter)
        {
            string url = URL_BASE + string.Format(SUBSCRIPTIONS_SERVICE, serviceInstanceFilter.productCode) + '?';
            if (!string.IsNullOrEmpty(serviceInstanceFilter.expiringBy))
                url += Params.ParamExpiringBy + "=" + serviceInstanceFilter.expiringBy + "&";

            if (serviceInstanceFilter.instanceState != null)
                url += Params.ParamInstanceState + "=" + serviceInstanceFilter.instanceState + '&';

            if (!string.IsNullOrEmpty(serviceInstanceFilter.partialDeviceCode))
                url += Params.ParamPartialDeviceCode + "=" + serviceInstanceFilter.partialDeviceCode + "&";

            if (serviceInstanceFilter.trialState != null)
                url += Params.ParamTrialState + "=" + serviceInstanceFilter.trialState + "&";

            return url;
        }

        /// <summary>
        /// The product code fills the services/{0}/activate slot.
        /// </summary>
        public static string
            GetSubscriptionServiceActivate(
                string productCode)
        {
            return URL_BASE + string.Format(SUBSCRIPTIONS_SERVICE_ACTIVATE, productCode) + '?';
        }

        /// <summary>
        /// The product code fills the services/{0}/cancellationRequest slot.
        /// </summary>
        public static string
            GetSubscriptionServiceCancel(
                string productCode)
        {
            return URL_BASE + string.Format(SUBSCRIPTIONS_SERVICE_CANCEL, productCode) + '?';
        }

        /// <summary>
        /// The same cancellation path as above, with the request guid in the second slot.
        /// </summary>
        public static string
            GetSubscriptionServiceCancelStatus(string productCode,
                string cancellationRequestGuid)
        {
            return URL_BASE +
                   string.Format(SUBSCRIPTIONS_SERVICE_CANCEL_STATUS, productCode, cancellationRequestGuid) + '?';
        }

        /// <summary>
        /// Two slots: the product code and the product id.
        /// </summary>
        public static string
            GetSubscriptionServiceProduct(string productCode,
                string productId)
        {
            return URL_BASE + string.Format(SUBSCRIPTIONS_SERVICE_PRODUCT, productCode, productId) + '?';
        }

        /// <summary>
        /// The argument fills the services/{0}/plans template, so its value is used as the service
        /// path segment.
        /// </summary>
        public static string GetSubscriptionsServicesPlan(string deviceGuid)
        {
            return URL_BASE + string.Format(SUBSCRIPTIONS_SERVICE_PLANS, deviceGuid) + '?';
        }

        /// <summary>
        /// Builds the device-scoped counterpart of the plans path, devices/{0}/plans.
        /// </summary>
        public static string GetDevicesPlan(string deviceGuid)
        {
            return URL_BASE + string.Format(SUBSCRIPTIONS_DEVICES_PLANS, deviceGuid) +
                   '?';
        }

        /// <summary>
        /// The device guid fills the devices/{0}/installations/current slot.
        /// </summary>
        public static string GetDeviceInstallationsCurrent(string deviceGuid)
        {
            return URL_BASE + string.Format(DEVICES_INSTALLATIONS_CURRENT, deviceGuid) + '?';
        }

        /// <summary>
        /// The query name is spelled inline, and the bool renders as "True" or "False", for example
        /// "v7/devices/thermostatModels?findOnlyConfigurableThermostat=True&amp;".
        /// </summary>
        public static string GetThermostatModels(bool findOnlyConfigurableThermostat)
        {
            return URL_BASE + DEVICES_THERMOSTAT_MODELS + '?' +
                   "findOnlyConfigurableThermostat=" + findOnlyConfigurableThermostat + '&';
        }

        /// <summary>
        /// The equipment guid fills the equipment/{0}/thermostat slot.
        /// </summary>
        public static string GetEquipmentThermostatModel(string equipmentGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_THERMOSTAT, equipmentGuid) + '?';
        }

        /// <summary>
        /// The equipment guid fills the equipment/{0}/installations/current slot.
        /// </summary>
        public static string GetCurrentEquipmentInstallation(string equipmentGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_CURRENT_INSTALLATION, equipmentGuid) + '?';
        }

        /// <summary>
        /// Maps the test type to a fixed type pair. ALL, like any unmatched value, leaves it empty.
        /// duringCurrentInstallation is always sent and renders as "True" or "False". For example,
        /// READING with the default gives
        /// ".../devices/d1/tests?type=TEST_READINGS&amp;duringCurrentInstallation=True&amp;", while
        /// ALL gives ".../tests?&amp;duringCurrentInstallation=True&amp;".
        /// </summary>
        public static string GetDeviceTests(string deviceGuid, DeviceTest.DeviceTestType type,
            bool duringCurrentInstallation = true)
        {
            var types = "";
            switch (type)
            {
                case DeviceTest.DeviceTestType.READING:
                    types = "type=TEST_READINGS";
                    break;
                case DeviceTest.DeviceTestType.FLOWMETER:
                    types = "type=FLOWMETER_TESTS";
                    break;
                case DeviceTest.DeviceTestType.INSTALLATION:
                    types = "type=INSTALLATION_TEST";
                    break;
                // Keeping types empty means no type pair is sent, but the '&' that follows it in
                // the format string remains.
                case DeviceTest.DeviceTestType.ALL:
                    break;
            }

            return URL_BASE + string.Format(DEVICE_TESTS, deviceGuid) +
                   $"?{types}&duringCurrentInstallation={duringCurrentInstallation}&";
        }

        /// <summary>
        /// Uses the public FLOWMETER_TEST path, which spells "v7" literally.
        /// </summary>
        public static string GetFlowmeterTestUrl(string guid)
        {
            return URL_BASE + string.Format(FLOWMETER_TEST, guid) + '?';
        }

        /// <summary>
        /// Uses the public INSTALLATION_TEST path.
        /// </summary>
        public static string GetInstallationTestUrl(string guid)
        {
            return URL_BASE + string.Format(INSTALLATION_TEST, guid) + '?';
        }

        /// <summary>
        /// Uses the public READING_TEST path.
        /// </summary>
        public static string GetReadingTestUrl(string guid)
        {
            return URL_BASE + string.Format(READING_TEST, guid) +
                   '?';
        }

        /// <summary>
        /// The same guid as for GetInstallationTestUrl, plus the certification segment.
        /// </summary>
        public static string GetTestCertification(string guid)
        {
            return URL_BASE + string.Format(TEST_CERTIFICATION, guid) + '?';
        }

        /// <summary>
        /// The guid fills the plants/{0} slot.
        /// </summary>
        public static string GetPlantsUrl(string guid)
        {
            return URL_BASE + string.Format(PLANTS, guid) + '?';
        }

        /// <summary>
        /// Two slots: the equipment guid and the section guid.
        /// </summary>
        public static string GetEquipmentSection(string equipmentGuid, string sectionGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_SECTIONS, equipmentGuid, sectionGuid) + "?";
        }

        /// <summary>
        /// The filter guid fills the equipment/filters/{0}/configuration/setpoint slot.
        /// </summary>
        public static string GetEquipmentFilterSetPoint(string filterGuid)
        {
            return URL_BASE + string.Format(EQUIPMENT_FILTER_SETPOINT, filterGuid) + '?';
        }

        /// <summary>
        /// Prefixes the caller's partial path with the version and a '/' in the same way as
        /// UrlFromRestApiPath. For example "x/y" gives base + "v7/x/y?".
        /// </summary>
        public static string GetSetPointPutCompleteUrl(string partialUrl)  
        {
            return URL_BASE +  (API_VERSION + '/' + partialUrl) + '?';
        }

        /// <summary>
        /// The equipment guid fills the equipment/{0}/configuration/setpoint slot.
        /// </summary>
        public static string GetEquipmentConfigurationSetpointUrl(string equipmentGuid) 
        {
            return URL_BASE + string.Format(EQUIPMENT_CONFIGURATION_SETPOINT, equipmentGuid) + '?';
        }
    }
}
