// Stand-in for the app's back-end: its records put together as the app's model objects.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telneria.Server
{
    /// <summary>
    /// One method per model the app reads: it takes a store record, replaces each guid that
    /// stands for another entity by that entity (itself put together), adds what the server
    /// derives, and drops the server-only fields.
    /// </summary>
    public static class Views
    {
        /// <summary>
        /// The app's User: "company" becomes the Company; "permissions" is every permission of the
        /// user's roles and "rolesAndPermissions" the Role objects ({guid, code, name, permissions})
        /// of the codes in "roles".
        /// </summary>
        public static JsonObject User(Store store, JsonObject user)
        {
            var view = Store.Public(user);
            view["company"] = Company(store, Store.Str(user, "company"));

            var roles = (user["roles"] as JsonArray ?? new JsonArray())
                .Select(code => store.FindBy(Store.Roles, r => Store.Str(r, "code") == code?.GetValue<string>()))
                .Where(r => r != null)
                .Select(Store.Public)
                .ToList();
            var permissions = roles.SelectMany(r => r["permissions"] as JsonArray ?? new JsonArray())
                .Select(p => p.GetValue<string>())
                .Distinct();
            view["permissions"] = new JsonArray(permissions.Select(p => (JsonNode)p).ToArray());
            view["rolesAndPermissions"] = new JsonArray(roles.Cast<JsonNode>().ToArray());
            return view;
        }

        public static JsonObject Company(Store store, string guid) =>
            guid == null ? null : Public(store.Find(Store.Companies, guid));

        /// <summary>LocationCore: "type" becomes the LocationType.</summary>
        public static JsonObject LocationCore(Store store, string locationGuid)
        {
            var core = Store.Public(store.Find(Store.Locations, locationGuid)?["core"] as JsonObject);
            if (core != null)
                core["type"] = Public(store.Find(Store.LocationTypes, Store.Str(core, "type")));
            return core;
        }

        /// <summary>
        /// Location: its core, hierarchies and "statistics" (installed equipment, how many with a
        /// device, open alarms); "sales" is added by the list when asked for.
        /// </summary>
        public static JsonObject Location(Store store, JsonObject location)
        {
            var guid = Store.Key(location);
            var view = Store.Public(location);
            view["core"] = LocationCore(store, guid);
            var equipment = EquipmentAt(store, guid);
            view["statistics"] = new JsonObject
            {
                ["installedEquipment"] = equipment.Count,
                ["equipmentWithDevice"] = equipment.Count(e => Current(store, Store.DeviceInstallations, "equipment", e) != null),
                ["activeAlarms"] = store.Where(Store.Alarms, a => equipment.Contains(Store.Str(a, "equipmentGuid")) && Store.Str(a, "closureDate") == null).Count
            };
            return view;
        }

        /// <summary>The guids of the equipment installed now at the location.</summary>
        public static List<string> EquipmentAt(Store store, string locationGuid)
        {
            var plants = store.Where(Store.Plants, p => Store.Str(p, "location") == locationGuid).Select(Store.Key).ToHashSet();
            return store.Where(Store.EquipmentInstallations, i => Store.Str(i, "removalDate") == null && plants.Contains(Store.Str(i, "plant")))
                .Select(i => Store.Str(i, "core")).ToList();
        }

        public static JsonObject PlantCore(Store store, string plantGuid)
        {
            var plant = store.Find(Store.Plants, plantGuid);
            return plant == null ? null : new JsonObject { ["guid"] = plantGuid, ["location"] = LocationCore(store, Store.Str(plant, "location")) };
        }

        /// <summary>EquipmentCore: "model" becomes the EquipmentModel.</summary>
        public static JsonObject EquipmentCore(Store store, string equipmentGuid)
        {
            var core = Public(store.Find(Store.Equipment, equipmentGuid));
            if (core != null)
                core["model"] = Public(store.Find(Store.EquipmentModels, Store.Str(core, "model")));
            return core;
        }

        /// <summary>The record of field == guid whose removalDate is null (a current installation).</summary>
        public static JsonObject Current(Store store, string collection, string field, string guid) =>
            store.FindBy(collection, i => Store.Str(i, field) == guid && Store.Str(i, "removalDate") == null);

        public static JsonObject EquipmentInstallation(Store store, JsonObject installation)
        {
            if (installation == null)
                return null;
            var view = Store.Public(installation);
            view["core"] = EquipmentCore(store, Store.Str(installation, "core"));
            view["plant"] = PlantCore(store, Store.Str(installation, "plant"));
            return view;
        }

        /// <summary>TelemetryDeviceCore: "model" and "firmware" become their objects.</summary>
        public static JsonObject DeviceCore(Store store, string deviceGuid)
        {
            var core = Public(store.Find(Store.Devices, deviceGuid));
            if (core != null)
            {
                core["model"] = Public(store.Find(Store.DeviceModels, Store.Str(core, "model")));
                core["firmware"] = Public(store.Find(Store.Firmwares, Store.Str(core, "firmware")));
            }
            return core;
        }

        public static JsonObject DeviceInstallation(Store store, JsonObject installation)
        {
            if (installation == null)
                return null;
            var view = Store.Public(installation);
            view["device"] = DeviceCore(store, Store.Str(installation, "device"));
            view["equipment"] = EquipmentCore(store, Store.Str(installation, "equipment"));
            return view;
        }

        /// <summary>Equipment: its core with its current installation and current device installation.</summary>
        public static JsonObject Equipment(Store store, string equipmentGuid) => new JsonObject
        {
            ["core"] = EquipmentCore(store, equipmentGuid),
            ["equipmentInstallation"] = EquipmentInstallation(store, Current(store, Store.EquipmentInstallations, "core", equipmentGuid)),
            ["telemetryDeviceInstallation"] = DeviceInstallation(store, Current(store, Store.DeviceInstallations, "equipment", equipmentGuid))
        };

        /// <summary>TelemetryDevice: core, current installations, and the location it is installed at.</summary>
        public static JsonObject TelemetryDevice(Store store, string deviceGuid)
        {
            var installations = store.Where(Store.DeviceInstallations, i => Store.Str(i, "device") == deviceGuid && Store.Str(i, "removalDate") == null);
            var equipmentInstallation = installations.Select(i => Current(store, Store.EquipmentInstallations, "core", Store.Str(i, "equipment")))
                .FirstOrDefault(i => i != null);
            return new JsonObject
            {
                ["core"] = DeviceCore(store, deviceGuid),
                ["deviceInstallations"] = new JsonArray(installations.Select(i => (JsonNode)DeviceInstallation(store, i)).ToArray()),
                ["location"] = equipmentInstallation == null ? null : PlantCore(store, Store.Str(equipmentInstallation, "plant"))?["location"]?.DeepClone()
            };
        }

        /// <summary>Alarm: "type" becomes the AlarmType.</summary>
        public static JsonObject Alarm(Store store, JsonObject alarm)
        {
            var view = Store.Public(alarm);
            view["type"] = Public(store.Find(Store.AlarmTypes, Store.Str(alarm, "type")));
            return view;
        }

        /// <summary>DiagnosticType: "sourceDiagnosticType" becomes its type too.</summary>
        public static JsonObject DiagnosticType(Store store, string guid)
        {
            var type = Public(store.Find(Store.DiagnosticTypes, guid));
            if (type != null && Store.Str(type, "sourceDiagnosticType") is { } source)
                type["sourceDiagnosticType"] = DiagnosticType(store, source);
            return type;
        }

        private static readonly HashSet<string> DiagnosticTypeFields = new HashSet<string>
            { "diagnosticType", "bleDiagnosticType", "targetDiagnosticType", "defrostDiagnosticType", "defaultDiagnosticType", "type" };

        /// <summary>
        /// Every field of a record that holds a DiagnosticType (stored as its guid) replaced by the
        /// type, at any depth; "type" only where it is a diagnostic type's guid.
        /// </summary>
        public static JsonNode WithDiagnosticTypes(Store store, JsonNode node)
        {
            if (node is JsonObject o)
                foreach (var key in o.Select(p => p.Key).ToList())
                {
                    if (DiagnosticTypeFields.Contains(key) && Store.Str(o, key) is { } guid && store.Find(Store.DiagnosticTypes, guid) != null)
                        o[key] = DiagnosticType(store, guid);
                    else
                        WithDiagnosticTypes(store, o[key]);
                }
            else if (node is JsonArray a)
                foreach (var child in a)
                    WithDiagnosticTypes(store, child);
            return node;
        }

        private static JsonObject Public(JsonObject record) => record == null ? null : Store.Public(record);
    }
}
