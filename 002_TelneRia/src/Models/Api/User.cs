/*
 * Holds a user account received from the API, with profile data, consent flags, notification
 * preferences, roles and permission names. Computed properties give translated text and colours
 * for display. hasPermission checks access by matching Permissions enum names against the
 * permission strings. IsLoggedUser compares this user with the one held by Authenticator.
 */
using Telneria.Services.Data.RestApi.network;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.Helpers;

namespace Telneria.Models.Api
{
    [DataContract]
    public class User
    {
        public User(Company company, string email, bool enabled, string guid, bool incompleteData, string locale, string name, List<string> permissions, string phone, bool privacyPolicyOK, bool receiveEmailNotifications, bool receivePushNotifications, List<string> roles, List<Role> rolesAndPermissions, string surname, bool termsOfServiceOK, bool termsOfServiceRequired, string timezone, string username)
        {
            this.company = company;
            this.email = email;
            this.enabled = enabled;
            this.guid = guid;
            this.incompleteData = incompleteData;
            this.locale = locale;
            this.name = name;
            this.permissions = permissions;
            this.phone = phone;
            this.privacyPolicyOK = privacyPolicyOK;
            this.receiveEmailNotifications = receiveEmailNotifications;
            this.receivePushNotifications = receivePushNotifications;
            this.roles = roles;
            this.rolesAndPermissions = rolesAndPermissions;
            this.surname = surname;
            this.termsOfServiceOK = termsOfServiceOK;
            this.termsOfServiceRequired = termsOfServiceRequired;
            this.timezone = timezone;
            this.username = username;
        }
        public User()
        {

        }

        [DataMember]
        public Company company { get; set; }

        [DataMember]
        public string email { get; set; }

        [DataMember]
        public bool enabled { get; set; }

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public bool incompleteData { get; set; }

        [DataMember]
        public string locale { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public List<string> permissions { get; set; }

        [DataMember]
        public string phone { get; set; }

        [DataMember]
        public bool privacyPolicyOK { get; set; }

        [DataMember]
        public bool receiveEmailNotifications { get; set; }

        [DataMember]
        public bool receivePushNotifications { get; set; }

        [DataMember]
        public List<string> roles { get; set; }

        [DataMember]
        public List<Role> rolesAndPermissions { get; set; }
        
        [DataMember]
        public string surname { get; set; }

        [DataMember]
        public bool termsOfServiceOK { get; set; }

        [DataMember]
        public bool termsOfServiceRequired { get; set; }

        [DataMember]
        public string timezone { get; set; }

        [DataMember]
        public string username { get; set; }

        /// <summary>
        /// Picks the translation key from the enabled flag.
        /// </summary>
        public string EnabledText { get { return TranslationHelper.Translate(enabled ? "generic_enabled" : "generic_disabled"); } }

        /// <summary>
        /// String concatenation treats a null part as empty, so a null surname gives the name
        /// followed by a trailing space.
        /// </summary>
        public string NameAndSurname { get { return name + " " + surname; } }

        /// <summary>
        /// Shows a translated hint instead of the address when email is null or empty.
        /// </summary>
        public string EmailWithHint { get { return string.IsNullOrEmpty(email) ? TranslationHelper.Translate("no_email_notifications") : email; } }

        /// <summary>
        /// Reads index 0, so it throws ArgumentOutOfRangeException when rolesAndPermissions is
        /// empty; HasRole tells whether an element exists.
        /// </summary>
        public string FirstRoleName { get { return rolesAndPermissions[0].name; } }

        public bool HasRole { get { return rolesAndPermissions.Count > 0; } }
        public System.Drawing.Color EnableDisableColor { get { return enabled ? System.Drawing.Color.Green : System.Drawing.Color.Red; } }
        /// <summary>
        /// Delegates to the company, so company must be non-null here.
        /// </summary>
        public bool isCustomerOriented { get { return company.IsCustomerOriented(); } }
        /// <summary>
        /// False when nobody is logged in; otherwise compares guids with ordinal string equality.
        /// </summary>
        public bool IsLoggedUser { get { return Authenticator.Get().LoggedUser == null ? false : Authenticator.Get().LoggedUser.guid.Equals(this.guid); } }

        /// <summary>
        /// The result is the inverse of CommonHelper.IsValidUsername on the current username.
        /// </summary>
        public bool hasToChangeUsername()
        {
            return !CommonHelper.IsValidUsername(username);
        }

        /// <summary>
        /// True when username or surname is null or empty.
        /// </summary>
        public bool requiredUserData()
        {
            return string.IsNullOrEmpty(username) || string.IsNullOrEmpty(surname);
        }

        /// <summary>
        /// Converts the enum value to its member name, for example MANAGE_USERS becomes
        /// "MANAGE_USERS". It then looks for an exact, case-sensitive match in permissions, so
        /// renaming an enum member changes the string searched for. permissions must be non-null.
        /// </summary>
        public bool hasPermission(Permissions permission)
        {
            string permissionName = permission.ToString();
            return permissions.Exists(el => el.Equals(permissionName));
        }

        /// <summary>
        /// Member names must match the permission strings sent by the API exactly, because
        /// hasPermission compares them by name.
        /// </summary>
        public enum Permissions
        {
            ACCESS_RADAR,
            ACCESS_ENTITY_EQUIPMENT,
            ACCESS_ENTITY_EQUIPMENT_DETAIL,
            ACCESS_ENTITY_WORK_ORDERS,
            ACCESS_ENTITY_LOCATION,
            ACCESS_ENTITY_LOCATION_DETAIL,
            ACCESS_ENTITY_DEVICES,
            EDIT_ACTIVITY_POS_CONFIG,
            EDIT_ACTIVITIY_DEVICE_ASS,
            EDIT_ALARMS_CONFIGURATION,
            EDIT_HACCP_CONFIGURATION,
            ACCESS_WIDGET_CABINET_TEMPERATURE,
            ACCESS_WIDGET_DOOR_STATUS,
            ACCESS_WIDGET_GRAPHS_ENTRY_POINT,
            ACCESS_WIDGET_ACTIVE_ALARMS,
            ACCESS_WIDGET_HACCP_REPORT,
            ACCESS_WIDGET_PLACEMENT,
            ACCESS_BLUETOOTH_DEVICE_DATA,
            ACCESS_WIDGET_ALARMS_HISTORY,
            ACCESS_WIDGET_HACCP_EXPORT,
            ACCESS_WIDGET_PLACEMENT_HISTORY,
            ALLOW_DEVICE_RECLAIM,
            ACCESS_WIDGET_BARRELS,
            EDIT_WIDGET_BARRELS,
            EDIT_EQUIPMENT_PLACEMENT,
            ACCESS_WIDGET_COMPRESSOR_STATUS,
            ACCESS_WIDGET_EVAPORATOR_TEMPERATURE,
            ACCESS_PLANOGRAM,
            UPDATE_PLANOGRAM,
            TRANSFER_ENTITIES,
            MANAGE_NOTIFICATIONS,
            ACCESS_PRODUCTIVITY_WIDGET,
            MANAGE_USERS,
            MANAGE_COMPANY_INFO,
            EDIT_EQUIPMENT_MANUFACTURER_CODE,
            DELETE_EQUIPMENT,
            DELETE_LOCATION,
            ACCESS_EQUIPMENT_LIST_ALARMS,
            EQUIPMENT_DETAIL_ALARM_RESOLUTION,
            ACCESS_EQUIPMENT_DETAIL_SALES,
            ACCESS_LOCATIONS_LIST_SALES,
            EDIT_LOCATION_DETAIL_SETTINGS
        }
    }
}
