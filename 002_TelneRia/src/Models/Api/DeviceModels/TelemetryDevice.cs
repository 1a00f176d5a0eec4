/*
 * Wraps a device's core record, its equipment installations and its location, and derives display
 * text and flags from them. Most members read DeviceInstallations, so the list must be non-null,
 * and several index its first entry. Distance members need GeolocationHelper to report a real
 * position; ownership compares against the logged-in user's company through Authenticator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class TelemetryDevice
    {
        public TelemetryDevice(
            TelemetryDeviceCore core,
            List<TelemetryDeviceInstallation> deviceInstallations,
            LocationCore location)
        {
            Core = core;
            DeviceInstallations = deviceInstallations;
            Location = location;
        }

        [DataMember]
        public TelemetryDeviceCore Core { get; set; }

        [DataMember]
        public List<TelemetryDeviceInstallation> DeviceInstallations { get; set; }

        [DataMember]
        public LocationCore Location { get; set; }

        /// <summary>
        /// Needs Core set; inserts dataOwnerName into the translated template.
        /// </summary>
        public string BelongsTo => string.Format(TranslationHelper.Translate("generic_device_belong_to"), Core.dataOwnerName);

        public string InstalledIn
        {
            get
            {
                // No installations, or exactly one installation whose equipment model is dummy,
                // shows the unassociated text; with two or more installations the names are listed
                // even if all are dummy.
                if (DeviceInstallations.Count == 0 ||
                    (DeviceInstallations.Count == 1 && ConnectedToOnlyDummyEquipments))
                {
                    return TranslationHelper.Translate("generic_device_unassociated");
                }

                string installedIn = string.Empty;
                foreach (var deviceInstallation in DeviceInstallations)
                {
                    installedIn += deviceInstallation.equipment.BaseDisplayName + ", ";
                }

                // Drops the trailing separator: names A and B build "A, B, " and return "A, B".
                return installedIn.Substring(0, installedIn.Length - 2);
            }
        }

        public string GetEquipmentDiscoverySubtitle => DeviceInstallations.Count == 0 
            ? string.Empty 
            : DeviceInstallations[0].equipment.GetEquipmentDiscoverySubtitle;

        public string GetEquipmentDiscoveryTitle => DeviceInstallations.Count > 0 && DeviceInstallations[0].equipment != null 
            ? DeviceInstallations[0].equipment.GetEquipmentDiscoveryTitle 
            : string.Empty;

        /// <summary>
        /// Indexes the first installation directly, so it needs at least one entry with non-null
        /// equipment.
        /// </summary>
        public bool IsVisibleSubtitle => DeviceInstallations[0].equipment.IsVisibleSubtitle;

        public string InstalledInSourceIcon => "ic_equipment_void_multi";

        public string HaversineDistance
        {
            get
            {
                if (Location?.geoPosition != null && GeolocationHelper.IsMyPositionReal())
                {
                    // The cast truncates, so 0.8 becomes 0 and shows the near-you text, while 3.9
                    // becomes 3 followed by the unit text; the miles flag comes from IsMilesOn.
                    int haversineDistance = (int) GeolocationHelper.HaversineDistance(Location.geoPosition.ToLocation(),
                        GeolocationHelper.MyPosition, AppSettingsHelper.IsMilesOn);
                    return haversineDistance == 0
                        ? TranslationHelper.Translate("generic_near_you")
                        : $"{haversineDistance} {AppSettingsHelper.DistanceUnitOfMeasureText}";
                }

                return "";
            }
        }

        public bool IsWrongPosition
        {
            get
            {
                if (Location == null || Location.geoPosition == null || !GeolocationHelper.IsMyPositionReal())
                {
                    return false;
                }

                // The miles flag is passed as false, so the result ignores the user's unit
                // setting; a truncated distance of one whole unit or more counts as wrong.
                int distance = (int) GeolocationHelper.HaversineDistance(Location.geoPosition.ToLocation(),
                    GeolocationHelper.MyPosition, false);
                return distance > 0;
            }
        }

        public bool ConnectedToOnlyDummyEquipments
        {
            get
            {
                // Stops at the first non-dummy model; an empty list returns true.
                foreach (var deviceInstallation in DeviceInstallations)
                {
                    if (!deviceInstallation.equipment.model.dummy)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool BelongsToAnotherUser
        {
            get
            {
                // Case-sensitive comparison of the owner GUID with the logged user's company GUID;
                // needs Core.dataOwnerGuid non-null and a logged user.
                return !Core.dataOwnerGuid.Equals(Authenticator.Get().LoggedUser.company.guid);
            }
        }

        public bool IsCoreDetailNotPresent => DeviceInstallations.Count == 0;

        public bool IsCoreDetailPresent => !IsCoreDetailNotPresent;

        public bool HasPermissionForAssociationTelemetryDevice => PermissionsService.Devices.HasPermissionForAssociation;

        public bool HasNotPermissionForAssociationTelemetryDevice => !HasPermissionForAssociationTelemetryDevice;

        internal bool IsInstalled() => DeviceInstallations != null && DeviceInstallations.Count > 0;

        /// <summary>
        /// True only for exactly one installation on a dummy model; a dummy among several
        /// installations does not count.
        /// </summary>
        internal bool IsInstalledInDummy() => IsInstalled() && DeviceInstallations.Count == 1 && DeviceInstallations[0].equipment.model.dummy;
    }
}
