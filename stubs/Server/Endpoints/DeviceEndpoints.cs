// Stand-in for the app's back-end: telemetry devices (v7/devices/...): their installations,
// configuration, tests, firmware, logs, thermostats, reclaim and plans.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class DeviceEndpoints
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            // code: part of the device code; installed: true/false.
            app.MapGet(Paths.DEVICES, (HttpContext context) =>
            {
                var q = context.Request;
                var owners = Access.Owners(store, context);
                var code = Api.Query(q, "code")?.ToLowerInvariant();
                var installed = Api.Bool(q, "installed");
                var devices = store.Where(Store.Devices, d => owners(Store.Str(d, "dataOwnerGuid"))
                    && (code == null || Store.Str(d, "code")?.ToLowerInvariant().Contains(code) == true)
                    && (installed == null || installed == (Views.Current(store, Store.DeviceInstallations, "device", Store.Key(d)) != null)));
                return Api.Page(q, devices.Select(d => (JsonNode)Views.TelemetryDevice(store, Store.Key(d))).ToList());
            });

            app.MapGet(Paths.DEVICE_MODELS, () => Api.List(store.All(Store.DeviceModels).Select(Store.Public)));

            app.MapGet(Paths.DEVICE_GUID, (string guid) =>
                store.Find(Store.Devices, guid) == null ? Api.NotFound("Device") : Api.Json(Views.TelemetryDevice(store, guid)));

            // What the phone changed on the device: "/core/cfStatus", "/core/firmware/guid".
            app.MapPatch(Paths.DEVICE_GUID, async (string guid, HttpRequest request) =>
            {
                var record = store.Find(Store.Devices, guid);
                if (record == null)
                    return Api.NotFound("Device");
                record["firmware"] = new JsonObject { ["guid"] = Store.Str(record, "firmware") };
                var view = new JsonObject { ["core"] = record };
                JsonPatch.Apply(view, await Api.Body(request));
                var firmware = Store.Str(record["firmware"] as JsonObject, "guid");
                if (store.Find(Store.Firmwares, firmware) == null)
                    return Api.BadRequest("Unknown firmware: " + firmware);
                record["firmware"] = firmware;
                store.Update(Store.Devices, guid, d => { d["cfStatus"] = record["cfStatus"]?.DeepClone(); d["firmware"] = firmware; });
                return Api.Json(Views.TelemetryDevice(store, guid));
            });

            // Installs the device on the equipment (forceReplacement: in place of its device), ending
            // the device's installation elsewhere; the board's installation test then counts as passed.
            app.MapPut(Paths.DEVICES_INSTALLATIONS_CURRENT, async (string guid, HttpRequest request) =>
            {
                var body = (await Api.Body(request))?.AsObject();
                var equipment = Store.Str(body, "equipmentGuid");
                if (store.Find(Store.Devices, guid) == null || store.Find(Store.Equipment, equipment) == null)
                    return Api.NotFound(store.Find(Store.Devices, guid) == null ? "Device" : "Equipment");
                var date = Store.Str(body, "installationDate") ?? Api.Iso(DateTimeOffset.Now);
                if (Views.Current(store, Store.DeviceInstallations, "equipment", equipment) is { } other && Store.Str(other, "device") != guid)
                {
                    if (body["forceReplacement"]?.GetValue<bool>() != true)
                        return Api.Error(StatusCodes.Status409Conflict, "equipment_has_device", "The equipment has another device");
                    store.Update(Store.DeviceInstallations, Store.Key(other), i => i["removalDate"] = date);
                }
                if (Views.Current(store, Store.DeviceInstallations, "device", guid) is { } own && Store.Str(own, "equipment") != equipment)
                    store.Update(Store.DeviceInstallations, Store.Key(own), i => i["removalDate"] = date);
                var installation = store.FindBy(Store.DeviceInstallations, i => Store.Str(i, "device") == guid && Store.Str(i, "equipment") == equipment && Store.Str(i, "removalDate") == null)
                    ?? store.Add(Store.DeviceInstallations, new JsonObject { ["device"] = guid, ["equipment"] = equipment, ["installationDate"] = date, ["removalDate"] = null });
                var core = Views.EquipmentCore(store, equipment);
                store.Add(Store.DeviceTests, new JsonObject
                {
                    ["deviceGuid"] = guid, ["componentGuid"] = equipment, ["componentDummy"] = core?["model"]?["dummy"]?.GetValue<bool>() == true,
                    ["componentCode"] = Store.Str(core?["customerCode"] as JsonObject, "code") ?? Store.Str(core?["manufacturerCode"] as JsonObject, "code"),
                    ["testType"] = "INSTALLATION_TEST", ["passed"] = true, ["executionDate"] = Api.Iso(DateTimeOffset.Now),
                    ["executionDateFormatted"] = DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm"), ["diagnostics"] = new JsonArray()
                });
                return Api.Json(Views.DeviceInstallation(store, installation));
            });

            app.MapDelete(Paths.DEVICES_INSTALLATIONS_CURRENT_INSTALLATIONS_GUID, (string guid, string installationGuid) =>
            {
                var installation = store.Find(Store.DeviceInstallations, installationGuid);
                if (installation == null || Store.Str(installation, "device") != guid || Store.Str(installation, "removalDate") != null)
                    return Api.NotFound("Current installation");
                store.Update(Store.DeviceInstallations, installationGuid, i => i["removalDate"] = Api.Iso(DateTimeOffset.Now));
                return Api.Ok();
            });

            // type: TEST_READINGS, FLOWMETER_TESTS, INSTALLATION_TEST; duringCurrentInstallation.
            app.MapGet(Paths.DEVICE_TESTS, (string guid, HttpRequest request) =>
            {
                var type = Api.Query(request, "type");
                var since = Api.Bool(request, "duringCurrentInstallation") == false ? null
                    : store.Where(Store.DeviceInstallations, i => Store.Str(i, "device") == guid && Store.Str(i, "removalDate") == null)
                        .Select(i => Api.Date(Store.Str(i, "installationDate"))).Min();
                var tests = store.Where(Store.DeviceTests, t => Store.Str(t, "deviceGuid") == guid && (type == null || Store.Str(t, "testType") == type)
                                                             && (since == null || Api.Date(Store.Str(t, "executionDate")) >= since));
                return Api.List(tests.OrderByDescending(t => Store.Str(t, "executionDate")).Select(Store.Public));
            });

            app.MapGet(Paths.DEVICES_CONFIGURATION, (string guid) =>
                store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == guid) is { } c
                    ? Api.Json(Views.WithDiagnosticTypes(store, Store.Public(c)))
                    : Api.NotFound("Configuration"));

            app.MapGet(Paths.DEVICES_CONFIGURATION_BACKBONE, (string guid) =>
                store.FindBy(Store.Backbones, b => Store.Str(b, "deviceModelGuid") == Store.Str(store.Find(Store.Devices, guid), "model")) is { } b
                    ? Api.Json(Views.WithDiagnosticTypes(store, Store.Public(b)))
                    : Api.NotFound("Configuration backbone"));

            app.MapGet(Paths.DEVICES_CONFIGURATION_OLD, (string guid) =>
                Api.Json(Views.WithDiagnosticTypes(store, new JsonObject
                {
                    ["list"] = store.FindBy(Store.OldConfigurations, c => Store.Str(c, "deviceGuid") == guid)?["list"]?.DeepClone() ?? new JsonArray()
                })));

            // The alarms of one input: "/alarms/active/-" adds an alarm type, "/alarms/active/<type>"
            // removes it, "/alarms/params/<MEANING>" sets a parameter. setViaBLE: the phone wrote
            // the device already (else the device takes it at its next call: updatingFrom).
            app.MapPatch(Paths.DEVICES_CONFIGURATION_SOURCEGUID, async (string guid, string sourceGuid, HttpRequest request) =>
            {
                var operations = (await Api.Body(request))?.AsArray() ?? new JsonArray();
                var configuration = store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == guid);
                var entry = configuration?["dataConfiguration"]?.AsArray().FirstOrDefault(d => Store.Str(d["dataSource"] as JsonObject, "guid") == sourceGuid)?.AsObject();
                if (entry == null)
                    return Api.NotFound("Configuration of the input");
                var backbone = store.FindBy(Store.Backbones, b => Store.Str(b, "deviceModelGuid") == Store.Str(store.Find(Store.Devices, guid), "model"));
                var configurable = backbone?["configurableAlarms"]?.AsArray().FirstOrDefault(a => Store.Str(a.AsObject(), "dataSource") == sourceGuid);
                var now = Api.Iso(DateTimeOffset.Now);
                var viaBle = Api.Bool(request, "setViaBLE") == true;
                var active = entry["alarms"]["active"].AsArray();
                var parameters = entry["alarms"]["params"].AsArray();
                foreach (var op in operations)
                {
                    var path = ((string)op["path"]).Split('/', StringSplitOptions.RemoveEmptyEntries);
                    if (path.Length != 3 || path[0] != "alarms")
                        return Api.BadRequest("Unknown path " + op["path"]);
                    if (path[1] == "active" && (string)op["op"] == "remove")
                        foreach (var a in active.Where(a => Store.Str(a.AsObject(), "alarmType") == path[2]).ToList())
                            active.Remove(a);
                    else if (path[1] == "active")
                    {
                        var type = (string)op["value"];
                        var alarm = configurable?["alarms"]?.AsArray().FirstOrDefault(a => Store.Str(a.AsObject(), "alarmSourceType") == type);
                        active.Add(new JsonObject { ["alarmType"] = Store.Str(alarm?.AsObject(), "alarmTargetType") ?? type, ["bleCode"] = Store.Str(alarm?.AsObject(), "bleCode") });
                    }
                    else
                    {
                        var param = parameters.FirstOrDefault(p => Store.Str(p.AsObject(), "meaning") == path[2])?.AsObject();
                        if (param == null)
                        {
                            var definition = configurable?["parameters"]?.AsArray().FirstOrDefault(p => Store.Str(p.AsObject(), "meaning") == path[2]);
                            param = new JsonObject
                            {
                                ["description"] = definition?["description"]?.DeepClone(), ["meaning"] = path[2], ["unitOfMeasure"] = definition?["unitOfMeasure"]?.DeepClone(),
                                ["bleCode"] = definition?["bleCode"]?.DeepClone() ?? 0, ["bleUnitOfMeasure"] = definition?["bleUnitOfMeasure"]?.DeepClone(), ["bleType"] = definition?["bleType"]?.DeepClone()
                            };
                            parameters.Add(param);
                        }
                        param["value"] = op["value"]?.DeepClone() ?? 0;
                        param["validFrom"] = viaBle ? now : null;
                        param["updatingFrom"] = viaBle ? null : now;
                    }
                }
                store.Replace(Store.Configurations, c => Store.Str(c, "deviceGuid") == guid, configuration);
                return Api.Json(Views.WithDiagnosticTypes(store, Store.Public(entry)));
            });

            // NewConfiguration of one input (sourceGuid, acquisitionGuid, targetEquipmentGuid,
            // diagnosticTypeGuid or diagnosticTypeCustomName): what the input measures and on which
            // equipment, which then counts that diagnostic and has the device installed.
            app.MapPut(Paths.DEVICES_CONFIGURATION_SOURCEGUID, async (string guid, string sourceGuid, HttpRequest request) =>
            {
                var body = (await Api.Body(request))?.AsObject() ?? new JsonObject();
                var device = store.Find(Store.Devices, guid);
                var backbone = store.FindBy(Store.Backbones, b => Store.Str(b, "deviceModelGuid") == Store.Str(device, "model"));
                var source = backbone?["dataSources"]?.AsArray().FirstOrDefault(s => Store.Str(s.AsObject(), "guid") == sourceGuid)?.AsObject();
                var equipment = Store.Str(body, "targetEquipmentGuid");
                if (source == null || store.Find(Store.Equipment, equipment) == null)
                    return Api.NotFound(source == null ? "Input of the device" : "Equipment");
                var acquisition = backbone["dataAcquisitions"]?.AsArray()
                    .FirstOrDefault(a => Store.Str(a.AsObject(), "guid") == (Store.Str(body, "acquisitionGuid") ?? Store.Str(source, "defaultDataAcquisitionGuid")));
                var diagnostic = Store.Str(body, "diagnosticTypeGuid") is { } type
                    ? (JsonNode)type
                    : new JsonObject { ["guid"] = Guid.NewGuid().ToString(), ["name"] = Store.Str(body, "diagnosticTypeCustomName") };
                var configuration = store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == guid)
                                    ?? new JsonObject { ["deviceGuid"] = guid, ["code"] = 200, ["from"] = "SERVER", ["dataConfiguration"] = new JsonArray() };
                var entries = configuration["dataConfiguration"].AsArray();
                var entry = entries.FirstOrDefault(d => Store.Str(d["dataSource"] as JsonObject, "guid") == sourceGuid)?.AsObject();
                if (entry == null)
                    entries.Add(entry = new JsonObject { ["alarms"] = new JsonObject { ["active"] = new JsonArray(), ["params"] = new JsonArray() } });
                entry["bleDiagnosticPosition"] = (int)source["position"] - 1;
                entry["bleDiagnosticType"] = diagnostic.DeepClone();
                entry["dataAcquisitions"] = acquisition?.DeepClone();
                entry["dataSource"] = source.DeepClone();
                entry["diagnosticType"] = diagnostic.DeepClone();
                entry["targetEquipmentGuid"] = equipment;
                store.Replace(Store.Configurations, c => Store.Str(c, "deviceGuid") == guid, configuration);
                if (Store.Str(body, "diagnosticTypeGuid") is { } measured)
                    store.Update(Store.Equipment, equipment, e =>
                    {
                        var types = e["_diagnosticTypes"] as JsonArray ?? (JsonArray)(e["_diagnosticTypes"] = new JsonArray());
                        if (types.All(t => (string)t != measured))
                            types.Add(measured);
                    });
                if (store.FindBy(Store.DeviceInstallations, i => Store.Str(i, "device") == guid && Store.Str(i, "equipment") == equipment && Store.Str(i, "removalDate") == null) == null)
                    store.Add(Store.DeviceInstallations, new JsonObject { ["device"] = guid, ["equipment"] = equipment, ["installationDate"] = Api.Iso(DateTimeOffset.Now), ["removalDate"] = null });
                return Api.Json(Views.WithDiagnosticTypes(store, Store.Public(entry)));
            });

            // Disconnects the input; an equipment no input measures any more loses the device.
            app.MapDelete(Paths.DEVICES_CONFIGURATION_SOURCEGUID, (string guid, string sourceGuid) =>
            {
                var configuration = store.FindBy(Store.Configurations, c => Store.Str(c, "deviceGuid") == guid);
                var entries = configuration?["dataConfiguration"]?.AsArray();
                var entry = entries?.FirstOrDefault(d => Store.Str(d["dataSource"] as JsonObject, "guid") == sourceGuid);
                if (entry == null)
                    return Api.NotFound("Configuration of the input");
                var equipment = Store.Str(entry.AsObject(), "targetEquipmentGuid");
                entries.Remove(entry);
                store.Replace(Store.Configurations, c => Store.Str(c, "deviceGuid") == guid, configuration);
                if (entries.All(d => Store.Str(d.AsObject(), "targetEquipmentGuid") != equipment))
                    foreach (var i in store.Where(Store.DeviceInstallations, i => Store.Str(i, "device") == guid && Store.Str(i, "equipment") == equipment && Store.Str(i, "removalDate") == null))
                        store.Update(Store.DeviceInstallations, Store.Key(i), r => r["removalDate"] = Api.Iso(DateTimeOffset.Now));
                return Api.Ok();
            });

            // The alarms the device can raise: its model's configurable alarms, or the list kept for the model.
            app.MapGet(Paths.DEVICES_ALARM_TYPES, (string guid) =>
            {
                var model = Store.Str(store.Find(Store.Devices, guid), "model");
                if (model == null)
                    return Api.NotFound("Device");
                var kept = store.FindBy(Store.DeviceAlarmTypes, t => Store.Str(t, "deviceModelGuid") == model)?["list"]?.AsArray();
                var backbone = store.FindBy(Store.Backbones, b => Store.Str(b, "deviceModelGuid") == model);
                var entries = kept?.Select(e => e.DeepClone()) ?? (backbone?["configurableAlarms"]?.AsArray() ?? new JsonArray())
                    .SelectMany(c => c["alarms"].AsArray()).Select(a => (JsonNode)new JsonObject
                    {
                        ["alarmCode"] = a["bleCode"]?.DeepClone(), ["manufacturerCode"] = "TEL",
                        ["source"] = a["alarmSourceType"]?.DeepClone(), ["target"] = a["alarmTargetType"]?.DeepClone()
                    });
                return Api.List(entries.GroupBy(e => (string)e["alarmCode"]).Select(g => g.First()));
            });

            // The newest firmware of the appname's type; shouldUpdate when it is newer than version
            // (or the device is told to take it: cfStatus FORCE).
            app.MapGet(Paths.DEVICE_LATEST_FIRMWARE, (string guid, HttpRequest request) =>
            {
                var device = store.Find(Store.Devices, guid);
                if (device == null)
                    return Api.NotFound("Device");
                var appname = Api.Query(request, "appname") ?? Store.Str(store.Find(Store.Firmwares, Store.Str(device, "firmware")), "typeAppname");
                var latest = store.Where(Store.Firmwares, f => Store.Str(f, "typeAppname") == appname).OrderByDescending(f => (int)f["build"]).FirstOrDefault();
                if (latest == null)
                    return Api.NotFound("Firmware of type " + appname);
                var version = Api.Int(request, "version");
                return Api.Json(new JsonObject
                {
                    ["shouldUpdate"] = (version == null || (int)latest["build"] > version) || Store.Str(device, "cfStatus") == "FORCE",
                    ["latest"] = Store.Public(latest)
                });
            });

            // A log read from the device: multipart "file", "signature", "date".
            app.MapPost(Paths.DEVICE_LOG, async (string guid, HttpRequest request) =>
            {
                if (store.Find(Store.Devices, guid) == null)
                    return Api.NotFound("Device");
                if (!request.HasFormContentType)
                    return Api.BadRequest("A multipart log is expected");
                var form = await request.ReadFormAsync();
                var file = form.Files["file"];
                if (file == null)
                    return Api.BadRequest("No file");
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                var log = store.Add(Store.DeviceLogs, new JsonObject
                {
                    ["deviceGuid"] = guid, ["size"] = bytes.Length, ["signature"] = form["signature"].ToString(),
                    ["date"] = form["date"].ToString(), ["_data"] = Convert.ToBase64String(bytes.ToArray())
                });
                return Api.Json(Store.Public(log));
            });

            app.MapGet(Paths.DEVICES_THERMOSTAT_MODELS, (HttpRequest request) =>
                Api.List(store.Where(Store.ThermostatModels, t => Api.Bool(request, "findOnlyConfigurableThermostat") != true || t["configurable"]?.GetValue<bool>() == true)
                    .Select(Store.Public)));

            // The thermostat's configuration file for the device, signed ("THERMOSTAT <manufacturer> <model>").
            app.MapGet(Paths.THERMOSTAT_CONFIG_MEDIA, (string guid, string thermostatGuid, HttpResponse response) =>
            {
                var thermostat = store.Find(Store.ThermostatModels, thermostatGuid);
                if (store.Find(Store.Devices, guid) == null || thermostat == null)
                    return Api.NotFound(thermostat == null ? "Thermostat model" : "Device");
                var file = Signer.File($"THERMOSTAT {thermostat["manufacturerCode"]} {thermostat["manufacturerModelCode"]}", 2048);
                response.Headers[Signer.HEADER] = Signer.Sign(file);
                return Results.Bytes(file, "application/octet-stream");
            });

            // A device of the user's company, or one it takes with the device's code and PIN.
            app.MapPost(Paths.DEVICES_RECLAIM, async (HttpContext context) =>
            {
                var body = (await Api.Body(context.Request))?.AsObject();
                var code = Store.Str(body, "deviceCode")?.Trim();
                var device = store.FindBy(Store.Devices, d => string.Equals(Store.Str(d, "code"), code, StringComparison.OrdinalIgnoreCase) || d["idDevice"]?.ToString() == code);
                if (device == null)
                    return Api.Error(StatusCodes.Status403Forbidden, "access_restricted", "No such device");
                if (Store.Str(device, "_pin") != Store.Str(body, "pin")?.Trim())
                    return Api.Error(StatusCodes.Status403Forbidden, "invalid_challenge", "Wrong PIN");
                var company = Access.Company(store, context);
                var owner = store.Find(Store.Companies, Store.Str(device, "dataOwnerGuid"));
                if (Store.Key(owner) != Store.Key(company))
                {
                    if (NotReclaimable(store, device) is { } refused)
                        return refused;
                    store.Update(Store.Devices, Store.Key(device), d => { d["dataOwnerGuid"] = Store.Key(company); d["dataOwnerName"] = Store.Str(company, "name"); });
                }
                return Api.Json(Views.TelemetryDevice(store, Store.Key(device)));
            });
        }

        /// <summary>
        /// The refusal of a device that cannot pass to another company (not transferable, or owned
        /// by a customer company), or null.
        /// </summary>
        public static IResult NotReclaimable(Store store, JsonObject device) =>
            device["transferable"]?.GetValue<bool>() != true || store.Find(Store.Companies, Store.Str(device, "dataOwnerGuid"))?["customerOriented"]?.GetValue<bool>() == true
                ? Api.Error(StatusCodes.Status409Conflict, "device_not_reclaimable", "The device cannot change owner")
                : null;
    }
}
