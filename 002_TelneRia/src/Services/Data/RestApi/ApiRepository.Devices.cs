using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Filters;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Devices

        public static Task<ApiResponse<TelemetryDevice>> GetDeviceByGuid(string guid) =>
            ApiService.Get<TelemetryDevice>(UriGenerator.GetDevice(guid));

        public static Task<ApiResponse<PagingList<TelemetryDevice>>> GetDevices(DevicesFilter filter) =>
            ApiService.Get<PagingList<TelemetryDevice>>(UriGenerator.GetDevicesUrl(filter));

        public static Task<ApiResponse<SimpleList<DeviceModel>>> GetDeviceModels() =>
            ApiService.Get<SimpleList<DeviceModel>>(UriGenerator.GetDeviceModels());

        /// <param name="date">when the change was made, as DateUtils.ToSendIso8601Zoned writes it</param>
        public static Task<ApiResponse<TelemetryDevice>> PatchDeviceData(string guid, string date, JsonPatch patch) =>
            ApiService.Patch<TelemetryDevice>(UriGenerator.GetDevice(guid, Uri.EscapeDataString(date)), patch);

        /// <summary>Installs the device on installation.equipmentGuid.</summary>
        public static Task<ApiResponse<TelemetryDeviceInstallation>> PutDeviceInstallation(string guid,
            TelemetryDeviceInstallationsCreation installation) =>
            ApiService.Put<TelemetryDeviceInstallation>(UriGenerator.GetDeviceInstallationsCurrent(guid), installation);

        /// <summary>Ends the device's current installation on an equipment.</summary>
        public static Task<ApiResponse<object>> UninstallDevice(string guid, string installationGuid) =>
            ApiService.Delete<object>(UriGenerator.UninstallDevice(guid, installationGuid));

        /// <summary>The tests the device ran during its current installation.</summary>
        public static Task<ApiResponse<DeviceTestsData>> GetDeviceTests(string guid, DeviceTest.DeviceTestType type) =>
            ApiService.Get<DeviceTestsData>(UriGenerator.GetDeviceTests(guid, type));

        /// <summary>Stores a log read from the device, with the device's signature of it ("TYPE base64").</summary>
        public static Task<ApiResponse<object>> PostDeviceLog(string guid, byte[] log, string signature, DateTime downloadDate)
        {
            var content = new MultipartFormDataContent
            {
                { new ByteArrayContent(log), "file", "device.log" },
                { new StringContent(signature ?? ""), "signature" },
                { new StringContent(Helpers.DateUtils.ToSendIso8601Zoned(downloadDate)), "date" }
            };
            return ApiContentService.Send<object>(HttpMethod.Post, UriGenerator.GetDeviceLog(guid), content);
        }

        #endregion

        #region Configuration

        /// <summary>What each input of the device measures; 404 (isNotFound) while it has none.</summary>
        public static Task<ApiResponse<Configuration>> GetDeviceConfiguration(string guid) =>
            ApiService.Get<Configuration>(UriGenerator.GetDeviceConfiguration(guid));

        /// <summary>What the device's model can be configured with: inputs, acquisitions, alarms.</summary>
        public static Task<ApiResponse<ConfigurationBackbone>> GetDeviceConfigurationBackbone(string guid) =>
            ApiService.Get<ConfigurationBackbone>(UriGenerator.GetDeviceConfigurationBackbone(guid));

        /// <summary>The diagnostics of a device configured the old way (not configurable models).</summary>
        public static Task<ApiResponse<SimpleList<DiagnosticConfiguration>>> GetDeviceConfigurationOld(string guid) =>
            ApiService.Get<SimpleList<DiagnosticConfiguration>>(UriGenerator.GetDeviceConfigurationOld(guid));

        /// <summary>Changes the alarms of one input; setViaBle: the phone has already written them to the device.</summary>
        public static Task<ApiResponse<DataConfiguration>> UpdateAlarmConfiguration(string guid, string sourceGuid,
            JsonPatch patch, bool setViaBle) =>
            ApiService.Patch<DataConfiguration>(UriGenerator.GetDevicesConfigurationUrl(guid, sourceGuid, setViaBle), patch);

        internal static Task<ApiResponse<SimpleList<AlarmTypeEntry>>> GetDeviceAlarmTypes(string guid) =>
            ApiService.Get<SimpleList<AlarmTypeEntry>>(UriGenerator.GetDeviceAlarmTypes(guid));

        #endregion

        #region Firmware and files for the device

        /// <summary>The newest firmware of appname's type, and whether a device running version should take it.</summary>
        public static Task<ApiResponse<LatestFirmware>> GetLatestFirmwareVersion(string guid, string appname, int version) =>
            ApiService.Get<LatestFirmware>(UriGenerator.GetDeviceLatestFirmware(guid, appname, version));

        /// <summary>The firmware image, signed for the device: headers.xSignature.</summary>
        public static Task<ApiResponse<byte[]>> GetFirmwareMedia(string firmwareGuid, string deviceGuid, HeadersReader headers) =>
            ApiContentService.GetBytes(UriGenerator.GetFirmwareMedia(firmwareGuid, deviceGuid), headers);

        public static Task<ApiResponse<SimpleList<ThermostatModel>>> GetThermostatModels(bool onlyConfigurable) =>
            ApiService.Get<SimpleList<ThermostatModel>>(UriGenerator.GetThermostatModels(onlyConfigurable));

        /// <summary>The configuration file of the thermostat model, signed: headers.xSignature.</summary>
        public static Task<ApiResponse<byte[]>> GetThermostatConfigMedia(string deviceGuid, string thermostatGuid,
            HeadersReader headers) =>
            ApiContentService.GetBytes(UriGenerator.GetThermostatConfigMedia(deviceGuid, thermostatGuid), headers);

        #endregion
    }
}
