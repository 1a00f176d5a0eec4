/*
 * Holds a telemetry device's core record as serialized data and derives status helpers from it:
 * control-firmware checks on the cfStatus text, a status colour and translated label from
 * telemetryStatus, and Bluetooth-gated capability checks. SetWait is the only member that changes
 * state, overwriting cfStatus locally.
 */
using System.Runtime.Serialization;
using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class TelemetryDeviceCore
    {
        [DataMember]
        public bool logEnabled { get; set; }
        
        [DataMember]
        public string cfStatus { get; set; }
        
        [DataMember]
        public string code { get; set; }
        
        [DataMember]
        public string dataOwnerGuid { get; set; }
        
        [DataMember]
        public string dataOwnerName { get; set; }
        
        [DataMember]
        public TelemetryDeviceFirmware firmware { get; set; }
        
        [DataMember]
        public string guid { get; set; }
        
        [DataMember]
        public int idDevice { get; set; }
        
        [DataMember]
        public TelemetryDeviceModel model { get; set; }
        
        [DataMember]
        public int targetTestLevel { get; set; }

        [DataMember]
        public bool hasBluetooth { get; set; }

        [DataMember]
        public bool transferable { get; set; }

        /// <summary>
        /// Explicit names keep the lowercase keys while the properties use PascalCase.
        /// </summary>
        [DataMember(Name = "supportingTests")]
        public bool SupportingTests { get; set; }
        
        [DataMember(Name = "supportingCalibration")]
        public bool SupportingCalibration { get; set; }

        [DataMember]
        public TelemetryStatus telemetryStatus { get; set; }

        /// <summary>
        /// Sets every data member except SupportingCalibration, which stays false until set
        /// separately.
        /// </summary>
        public TelemetryDeviceCore(bool logEnabled,
            string cfStatus,
            string code,
            string dataOwnerGuid,
            string dataOwnerName,
            TelemetryDeviceFirmware firmware,
            string guid,
            int idDevice,
            TelemetryDeviceModel model,
            int targetTestLevel,
            bool hasBluetooth,
            bool transferable,
            bool supportingTests,
            TelemetryStatus telemetryStatus)
        {
            this.logEnabled = logEnabled;
            this.cfStatus = cfStatus;
            this.code = code;
            this.dataOwnerGuid = dataOwnerGuid;
            this.dataOwnerName = dataOwnerName;
            this.firmware = firmware;
            this.guid = guid;
            this.idDevice = idDevice;
            this.model = model;
            this.targetTestLevel = targetTestLevel;
            this.hasBluetooth = hasBluetooth;
            this.transferable = transferable;
            this.SupportingTests = supportingTests;
            this.telemetryStatus = telemetryStatus;
        }

        /// <summary>
        /// Leaves all members at their defaults, so telemetryStatus starts as ACTIVATED (value 0)
        /// and every reference member is null.
        /// </summary>
        public TelemetryDeviceCore() {}

        public enum TelemetryStatus
        {
            ACTIVATED = 0,
            DISABLED,
            SUSPENDED
        }

        /// <summary>
        /// Short-circuits on hasBluetooth, so model is only read, and must then be non-null, when
        /// Bluetooth is present.
        /// </summary>
        internal bool HasThermostat() => hasBluetooth && (model.IsOcto || model.IsSc4Modbus);

        /// <summary>
        /// Exact, case-sensitive match: "KO" is true, while "ko" or null is false.
        /// </summary>
        public bool IsControlFirmwareStatusKO => cfStatus != null && cfStatus.Equals("KO");

        public bool IsControlFirmwareStatusForce => cfStatus != null && cfStatus.Equals("FORCE");

        /// <summary>
        /// After this, both the KO and FORCE checks read false until cfStatus is set again.
        /// </summary>
        internal void SetWait() { cfStatus = "WAIT"; }

        /// <summary>
        /// Needs both Bluetooth and an ACTIVATED status; SUSPENDED or DISABLED devices report no
        /// live status.
        /// </summary>
        internal bool HasLiveNetworkStatus() => hasBluetooth && telemetryStatus == TelemetryStatus.ACTIVATED;

        public Color TelemetryStatusColor
        {
            get
            {
                // DISABLED maps to red and SUSPENDED to yellow; ACTIVATED, and any other numeric
                // value cast into the enum, falls through to green.
                if (telemetryStatus == TelemetryStatus.DISABLED)
                {
                    return Color.Red;
                }

                if (telemetryStatus == TelemetryStatus.SUSPENDED)
                {
                    return Color.Yellow;
                }

                return Color.Green;
            }
        }

        public string TelemetryStatusText
        {
            get
            {
                // Same mapping as the colour: anything not DISABLED or SUSPENDED gets the active
                // label.
                if (telemetryStatus == TelemetryStatus.DISABLED)
                {
                    return TranslationHelper.Translate("service_status_disabled");
                }
                if (telemetryStatus == TelemetryStatus.SUSPENDED)
                {
                    return TranslationHelper.Translate("service_status_suspended");
                }
                return TranslationHelper.Translate("service_status_active");
            }
        }
    }
}
