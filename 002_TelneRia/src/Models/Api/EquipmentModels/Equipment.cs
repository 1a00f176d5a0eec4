/*
 * Wraps one piece of equipment as the API returns it: core data, its current installation at a
 * plant and an optional telemetry device installation, each a serialized data member. The other
 * properties are computed for display and are not data members. Every one of them reads core, and
 * HaversineDistance also reads equipmentInstallation.plant, so those must be set before the
 * getters run. The title, subtitle and subtitle-visibility logic repeats the same-named members of
 * EquipmentCore.
 */
using System;
using System.Runtime.Serialization;
using Telneria.Helpers;
using Telneria.Models.Api.DeviceModels;

namespace Telneria.Models.Api.EquipmentModels
{
    [DataContract]
    public class Equipment
    {
        /// <summary>
        /// Stores the three parts as given, without checks; telemetryDeviceInstallation may be
        /// null, which HasTelemetryDevice then reports as no device.
        /// </summary>
        public Equipment(EquipmentCore core, EquipmentInstallation equipmentInstallation, TelemetryDeviceInstallation telemetryDeviceInstallation)
        {
            this.core = core;
            this.equipmentInstallation = equipmentInstallation;
            this.telemetryDeviceInstallation = telemetryDeviceInstallation;
        }

        /// <summary>
        /// Leaves all three parts null, so core must be assigned before any computed property is
        /// read.
        /// </summary>
        public Equipment()
        {
        }

        [DataMember]
        public EquipmentCore core { get; set; }

        [DataMember]
        public EquipmentInstallation equipmentInstallation { get; set; }

        [DataMember]
        public TelemetryDeviceInstallation telemetryDeviceInstallation { get; set; }

        public string BelongsTo {
            // The owner name appears only where the translated text has a {0} placeholder; a text
            // without one is returned unchanged.
            get => string.Format(TranslationHelper.Translate("generic_equipment_belong_to"), this.core.dataOwnerName);
        }

        public bool BelongsToAnotherUser {
            // String.Equals(object) is ordinal and case-sensitive, so GUIDs differing only in
            // letter case count as different owners; a null dataOwnerGuid throws here.
            get => !this.core.dataOwnerGuid.Equals(Telneria.Services.Data.RestApi.network.Authenticator.Get().LoggedUser.company.guid);
        }

        public String HaversineDistance
        {
            get
            {
                // Without a real device position no distance is shown, only the empty string.
                if (!GeolocationHelper.IsMyPositionReal())
                    return "";

                // The distance is truncated to an int, not rounded, so 12.9 becomes "12" followed
                // by a space and the unit text; IsMilesOn picks the unit for the calculation, and
                // the label comes from the same settings helper.
                return ((int)GeolocationHelper.HaversineDistance(equipmentInstallation.plant.location.geoPosition.ToLocation(), GeolocationHelper.MyPosition, AppSettingsHelper.IsMilesOn)).ToString() + " " + AppSettingsHelper.DistanceUnitOfMeasureText;
            }
        }

        public String GetEquipmentDiscoveryTitle {
            get => core.GetNameOrCodeUnknownFilter();
        }

        public bool IsVisibleSubtitle
        {
            // The null or empty name check runs first, so an unnamed equipment never touches
            // core.model here.
            get => !String.IsNullOrEmpty(core.name) && !core.model.isOtherCategory();
        }

        public String GetEquipmentDiscoverySubtitle
        {
            get
            {
                // Models flagged dummy get an empty subtitle; all others show the model type.
                if (core.model.dummy)
                {
                    return "";
                }
                else
                {
                    return core.model.type;
                }
            }
        }

        internal bool HasTelemetryDevice()
        {
            return telemetryDeviceInstallation != null;
        }

        internal TelemetryDeviceCore GetTelemetryDeviceCore()
        {
            // Returns null instead of throwing when there is no telemetry installation, so callers
            // must check the result.
            if (HasTelemetryDevice())
            {
                return telemetryDeviceInstallation.device;
            }
            else
            {
                return null;
            }
        }
    }
}
