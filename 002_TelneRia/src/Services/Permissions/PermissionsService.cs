/*
 * Answers yes/no questions about what the logged-in user may do. It compares the permission names
 * held by Authenticator.Get().LoggedUser with members of the Permissions enum. Nested classes
 * group the checks by area, and the top-level Permits* properties forward to them, some adding
 * conditions on the user's company type. Each check builds a fresh list of required permissions
 * for CheckUserPermissions, which empties that list as it matches. The user is read again on every
 * evaluation, so results follow whoever is logged in at that moment.
 */
using System;
using System.Collections.Generic;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Permissions
{
    public static class PermissionsService
    {
        /// <summary>
        /// Most Permits* properties forward a single nested check unchanged; only reclaim and
        /// discovery add company conditions here.
        /// </summary>
        public static bool PermitsAccessServiceSubscriptions
        {
            get { return Account.HasPermissionForAccessServiceSubscription; }
        }

        public static bool PermitsEditServiceSubscriptions
        {
            get { return Account.HasPermissionForEditServiceSubscription; }
        }

        public static bool PermitsTransferEntities
        {
            get { return Account.HasPermissionForTransferEntities; }
        }

        /// <summary>
        /// Account.HasPermissionForDeviceReclaim already demands a customer-oriented company; this
        /// also demands a non-empty parentGuid, so a company without a parent is refused even when
        /// the grant is present.
        /// </summary>
        public static bool PermitsDeviceReclaim
        {
            get
            {
                return Account.HasPermissionForDeviceReclaim && Authenticator.Get().LoggedUser.company.IsCustomerOriented()
                        && !string.IsNullOrEmpty(Authenticator.Get().LoggedUser.company.parentGuid);  
            }
        }

        /// <summary>
        /// Combines the ACCESS_RADAR grant from Equipment.HasPermissionForDiscovery with the
        /// company-type exclusions below.
        /// </summary>
        public static bool PermitsDiscoveryAccess
        {
            get
            {
                // Discovery is allowed only for companies that are neither customer-oriented nor
                // Quavalix.
                return Equipment.HasPermissionForDiscovery && !Authenticator.Get().LoggedUser.company.IsCustomerOriented() &&
                      !Authenticator.Get().LoggedUser.company.IsQuavalix();
            }
        }

        public static bool PermitsLocationsListAccess
        {
            get { return Locations.HasPermissionForList; }
        }

        public static bool PermitsProductivityAccess
        {
            get { return Locations.HasPermissionForProductivity; }
        }

        /// <summary>
        /// Forwards to Devices.HasPermissionForAssociation, which tests EDIT_ACTIVITIY_DEVICE_ASS.
        /// </summary>
        public static bool PermitsAssociationProccessAccess
        {
            get { return Devices.HasPermissionForAssociation; }
        }

        public static bool PermitsCompanyAccountsAccess
        {
            get { return Account.HasPermissionForCompanyAccounts; }
        }

        public static bool PermitsAccessEquipmentListAlarms
        {
            get { return Alarms.HasPermissionForAccessEquipmentListAlarms; }
        }

        public static bool PermitsEquipmentDetailAlarmResolution
        {
            get { return Alarms.HasPermissionForEquipmentDetailAlarmResolution; }
        }

        public static bool PermitsEditStockLevel
        {
            get { return StockLevelPermissions.HasPermissionForEditStockLevel; }
        }

        /// <summary>
        /// Checks tied to the account and its company: entity transfers, user management, reclaim
        /// and service subscriptions.
        /// </summary>
        public static class Account
        {
            public static bool HasPermissionForTransferEntities
            {
                get { return CheckUserPermissions(Authenticator.Get().LoggedUser, new List<Permissions>() { Permissions.TRANSFER_ENTITIES }); }

            }

            public static bool HasPermissionForCompanyAccounts
            {
                get
                {
                    // Managing users also requires the company to be Quavalix or independent;
                    // holding MANAGE_USERS is not enough on its own.
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions> { Permissions.MANAGE_USERS })
                        && (Authenticator.Get().LoggedUser.company.IsQuavalix() || Authenticator.Get().LoggedUser.company.IsIndependent());
                }
            }

            /// <summary>
            /// Tests the same ALLOW_DEVICE_RECLAIM grant as Devices.HasPermissionForReclaim, but
            /// also requires a customer-oriented company.
            /// </summary>
            public static bool HasPermissionForDeviceReclaim
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions> { Permissions.ALLOW_DEVICE_RECLAIM })
                        && Authenticator.Get().LoggedUser.company.IsCustomerOriented();
                }
            }

            public static bool HasPermissionForAccessServiceSubscription
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions> { Permissions.ACCESS_SERVICE_SUBSCRIPTION });
                }
            }

            /// <summary>
            /// Edit and access of service subscriptions are tested independently; holding
            /// EDIT_SERVICE_SUBSCRIPTION does not make the access check pass.
            /// </summary>
            public static bool HasPermissionForEditServiceSubscription
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions> { Permissions.EDIT_SERVICE_SUBSCRIPTION });
                }
            }
        }

        /// <summary>
        /// Checks for location lists, productivity, location settings and location creation.
        /// </summary>
        public static class Locations
        {
            public static bool HasPermissionForList
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.ACCESS_ENTITY_LOCATION });
                }
            }

            public static bool HasPermissionForProductivity
            {
                get
                {
                    // Productivity is hidden for Quavalix companies even when the permission is
                    // granted.
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.ACCESS_PRODUCTIVITY_WIDGET }
                        )
                        && !Authenticator.Get().LoggedUser.company.IsQuavalix();
                }
            }

            /// <summary>
            /// Editing contacts is gated by EDIT_LOCATION_DETAIL_SETTINGS; there is no separate
            /// contacts permission.
            /// </summary>
            public static bool HasPermissionForContactsEdit
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.EDIT_LOCATION_DETAIL_SETTINGS }
                    );
                }
            }

            public static bool HasPermissionToCreateLocation
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.CREATE_LOCATION }
                        );
                }
            }
        }

        /// <summary>
        /// Checks for equipment screens and widgets. Several property names differ from the
        /// permission they test, so the enum value in each body is what decides the result.
        /// </summary>
        public static class Equipment
        {
            /// <summary>
            /// Creating a work order is gated by EDIT_WORK_ORDER_DETAIL.
            /// </summary>
            public static bool HasPermissionCreateWorkOrder
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.EDIT_WORK_ORDER_DETAIL }
                    );
                }
            }

            public static bool HasPermissionToMove
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.EDIT_EQUIPMENT_PLACEMENT }
                    );
                }
            }

            public static bool HasPermissionToEditEquipmentTelemetrySetup
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.EDIT_EQUIPMENT_TELEMETRY_SETUP }
                        );
                }
            }

            /// <summary>
            /// Editing equipment info tests only EDIT_EQUIPMENT_MANUFACTURER_CODE.
            /// </summary>
            public static bool HasPermissionToEditEquipmentInfo
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.EDIT_EQUIPMENT_MANUFACTURER_CODE }
                    );
                }
            }

            /// <summary>
            /// Internal, so only code in this assembly can read it; the same holds for the products
            /// and location sales checks below.
            /// </summary>
            internal static bool HasPermissionForSalesData
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.ACCESS_EQUIPMENT_DETAIL_SALES }
                    );
                }
            }

            internal static bool HasPermissionForProducts
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.ACCESS_PLANOGRAM }
                    );
                }
            }

            /// <summary>
            /// Sits under Equipment but tests the locations-list sales permission.
            /// </summary>
            internal static bool HasPermissionForLocationSalesData
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.ACCESS_LOCATIONS_LIST_SALES }
                    );
                }
            }

            /// <summary>
            /// Read by PermitsDiscoveryAccess, which adds the company-type exclusions.
            /// </summary>
            public static bool HasPermissionForDiscovery
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.ACCESS_RADAR }
                    );
                }
            }

            public static bool HasPermissionToDelete
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                        { Permissions.DELETE_EQUIPMENT });
                }
            }

            public static bool HasPermissionForTemperaturesData
            {
                get
                {
                    return CheckUserPermissions(
                    Authenticator.Get().LoggedUser,
                    new List<Permissions>()
                    { Permissions.ACCESS_WIDGET_CABINET_TEMPERATURE });
                }
            }

            public static bool HasPermissionForDoorStatusData
            {
                get
                {
                    return CheckUserPermissions(
                    Authenticator.Get().LoggedUser,
                    new List<Permissions>()
                    { Permissions.ACCESS_WIDGET_DOOR_STATUS });
                }
            }

            /// <summary>
            /// Input status is gated by the compressor-status widget permission.
            /// </summary>
            public static bool HasPermissionForInputStatusData
            {
                get
                {
                    return CheckUserPermissions(
                    Authenticator.Get().LoggedUser,
                    new List<Permissions>()
                    { Permissions.ACCESS_WIDGET_COMPRESSOR_STATUS });
                }
            }

            /// <summary>
            /// Network status is gated by ACCESS_ENTITY_DEVICES.
            /// </summary>
            public static bool HasPermissionForNetworkStatus
            {
                get
                {
                    return CheckUserPermissions(
                    Authenticator.Get().LoggedUser,
                    new List<Permissions>()
                    { Permissions.ACCESS_ENTITY_DEVICES });
                }
            }

            public static bool HasPermissionToViewHaccp
            {
                get
                {
                    return CheckUserPermissions(
                    Authenticator.Get().LoggedUser,
                    new List<Permissions>()
                    { Permissions.ACCESS_WIDGET_HACCP_REPORT });
                }
            }

            public static bool HasPermissionToEditHaccp
            {
                get
                {
                    return CheckUserPermissions(
                    Authenticator.Get().LoggedUser,
                    new List<Permissions>()
                    { Permissions.EDIT_HACCP_CONFIGURATION });
                }
            }

            public static bool HasPermissionToShowLockStatus
            {
                get
                {
                    return CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>() 
                            { Permissions.ACCESS_EQUIPMENT_LOCK_STATUS }
                        );
                }
            }
            /// <summary>
            /// Needs both ACCESS_EQUIPMENT_LOCK_STATUS and EDIT_EQUIPMENT_LOCK_STATUS; the show
            /// check runs first, and &amp;&amp; skips the second lookup when it fails. A user
            /// holding only the edit grant therefore gets false.
            /// </summary>
            public static bool HasPermissionToEditLockStatus
            {
                get
                {
                    return HasPermissionToShowLockStatus && CheckUserPermissions(
                        Authenticator.Get().LoggedUser,
                        new List<Permissions>()
                            { Permissions.EDIT_EQUIPMENT_LOCK_STATUS }
                    );
                }
            }
        }

        /// <summary>
        /// Checks for device association and reclaim.
        /// </summary>
        public static class Devices
        {
            public static bool HasPermissionForAssociation
            {
                get
                {
                    return CheckUserPermissions(Authenticator.Get().LoggedUser,
                        new List<Permissions> { Permissions.EDIT_ACTIVITIY_DEVICE_ASS });
                }
            }

            /// <summary>
            /// Tests the reclaim grant alone, with no company-type condition.
            /// </summary>
            public static bool HasPermissionForReclaim
            {
                get
                {
                    return CheckUserPermissions(Authenticator.Get().LoggedUser,
                        new List<Permissions> { Permissions.ALLOW_DEVICE_RECLAIM });
                }
            }
        }

        /// <summary>
        /// Checks for the alarm list, alarm resolution and the active-alarms widget.
        /// </summary>
        public static class Alarms
        {
            public static bool HasPermissionForAccessEquipmentListAlarms
            {
                get
                {
                    return CheckUserPermissions(Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.ACCESS_EQUIPMENT_LIST_ALARMS });
                }
            }

            public static bool HasPermissionForEquipmentDetailAlarmResolution
            {
                get
                {
                    return CheckUserPermissions(Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.EQUIPMENT_DETAIL_ALARM_RESOLUTION });
                }
            }

            /// <summary>
            /// Runs a callback only when the user holds ACCESS_WIDGET_ACTIVE_ALARMS; a shared
            /// instance is exposed through the static instance field.
            /// </summary>
            public class AlarmsWidget : Runnable<object>
            {
                public static AlarmsWidget instance = new AlarmsWidget();

                /// <summary>
                /// Template list that is never handed over directly: HasPermissions passes
                /// CheckUserPermissions a copy, because that method removes matched entries from
                /// the list it gets. Passing this field would empty it after the first successful
                /// check and make every later check pass for any non-null user.
                /// </summary>
                private readonly List<Permissions> required = new List<Permissions>()
            {
                Permissions.ACCESS_WIDGET_ACTIVE_ALARMS
            };

                public bool HasPermissions
                {
                    get { return CheckUserPermissions(Authenticator.Get().LoggedUser, new List<Permissions>(required)); }
                }

                /// <summary>
                /// Invokes the callback only when the permission check passes; otherwise it returns
                /// without calling it.
                /// </summary>
                public void Run(Callback o, object alarm)
                {
                    if (HasPermissions)
                    {
                        o.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Stock-level editing check, reached through PermitsEditStockLevel.
        /// </summary>
        public static class StockLevelPermissions
        {
            public static bool HasPermissionForEditStockLevel
            {
                get
                {
                    return CheckUserPermissions(Authenticator.Get().LoggedUser,
                        new List<Permissions>() { Permissions.EDIT_STOCK_LEVEL });
                }
            }
        }

        /// <summary>
        /// Matched by name: CheckUserPermissions compares each member's name, via Enum.GetName,
        /// with the entries of the user's permissions. Renaming a member changes which user
        /// permission string it matches, while reordering members has no effect.
        /// </summary>
        public enum Permissions
        {
            ACCESS_RADAR,
            ACCESS_ENTITY_EQUIPMENT,
            ACCESS_ENTITY_EQUIPMENT_DETAIL,
            ACCESS_ENTITY_WORK_ORDERS,
            EDIT_WORK_ORDER_DETAIL,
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
            EDIT_PRODUCT_CONFIGURATION,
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
            EDIT_LOCATION_DETAIL_SETTINGS,
            ASSOCIATE_DEVICE_WITH_EQUIPMENT,
            EDIT_STOCK_LEVEL,
            ACCESS_SERVICE_SUBSCRIPTION,
            EDIT_SERVICE_SUBSCRIPTION,
            CREATE_LOCATION,
            EDIT_EQUIPMENT_TELEMETRY_SETUP,
            ACCESS_EQUIPMENT_LOCK_STATUS,
            EDIT_EQUIPMENT_LOCK_STATUS
        }

        /// <summary>
        /// Returns true only when the user is non-null and every required name appears among
        /// user.permissions. It removes each required entry once some user permission matches it,
        /// then tests for an empty list, so the caller's list is changed and must not be reused.
        /// Example: required {A, B} and user {B, X, A}: B removes B, X matches nothing, A removes
        /// A, the count is 0, so the result is true. An empty required list gives true for any
        /// non-null user.
        /// </summary>
        internal static bool CheckUserPermissions(User user, List<Permissions> required)
        {
            // Without a logged-in user every check is denied.
            if (user == null)
            {
                return false;
            }

            // Calling Remove inside the inner foreach is allowed only because the break leaves
            // that loop at once; iterating further after Remove would throw
            // InvalidOperationException.
            foreach (var userPerm in user.permissions)
            {
                foreach (var requiredPerm in required)
                {
                    // Each user permission removes at most one required entry, so a required list
                    // with A twice needs A twice in user.permissions. With a single A, one entry
                    // is left and the result is false.
                    if (userPerm.Equals(Enum.GetName(typeof(Permissions), requiredPerm)))
                    {
                        required.Remove(requiredPerm);
                        break;
                    }
                }
            }

            return required.Count == 0;
        }
    }
}
