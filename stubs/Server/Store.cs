// Stand-in for the app's back-end: its data, in memory, seeded from seed.json at each start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Telneria.Server
{
    /// <summary>
    /// Named collections of JSON objects, one lock for all. Every method works under the lock and
    /// hands out copies, so a caller may change what it got without touching the store.
    ///
    /// Records keep the field names of the app's model classes. A field whose model type is
    /// another entity holds that entity's guid (e.g. a user's "company"); Views puts the entity in
    /// its place when the record is served. Fields starting with '_' (e.g. "_password") stay on
    /// the server: Public removes them.
    /// </summary>
    public sealed class Store
    {
        public const string
            Companies = "companies",
            Roles = "roles",
            Users = "users",
            LocationTypes = "locationTypes",
            Locations = "locations",
            Plants = "plants",
            EquipmentModels = "equipmentModels",
            Equipment = "equipment",
            EquipmentInstallations = "equipmentInstallations",
            DeviceModels = "deviceModels",
            Firmwares = "firmwares",
            Devices = "devices",
            DeviceInstallations = "deviceInstallations",
            AlarmTypes = "alarmTypes",
            Alarms = "alarms",
            Notifications = "notifications",
            DiagnosticTypes = "diagnosticTypes",
            Backbones = "backbones",
            Configurations = "configurations",
            OldConfigurations = "oldConfigurations",
            DeviceAlarmTypes = "deviceAlarmTypes",
            Recipes = "recipes",
            Planograms = "planograms",
            StockLevels = "stockLevels",
            ThermostatModels = "thermostatModels",
            DeviceTests = "deviceTests",
            HaccpConfigurations = "haccpConfigurations",
            Sales = "sales",
            Subscriptions = "subscriptions",
            Plans = "plans",
            ServiceInstances = "serviceInstances",
            Sections = "sections",
            Media = "media",
            Filters = "filters",
            DeviceLogs = "deviceLogs",
            LockReasons = "lockReasons",
            ContentTypes = "contentTypes";

        private readonly object _gate = new object();
        private readonly Dictionary<string, List<JsonObject>> _collections = new Dictionary<string, List<JsonObject>>();

        /// <summary>A store holding a fresh copy of the embedded seed.json.</summary>
        public static Store FromSeed()
        {
            using var stream = typeof(Store).Assembly.GetManifestResourceStream("Telneria.Server.seed.json")
                               ?? throw new InvalidOperationException("seed.json is not embedded");
            using var reader = new StreamReader(stream);
            var seed = JsonNode.Parse(reader.ReadToEnd(), null,
                new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).AsObject();

            var store = new Store();
            foreach (var (name, items) in seed)
                store._collections[name] = items.AsArray().Select(i => i.AsObject()).ToList();
            return store;
        }

        /// <summary>Every record of a collection (an unknown collection is empty).</summary>
        public List<JsonObject> All(string collection) => Where(collection, _ => true);

        public List<JsonObject> Where(string collection, Func<JsonObject, bool> match)
        {
            lock (_gate)
                return List(collection).Where(match).Select(Copy).ToList();
        }

        /// <summary>The record whose Key is guid, or null.</summary>
        public JsonObject Find(string collection, string guid) => FindBy(collection, r => Key(r) == guid);

        public JsonObject FindBy(string collection, Func<JsonObject, bool> match)
        {
            lock (_gate)
                return Copy(List(collection).FirstOrDefault(match));
        }

        /// <summary>Adds a copy of record, giving it a new "guid" when it has no Key; returns it.</summary>
        public JsonObject Add(string collection, JsonObject record)
        {
            var copy = Copy(record);
            if (Key(copy) == null)
                copy["guid"] = Guid.NewGuid().ToString();
            lock (_gate)
                List(collection).Add(copy);
            return Copy(copy);
        }

        /// <summary>Changes the record with this guid in place; returns it changed, or null.</summary>
        public JsonObject Update(string collection, string guid, Action<JsonObject> change)
        {
            lock (_gate)
            {
                var record = List(collection).FirstOrDefault(r => Key(r) == guid);
                if (record == null)
                    return null;
                change(record);
                return Copy(record);
            }
        }

        /// <summary>Puts a copy of record in the place of the first record that matches (or adds it).</summary>
        public void Replace(string collection, Func<JsonObject, bool> match, JsonObject record)
        {
            lock (_gate)
            {
                var list = List(collection);
                var index = list.FindIndex(r => match(r));
                if (index < 0)
                    list.Add(Copy(record));
                else
                    list[index] = Copy(record);
            }
        }

        public bool Remove(string collection, string guid) => RemoveWhere(collection, r => Key(r) == guid);

        public bool RemoveWhere(string collection, Func<JsonObject, bool> match)
        {
            lock (_gate)
                return List(collection).RemoveAll(r => match(r)) > 0;
        }

        /// <summary>A copy of record without its server-only ('_') fields, at any depth.</summary>
        public static JsonObject Public(JsonObject record)
        {
            var copy = Copy(record);
            Strip(copy);
            return copy;
        }

        /// <summary>
        /// What identifies a record: its "guid", or for a model that wraps a core (Location) its
        /// "core"'s "guid".
        /// </summary>
        public static string Key(JsonObject record) => Str(record, "guid") ?? Str(record?["core"] as JsonObject, "guid");

        /// <summary>The string value of a field, or null when it is missing or not a string.</summary>
        public static string Str(JsonObject record, string field) =>
            record?[field] is JsonValue v && v.TryGetValue(out string s) ? s : null;

        public static JsonObject Copy(JsonObject record) => (JsonObject)record?.DeepClone();

        private List<JsonObject> List(string collection)
        {
            if (!_collections.TryGetValue(collection, out var list))
                _collections[collection] = list = new List<JsonObject>();
            return list;
        }

        private static void Strip(JsonNode node)
        {
            if (node is JsonObject o)
            {
                foreach (var key in o.Select(p => p.Key).Where(k => k.StartsWith('_')).ToList())
                    o.Remove(key);
                foreach (var (_, child) in o)
                    Strip(child);
            }
            else if (node is JsonArray a)
            {
                foreach (var child in a)
                    Strip(child);
            }
        }
    }
}
