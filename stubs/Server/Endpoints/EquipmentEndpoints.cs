// Stand-in for the app's back-end: equipment (v7/equipment/...) and their models, products,
// sales, settings sections, stock level, thermostat and installations.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class EquipmentEndpoints
    {
        public const string SETPOINT_ITEM = "cf88efda-29ef-4e64-a503-46e94fec08ac";

        /// <summary>Settings items the sections point their actions at (the app calls them by the section's Url).</summary>
        public const string EQUIPMENT_PROPERTY = "/v7/equipment/{guid}/properties/{itemGuid}";

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            // key: a name or code containing it (exactMatch: a code equal to it); latitude,
            // longitude, radius (km); equipmentModelGuids; sort "+position(lat,lon)".
            app.MapGet(Paths.EQUIPMENT, (HttpContext context) =>
            {
                var q = context.Request;
                var owners = Access.Owners(store, context);
                var key = Api.Query(q, "key")?.ToLowerInvariant();
                var exact = Api.Bool(q, "exactMatch") == true;
                var models = q.Query["equipmentModelGuids"].ToArray();
                double? lat = Api.Double(q, "latitude"), lon = Api.Double(q, "longitude"), radius = Api.Double(q, "radius");
                bool Matches(JsonObject e)
                {
                    var codes = new[] { Store.Str(e["customerCode"] as JsonObject, "code"), Store.Str(e["manufacturerCode"] as JsonObject, "code") }
                        .Where(c => c != null).Select(c => c.ToLowerInvariant());
                    var name = Store.Str(e, "name")?.ToLowerInvariant();
                    return key == null || (exact ? codes.Contains(key) : codes.Append(name).Any(c => c?.Contains(key) == true));
                }
                var items = store.Where(Store.Equipment, e => owners(Store.Str(e, "dataOwnerGuid")) && Matches(e)
                        && (models.Length == 0 || models.Contains(Store.Str(e, "model")))
                        && (radius == null || Access.Km(Access.EquipmentPosition(store, Store.Key(e)), lat, lon) <= radius));
                var sorted = Access.Sort(items, Api.Query(q, "sort"), e => Access.EquipmentPosition(store, Store.Key(e)));
                return Api.Page(q, sorted.Select(e => (JsonNode)Views.Equipment(store, Store.Key(e))).ToList());
            });

            // Creates the equipment (owned as its first location) and installs it there.
            app.MapPost(Paths.EQUIPMENT, async (HttpContext context) =>
            {
                var body = (await Api.Body(context.Request))?.AsObject();
                var model = Store.Str(body, "modelGuid");
                if (store.Find(Store.EquipmentModels, model) == null)
                    return Api.BadRequest("Unknown equipment model: " + model);
                var at = body["firstInstallation"] as JsonObject;
                var location = at == null ? null : store.Find(Store.Locations, Store.Str(at, "locationGuid"));
                if (at != null && location == null)
                    return Api.NotFound("Location");
                var company = Access.Company(store, context);
                var owner = location?["core"] as JsonObject;
                var equipment = store.Add(Store.Equipment, new JsonObject
                {
                    ["customerCode"] = body["customerCode"]?.DeepClone(),
                    ["manufacturerCode"] = body["manufacturerCode"]?.DeepClone(),
                    ["dataOwnerGuid"] = owner != null ? Store.Str(owner, "dataOwnerGuid") : Store.Key(company),
                    ["dataOwnerName"] = owner != null ? Store.Str(owner, "dataOwnerName") : Store.Str(company, "name"),
                    ["model"] = model,
                    ["name"] = Store.Str(body, "name")
                });
                if (location != null)
                    Install(store, Store.Key(equipment), Store.Key(location), Store.Str(at, "installationDate"));
                return Api.Json(Views.Equipment(store, Store.Key(equipment)));
            });

            app.MapGet(Paths.EQUIPMENT_MODELS, () => Api.List(store.All(Store.EquipmentModels).Select(Store.Public)));

            app.MapGet(Paths.EQUIPMENT_GUID, (string guid) =>
                store.Find(Store.Equipment, guid) == null ? Api.NotFound("Equipment") : Api.Json(Views.Equipment(store, guid)));

            // "/core/name", "/core/customerCode", "/core/manufacturerCode" and the location's
            // "/equipmentInstallation/plant/location/address/fullAddress".
            app.MapPatch(Paths.EQUIPMENT_GUID, async (string guid, HttpRequest request) =>
            {
                var record = store.Find(Store.Equipment, guid);
                if (record == null)
                    return Api.NotFound("Equipment");
                var locationGuid = Store.Str(Views.EquipmentInstallation(store, Views.Current(store, Store.EquipmentInstallations, "core", guid))?["plant"]?["location"] as JsonObject, "guid");
                var location = store.Find(Store.Locations, locationGuid);
                var view = new JsonObject
                {
                    ["core"] = record,
                    ["equipmentInstallation"] = new JsonObject { ["plant"] = new JsonObject { ["location"] = new JsonObject { ["address"] = location?["core"]?["address"]?.DeepClone() } } }
                };
                JsonPatch.Apply(view, await Api.Body(request));
                var core = view["core"].AsObject();
                store.Update(Store.Equipment, guid, e =>
                {
                    foreach (var field in new[] { "name", "customerCode", "manufacturerCode" })
                        e[field] = core[field]?.DeepClone();
                });
                if (location != null)
                    store.Update(Store.Locations, locationGuid, l => l["core"]["address"] = view["equipmentInstallation"]["plant"]["location"]["address"]?.DeepClone());
                return Api.Json(Views.Equipment(store, guid));
            });

            app.MapDelete(Paths.EQUIPMENT_DELETE, (string guid) =>
            {
                if (!store.Remove(Store.Equipment, guid))
                    return Api.NotFound("Equipment");
                foreach (var i in store.Where(Store.EquipmentInstallations, i => Store.Str(i, "core") == guid))
                    store.Remove(Store.EquipmentInstallations, Store.Key(i));
                foreach (var i in store.Where(Store.DeviceInstallations, i => Store.Str(i, "equipment") == guid && Store.Str(i, "removalDate") == null))
                    store.Update(Store.DeviceInstallations, Store.Key(i), r => r["removalDate"] = Api.Iso(DateTimeOffset.Now));
                return Api.Ok();
            });

            // Open alarms, its last readings, and when its device was last heard from (a few
            // minutes ago).
            app.MapGet(Paths.EQUIPMENT_NEWS, (string guid) =>
            {
                var equipment = store.Find(Store.Equipment, guid);
                if (equipment == null)
                    return Api.NotFound("Equipment");
                var device = Views.Current(store, Store.DeviceInstallations, "equipment", guid);
                var minutes = 2 + (int)(Access.Noise(guid) * 10);
                return Api.Json(new JsonObject
                {
                    ["alarms"] = new JsonArray(store.Where(Store.Alarms, a => Store.Str(a, "equipmentGuid") == guid && Store.Str(a, "closureDate") == null)
                        .Select(a => (JsonNode)Views.Alarm(store, a)).ToArray()),
                    ["diagnostics"] = new JsonArray(DiagnosticEndpoints.Latest(store, equipment).ToArray()),
                    ["lastSignOfLife"] = device == null ? null : new JsonObject { ["date"] = Api.Iso(DateTimeOffset.Now.AddMinutes(-minutes)) }
                });
            });

            // Moves the equipment (moveLinked: and all equipment sharing its device) to a location.
            app.MapPut(Paths.EQUIPMENT_CURRENT_INSTALLATION, async (string guid, HttpRequest request) =>
            {
                var body = (await Api.Body(request))?.AsObject();
                var location = Store.Str(body, "locationGuid");
                if (store.Find(Store.Equipment, guid) == null || store.Find(Store.Locations, location) == null)
                    return Api.NotFound(store.Find(Store.Equipment, guid) == null ? "Equipment" : "Location");
                var moving = new[] { guid }.ToList();
                var device = Views.Current(store, Store.DeviceInstallations, "equipment", guid);
                if (body["moveLinked"]?.GetValue<bool>() == true && device != null)
                    moving = store.Where(Store.DeviceInstallations, i => Store.Str(i, "device") == Store.Str(device, "device") && Store.Str(i, "removalDate") == null)
                        .Select(i => Store.Str(i, "equipment")).Distinct().ToList();
                JsonObject installation = null;
                foreach (var e in moving)
                {
                    var made = Install(store, e, location, Store.Str(body, "installationDate"));
                    if (e == guid)
                        installation = made;
                }
                return Api.Json(Views.EquipmentInstallation(store, installation));
            });

            app.MapPut(Paths.EQUIPMENT_THERMOSTAT, async (string guid, HttpRequest request) =>
            {
                var body = await Api.Body(request);
                if (store.Find(Store.ThermostatModels, Store.Str(body as JsonObject, "modelGuid")) == null)
                    return Api.BadRequest("Unknown thermostat model");
                return store.Update(Store.Equipment, guid, e => e["_thermostat"] = body) == null ? Api.NotFound("Equipment") : Api.Ok();
            });

            app.MapGet(Paths.EQUIPMENT_PLANOGRAM, (string guid) => Planogram(store, guid) is { } p ? Api.Json(p) : Api.NotFound("Planogram"));

            // Patches address the dispensers and selections by position; a recipe is set by its guid.
            app.MapPatch(Paths.EQUIPMENT_PLANOGRAM, async (string guid, HttpRequest request) =>
            {
                var body = await Api.Body(request);
                var record = store.FindBy(Store.Planograms, p => Store.Str(p, "equipmentGuid") == guid);
                if (record == null)
                    return Api.NotFound("Planogram");
                JsonPatch.Apply(record, body);
                if (record["dispensers"].AsArray().SelectMany(d => d["selections"].AsArray())
                    .Any(s => s["recipe"] is JsonObject r && store.Find(Store.Recipes, Store.Str(r, "guid")) == null))
                    return Api.BadRequest("Unknown recipe");
                store.Replace(Store.Planograms, p => Store.Str(p, "equipmentGuid") == guid, record);
                return Api.Json(Planogram(store, guid));
            });

            app.MapGet(Paths.RECIPES, () => Api.List(store.All(Store.Recipes).Select(Store.Public)));

            app.MapGet(Paths.EQUIPMENT_SALES, (string guid, HttpRequest request) =>
            {
                var start = Api.Date(Api.Query(request, "startDate"));
                if (start == null)
                    return Api.BadRequest("startDate is required");
                var end = Api.Date(Api.Query(request, "endDate")) ?? DateTimeOffset.Now;
                var granularity = Api.Query(request, "timeGranularity") ?? "DAILY";
                var buckets = Sales.Buckets(start.Value, end, granularity).ToList();
                return Api.Json(new JsonObject
                {
                    ["period"] = new JsonObject { ["startDate"] = Api.Iso(start.Value), ["endDate"] = Api.Iso(end) },
                    ["sales"] = new JsonArray(Sales.Products(store, guid).Select(p => (JsonNode)new JsonObject
                    {
                        ["guid"] = p.Key,
                        ["data"] = new JsonArray(buckets.Select(b => (JsonNode)new JsonObject
                        {
                            ["startDate"] = Api.Iso(b.Start), ["endDate"] = Api.Iso(b.End),
                            ["quantity"] = Sales.Units(guid, p.Key, p.Value, b.Start, b.End)
                        }).ToArray())
                    }).ToArray())
                });
            });

            app.MapGet(Paths.EQUIPMENT_RANK, (string guid, string rankType, HttpRequest request) =>
                Api.Date(Api.Query(request, "startDate")) is { } start
                    ? Api.Json(Sales.Rank(store, guid, start, Api.Query(request, "filter") ?? "ALL", rankType))
                    : Api.BadRequest("startDate is required"));

            app.MapGet(Paths.EQUIPMENT_SECTIONS, (string guid, string sectionGuid) =>
            {
                var section = store.FindBy(Store.Sections, s => Store.Str(s, "equipmentGuid") == guid && Store.Str(s, "sectionGuid") == sectionGuid);
                return section == null
                    ? Api.NotFound("Section")
                    : Api.Json(new JsonObject { ["ContentType"] = section["ContentType"]?.DeepClone(), ["Content"] = section["Content"]?.DeepClone() });
            });

            // The set point item's action: {"newValue": number}.
            app.MapPut(Paths.EQUIPMENT_CONFIGURATION_SETPOINT, async (string guid, HttpRequest request) =>
                SetItem(store, guid, SETPOINT_ITEM, (await Api.Body(request))?["newValue"]));

            // The other items' actions: PUT/POST {"param": value}, PATCH [{"op","path","value"}], DELETE.
            app.MapMethods(EQUIPMENT_PROPERTY, new[] { "PUT", "POST", "PATCH", "DELETE" }, async (string guid, string itemGuid, HttpRequest request) =>
            {
                var body = request.Method == "DELETE" ? null : await Api.Body(request);
                var value = body is JsonArray ops ? ops.FirstOrDefault()?["value"] : (body as JsonObject)?.FirstOrDefault().Value;
                return SetItem(store, guid, itemGuid, request.Method == "DELETE" ? "-" : value);
            });

            app.MapGet(Paths.EQUIPMENT_GUID_STOCKLEVEL, (string guid) =>
                store.FindBy(Store.StockLevels, s => Store.Str(s, "equipmentGuid") == guid) is { } s ? Api.Json(Store.Public(s)) : Api.NotFound("Stock level"));

            // "/stockPercent" (0 to 1) sets the stock; "/stockFeedbackPercent" is what the user saw.
            app.MapPatch(Paths.EQUIPMENT_GUID_STOCKLEVEL, async (string guid, HttpRequest request) =>
            {
                var record = store.FindBy(Store.StockLevels, s => Store.Str(s, "equipmentGuid") == guid);
                if (record == null)
                    return Api.NotFound("Stock level");
                JsonPatch.Apply(record, await Api.Body(request));
                var now = DateTimeOffset.Now;
                record["stock"] = (int)Math.Round((double)record["capacity"] * (double)record["stockPercent"]);
                record["date"] = Api.Iso(now);
                record["localDate"] = now.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                store.Replace(Store.StockLevels, s => Store.Str(s, "equipmentGuid") == guid, record);
                return Api.Json(Store.Public(record));
            });

            // lockReason: ALL (or none) for every reason, else the reason with that guid.
            app.MapGet(Paths.EQUIPMENT_LOCK_REASON, (HttpRequest request) =>
            {
                var wanted = Api.Query(request, "lockReason") ?? "ALL";
                return Api.List(store.Where(Store.LockReasons, r => wanted == "ALL" || Store.Key(r) == wanted).Select(Store.Public));
            });

            // Whether the equipment is locked ("_lock" of the record: the reason's guid and the date).
            app.MapGet(Paths.EQUIPMENT_LOCK, (string guid) =>
                store.Find(Store.Equipment, guid) is { } e ? Api.Json(Lock(store, e)) : Api.NotFound("Equipment"));

            // ?reasonGuid=: locks it for that reason (a locked one takes the new reason and date).
            app.MapPut(Paths.EQUIPMENT_LOCK, (string guid, HttpRequest request) =>
            {
                var reason = Api.Query(request, "reasonGuid");
                if (reason == null || store.Find(Store.LockReasons, reason) == null)
                    return Api.BadRequest(reason == null ? "reasonGuid is required" : "Unknown lock reason: " + reason);
                var equipment = store.Update(Store.Equipment, guid, e => e["_lock"] = new JsonObject { ["reason"] = reason, ["date"] = Api.Iso(DateTimeOffset.Now) });
                return equipment == null ? Api.NotFound("Equipment") : Api.Json(Lock(store, equipment));
            });

            app.MapDelete(Paths.EQUIPMENT_LOCK, (string guid) =>
            {
                var equipment = store.Update(Store.Equipment, guid, e => e.Remove("_lock"));
                return equipment == null ? Api.NotFound("Equipment") : Api.Json(Lock(store, equipment));
            });

            // The content types (product categories, limits in Celsius) kept for the model ("_models").
            app.MapGet(Paths.EQUIPMENT_CONTENT_TYPE, (string guid) =>
                store.Find(Store.EquipmentModels, guid) == null
                    ? Api.NotFound("Equipment model")
                    : Api.List(store.Where(Store.ContentTypes, c => (c["_models"] as JsonArray)?.Any(m => (string)m == guid) == true).Select(Store.Public)));
        }

        /// <summary>The app's EquipmentLock: {locked, reason {guid, name}, date}.</summary>
        private static JsonObject Lock(Store store, JsonObject equipment)
        {
            var locked = equipment["_lock"] as JsonObject;
            var reason = locked == null ? null : store.Find(Store.LockReasons, Store.Str(locked, "reason"));
            return new JsonObject
            {
                ["locked"] = locked != null,
                ["reason"] = reason == null ? null : new JsonObject { ["guid"] = Store.Key(reason), ["name"] = Store.Str(reason, "name") },
                ["date"] = Store.Str(locked, "date")
            };
        }

        /// <summary>Ends the equipment's current installation and installs it at the location's plant.</summary>
        public static JsonObject Install(Store store, string equipmentGuid, string locationGuid, string date)
        {
            date ??= Api.Iso(DateTimeOffset.Now);
            if (Views.Current(store, Store.EquipmentInstallations, "core", equipmentGuid) is { } current)
                store.Update(Store.EquipmentInstallations, Store.Key(current), i => i["removalDate"] = date);
            var plant = store.FindBy(Store.Plants, p => Store.Str(p, "location") == locationGuid)
                        ?? store.Add(Store.Plants, new JsonObject { ["location"] = locationGuid });
            return store.Add(Store.EquipmentInstallations, new JsonObject
            {
                ["core"] = equipmentGuid, ["installationDate"] = date, ["plant"] = Store.Key(plant), ["removalDate"] = null
            });
        }

        private static JsonObject Planogram(Store store, string equipmentGuid)
        {
            var planogram = store.FindBy(Store.Planograms, p => Store.Str(p, "equipmentGuid") == equipmentGuid);
            if (planogram == null)
                return null;
            foreach (var selection in planogram["dispensers"].AsArray().SelectMany(d => d["selections"].AsArray()))
                if (selection["recipe"] is JsonObject recipe)
                    selection["recipe"] = Store.Public(store.Find(Store.Recipes, Store.Str(recipe, "guid")));
            return Store.Public(planogram);
        }

        /// <summary>Gives a settings item of the equipment its new value (kept for the run).</summary>
        private static IResult SetItem(Store store, string equipmentGuid, string itemGuid, JsonNode value)
        {
            if (value == null)
                return Api.BadRequest("No value");
            var text = value is JsonValue v && v.TryGetValue(out double d) ? d.ToString(CultureInfo.InvariantCulture) : value.ToString();
            var found = false;
            foreach (var section in store.Where(Store.Sections, s => Store.Str(s, "equipmentGuid") == equipmentGuid))
            {
                var item = section["Content"].AsArray().FirstOrDefault(i => Store.Str(i.AsObject(), "Guid") == itemGuid);
                if (item == null)
                    continue;
                // A single element keeps its value in Data.Value, the set point in Data.Values[0].
                (item["Data"]["Value"] ?? item["Data"]["Values"]["0"]["Value"])["Value"] = text;
                found = true;
                store.Replace(Store.Sections, s => Store.Str(s, "equipmentGuid") == equipmentGuid && Store.Str(s, "sectionGuid") == Store.Str(section, "sectionGuid"), section);
            }
            return found ? Api.Ok() : Api.NotFound("Settings item");
        }
    }
}
