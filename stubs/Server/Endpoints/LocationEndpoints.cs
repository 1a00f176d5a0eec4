// Stand-in for the app's back-end: locations (v7/locations/...), their creation, types, equipment,
// transfer to another customer, and stored location searches (v7/filters/locations).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class LocationEndpoints
    {
        /// <summary>The header the app names a list's optional parts in ("sales,statistics").</summary>
        public const string FIELDS_HEADER = "X-Fields";

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            // Query: genericName, categoryGuids, typeGuids, hideUnregistered, withDevice,
            // withActiveContract, withEquipment (">0", "=2"...), partialEquipmentCode,
            // partialEquipmentModelName, companyComponentModelGuids, latitude/longitude/radius,
            // filterGuid (a stored search: nearestSearch, rank), sort (position or rank).
            app.MapGet(Paths.LOCATIONS, (HttpContext context) =>
            {
                var q = context.Request;
                var owners = Access.Owners(store, context);
                var filter = store.Find(Store.Filters, Api.Query(q, "filterGuid") ?? "");
                var near = filter?["nearestSearch"];
                double? lat = Api.Double(q, "latitude") ?? (double?)near?["latitude"], lon = Api.Double(q, "longitude") ?? (double?)near?["longitude"];
                double? radius = Api.Double(q, "radius") ?? (double?)near?["radius"];
                var name = Api.Query(q, "genericName")?.ToLowerInvariant();
                var categories = q.Query["categoryGuids"].ToArray();
                var types = q.Query["typeGuids"].ToArray();
                var models = q.Query["companyComponentModelGuids"].ToArray();
                var code = Api.Query(q, "partialEquipmentCode")?.ToLowerInvariant();
                var modelName = Api.Query(q, "partialEquipmentModelName")?.ToLowerInvariant();

                bool Keep(JsonObject location)
                {
                    var core = Views.LocationCore(store, Store.Key(location));
                    var equipment = Views.EquipmentAt(store, Store.Key(location));
                    var withDevice = equipment.Count(e => Views.Current(store, Store.DeviceInstallations, "equipment", e) != null);
                    var cores = equipment.Select(e => Views.EquipmentCore(store, e)).Where(e => e != null).ToList();
                    return owners(Store.Str(core, "dataOwnerGuid"))
                           && (name == null || new[] { "name", "code" }.Any(f => Store.Str(core, f)?.ToLowerInvariant().Contains(name) == true)
                               || Store.Str(core["address"] as JsonObject, "fullAddress")?.ToLowerInvariant().Contains(name) == true)
                           && (categories.Length == 0 || categories.Contains(Store.Str(core["type"] as JsonObject, "categoryGuid")))
                           && (types.Length == 0 || types.Contains(Store.Str(core["type"] as JsonObject, "guid")))
                           && (Api.Bool(q, "hideUnregistered") != true || core["type"]?["dummy"]?.GetValue<bool>() != true)
                           && (Api.Bool(q, "withDevice") is not { } d || d == withDevice > 0)
                           && (Api.Bool(q, "withActiveContract") != true || withDevice > 0)
                           && Compare(Api.Query(q, "withEquipment"), equipment.Count)
                           && (code == null || cores.Any(e => new[] { "customerCode", "manufacturerCode" }.Any(f => Store.Str(e[f] as JsonObject, "code")?.ToLowerInvariant().Contains(code) == true)))
                           && (modelName == null || cores.Any(e => Store.Str(e["model"] as JsonObject, "name")?.ToLowerInvariant().Contains(modelName) == true))
                           && (models.Length == 0 || cores.Any(e => models.Contains(Store.Str(e["model"] as JsonObject, "guid"))))
                           && (radius == null || Access.Km(core["geoPosition"], lat, lon) <= radius);
                }

                var sort = Api.Query(q, "sort");
                var rank = Rank(sort, filter?["rank"] as JsonObject);
                var views = store.Where(Store.Locations, Keep).Select(l => Views.Location(store, l)).ToList();
                var fields = context.Request.Headers[FIELDS_HEADER].ToString();
                if (rank != null || fields.Contains("sales"))
                    AddSales(store, views, rank);
                if (rank != null && Store.Str(rank, "rankValue") is { } limit)
                    views = views.Where(v => Compare(limit, (double)v["sales"]["rank"])).ToList();
                IEnumerable<JsonObject> sorted = rank != null
                    ? (sort.StartsWith("+") ? views.OrderBy(v => (double)v["sales"]["rank"]) : views.OrderByDescending(v => (double)v["sales"]["rank"]))
                    : Access.Sort(views, sort, v => v["core"]?["geoPosition"]);
                return Api.Page(q, sorted.Cast<JsonNode>().ToList());
            });

            // LocationCreation: name, code, typeGuid, address, lat/lon, email, number (phone). The
            // caller's company owns it; a service company is its technician. An address that names
            // no place cannot be placed: "geolocalization_failed".
            app.MapPost(Paths.LOCATIONS, async (HttpContext context) =>
            {
                var body = (await Api.Body(context.Request))?.AsObject() ?? new JsonObject();
                if (string.IsNullOrWhiteSpace(Store.Str(body, "name")))
                    return Api.BadRequest("A location needs a name");
                if (store.Find(Store.LocationTypes, Store.Str(body, "typeGuid")) == null)
                    return Api.BadRequest("Unknown location type: " + Store.Str(body, "typeGuid"));
                if (string.IsNullOrWhiteSpace(Store.Str(body, "address")?.Trim('?')) || body["lat"] == null || body["lon"] == null)
                    return Api.Error(StatusCodes.Status422UnprocessableEntity, "geolocalization_failed", "The address could not be placed on the map");
                var company = Access.Company(store, context);
                var customer = company?["customerOriented"]?.GetValue<bool>() == true;
                var location = store.Add(Store.Locations, new JsonObject
                {
                    ["core"] = new JsonObject
                    {
                        ["guid"] = Guid.NewGuid().ToString(), ["code"] = Store.Str(body, "code"), ["name"] = Store.Str(body, "name"),
                        ["address"] = new JsonObject { ["fullAddress"] = Store.Str(body, "address") },
                        ["geoPosition"] = new JsonObject { ["latitude"] = (double)body["lat"], ["longitude"] = (double)body["lon"] },
                        ["timezoneName"] = "Europe/Rome", ["type"] = Store.Str(body, "typeGuid"),
                        ["dataOwnerGuid"] = Store.Key(company), ["dataOwnerName"] = Store.Str(company, "name"),
                        ["email"] = Store.Str(body, "email"), ["phoneNumber"] = Store.Str(body, "number")
                    },
                    ["hierarchies"] = new JsonObject
                    {
                        ["technician"] = customer ? null : new JsonObject { ["guid"] = Store.Key(company), ["name"] = Store.Str(company, "name") }
                    }
                });
                return Api.Json(Views.Location(store, location));
            });

            app.MapGet(Paths.LOCATIONS_TYPE, () => Api.List(store.All(Store.LocationTypes).Select(Store.Public)));

            // The app's PlantCore: its guid and the location it is at.
            app.MapGet(Paths.PLANTS, (string guid) => Views.PlantCore(store, guid) is { } p ? Api.Json(p) : Api.NotFound("Plant"));

            app.MapGet(Paths.LOCATION, (string guid) =>
                store.Find(Store.Locations, guid) is { } l ? Api.Json(Views.Location(store, l)) : Api.NotFound("Location"));

            // LocationPatch: address, email, number (phone), lat/lon. An address that names no
            // place ("?" or empty) cannot be placed: "geolocalization_failed".
            app.MapPatch(Paths.LOCATION, async (string guid, HttpRequest request) =>
            {
                var patch = (await Api.Body(request))?.AsObject() ?? new JsonObject();
                if (store.Find(Store.Locations, guid) == null)
                    return Api.NotFound("Location");
                if (patch.ContainsKey("address") && string.IsNullOrWhiteSpace(Store.Str(patch, "address")?.Trim('?')))
                    return Api.Error(StatusCodes.Status422UnprocessableEntity, "geolocalization_failed", "The address could not be placed on the map");
                store.Update(Store.Locations, guid, l =>
                {
                    var core = l["core"].AsObject();
                    if (patch.ContainsKey("address"))
                        core["address"] = new JsonObject { ["fullAddress"] = Store.Str(patch, "address") };
                    if (patch.ContainsKey("email"))
                        core["email"] = string.IsNullOrEmpty(Store.Str(patch, "email")) ? null : Store.Str(patch, "email");
                    if (patch.ContainsKey("number"))
                        core["phoneNumber"] = string.IsNullOrEmpty(Store.Str(patch, "number")) ? null : Store.Str(patch, "number");
                    if (patch["lat"] != null && patch["lon"] != null)
                        core["geoPosition"] = new JsonObject { ["latitude"] = (double)patch["lat"], ["longitude"] = (double)patch["lon"] };
                });
                return Api.Json(Views.Location(store, store.Find(Store.Locations, guid)));
            });

            // Removes the location with its plants; its equipment stays, no longer installed.
            app.MapDelete(Paths.LOCATION, (string guid) =>
            {
                if (!store.Remove(Store.Locations, guid))
                    return Api.NotFound("Location");
                foreach (var plant in store.Where(Store.Plants, p => Store.Str(p, "location") == guid))
                {
                    store.Remove(Store.Plants, Store.Key(plant));
                    foreach (var i in store.Where(Store.EquipmentInstallations, i => Store.Str(i, "plant") == Store.Key(plant) && Store.Str(i, "removalDate") == null))
                        store.Update(Store.EquipmentInstallations, Store.Key(i), r => r["removalDate"] = Api.Iso(DateTimeOffset.Now));
                }
                return Api.Ok();
            });

            app.MapGet(Paths.LOCATIONS_EQUIPMENT, (string guid, HttpRequest request) =>
                store.Find(Store.Locations, guid) == null
                    ? Api.NotFound("Location")
                    : Api.Page(request, Views.EquipmentAt(store, guid).Select(e => (JsonNode)Views.Equipment(store, e)).ToList()));

            // Hands the location (and the equipment and devices there) to the customer company of
            // the user with the recipient e-mail.
            app.MapPut(Paths.LOCATIONS_TRANSFER, async (string guid, HttpRequest request) =>
            {
                var body = (await Api.Body(request))?.AsObject();
                if (store.Find(Store.Locations, guid) == null)
                    return Api.NotFound("Location");
                var recipient = store.FindBy(Store.Users, u => string.Equals(Store.Str(u, "email"), Store.Str(body, "recipient"), StringComparison.OrdinalIgnoreCase));
                var company = store.Find(Store.Companies, Store.Str(recipient, "company"));
                if (company == null)
                    return Api.Error(StatusCodes.Status404NotFound, "recipient_not_found", "No user has this e-mail");
                void Own(JsonObject r) { r["dataOwnerGuid"] = Store.Key(company); r["dataOwnerName"] = Store.Str(company, "name"); }
                store.Update(Store.Locations, guid, l => Own(l["core"].AsObject()));
                foreach (var e in Views.EquipmentAt(store, guid))
                {
                    store.Update(Store.Equipment, e, Own);
                    if (Views.Current(store, Store.DeviceInstallations, "equipment", e) is { } d)
                        store.Update(Store.Devices, Store.Str(d, "device"), Own);
                }
                return Api.Json(body);
            });

            app.MapPost(Paths.LOCATIONS_FILTERS, async (HttpRequest request) => Api.Json(StoreFilter(store, "locations", await Api.Body(request))));
        }

        /// <summary>Keeps a posted filter for the run; it is the body with a new guid.</summary>
        public static JsonObject StoreFilter(Store store, string kind, JsonNode body)
        {
            var filter = body as JsonObject ?? new JsonObject();
            filter["guid"] = Guid.NewGuid().ToString();
            filter["_kind"] = kind;
            return Store.Public(store.Add(Store.Filters, filter));
        }

        /// <summary>"&gt;0", "&gt;= 0.40", "=2", "&lt;3": whether value passes (no condition: it does).</summary>
        public static bool Compare(string condition, double value)
        {
            if (string.IsNullOrWhiteSpace(condition))
                return true;
            var op = new string(condition.TrimStart().TakeWhile(c => c is '<' or '>' or '=' or '!').ToArray());
            if (!double.TryParse(condition.Trim().Substring(op.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var limit))
                return true;
            return op switch
            {
                ">" => value > limit, ">=" => value >= limit, "<" => value < limit, "<=" => value <= limit,
                "!=" => value != limit, _ => Math.Abs(value - limit) < 1e-9
            };
        }

        /// <summary>
        /// The rank a list is sorted by: "-rank(SALES,category,start,end)" in the sort, else the
        /// stored filter's rank ({rankType, equipmentCategoryGuid, startPeriod, endPeriod, rankValue}).
        /// </summary>
        private static JsonObject Rank(string sort, JsonObject filterRank)
        {
            if (sort == null || !sort.TrimStart('+', '-').StartsWith("rank("))
                return filterRank == null ? null : Store.Copy(filterRank);
            var p = sort.Substring(sort.IndexOf('(') + 1).TrimEnd(')').Split(',');
            var rank = filterRank == null ? new JsonObject() : Store.Copy(filterRank);
            rank["rankType"] = p.ElementAtOrDefault(0);
            rank["equipmentCategoryGuid"] = p.ElementAtOrDefault(1);
            rank["startPeriod"] = p.ElementAtOrDefault(2);
            rank["endPeriod"] = p.ElementAtOrDefault(3);
            return rank;
        }

        /// <summary>
        /// "sales" of each location: the units its equipment (of the rank's category) sold in the
        /// rank's period (default the last 30 days) or, ranked by EMPTY_SPEED, the units a day
        /// (how fast they are emptied), and rank 0..1 among the listed locations (-1: no sales).
        /// </summary>
        private static void AddSales(Store store, List<JsonObject> views, JsonObject rank)
        {
            // The app sends the period's days: its last day counts whole (a week from Monday to Monday is that Monday).
            var end = Api.Date(Store.Str(rank, "endPeriod"))?.AddDays(1) ?? DateTimeOffset.Now;
            var start = Api.Date(Store.Str(rank, "startPeriod")) ?? end.AddDays(-30);
            var category = Store.Str(rank, "equipmentCategoryGuid");
            var days = Store.Str(rank, "rankType") == "EMPTY_SPEED"
                ? Math.Max(1, ((end < DateTimeOffset.Now ? end : DateTimeOffset.Now) - start).TotalDays) : 1;
            foreach (var view in views)
                view["sales"] = new JsonObject
                {
                    ["total"] = Math.Round(Views.EquipmentAt(store, Store.Str(view["core"] as JsonObject, "guid"))
                        .Where(e => category == null || Store.Str(Views.EquipmentCore(store, e)?["model"] as JsonObject, "categoryGuid") == category)
                        .Sum(e => Sales.Total(store, e, start, end)) / days, 1)
                };
            var ranked = views.Where(v => (double)v["sales"]["total"] > 0).OrderByDescending(v => (double)v["sales"]["total"]).ToList();
            foreach (var view in views)
            {
                var index = ranked.IndexOf(view);
                view["sales"]["rank"] = index < 0 ? -1 : ranked.Count == 1 ? 1 : Math.Round(1 - (double)index / (ranked.Count - 1), 2);
            }
        }
    }
}
