// Stand-in for the app's back-end: an equipment's diagnostics (readings, made here the same for
// the same instant at every run), stored diagnostic filters, and HACCP configurations and reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class DiagnosticEndpoints
    {
        private const string DOOR = "6c0c3a5e-1d24-11e8-8cd2-525400c5f801", DEFROST = "6c0ba8d2-1d24-11e8-8cd2-525400c5f801",
            SIGNAL = "482d9e4f-16fe-4eba-80c4-cb5098d8ddfd", SETPOINT = "6c0c1042-1d24-11e8-8cd2-525400c5f801";

        // Api.DiagnosticAggregation.Aggregation, as the app sends it (a number).
        private static readonly string[] Aggregations = { "SUM", "COUNT", "MIN", "AVG", "MAX", "FIRST", "LAST" };

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            // The types the equipment has readings of.
            app.MapGet(Paths.EQUIPMENT_DIAGNOSTIC_TYPES, (string guid) =>
                store.Find(Store.Equipment, guid) is { } e
                    ? Api.List(Types(e).Select(t => (JsonNode)Views.DiagnosticType(store, t)).Where(t => t != null))
                    : Api.NotFound("Equipment"));

            app.MapPost(Paths.DIAGNOSTIC_FILTERS, async (HttpRequest request) =>
                Api.Json(LocationEndpoints.StoreFilter(store, "diagnostics", await Api.Body(request))));

            // For each type of the filter the equipment has: numberOfPixels readings evenly over
            // beginDate..endDate, and the aggregations asked for.
            app.MapGet(Paths.EQUIPMENT_DIAGNOSTICS, (string guid, HttpRequest request) =>
            {
                var equipment = store.Find(Store.Equipment, guid);
                var filter = store.Find(Store.Filters, Api.Query(request, "filterGuid") ?? "");
                if (equipment == null || filter == null)
                    return Api.NotFound(equipment == null ? "Equipment" : "Diagnostic filter");
                var end = Api.Date(Store.Str(filter, "endDate")) ?? DateTimeOffset.Now;
                var begin = Api.Date(Store.Str(filter, "beginDate")) ?? end.AddHours(-6);
                if (end > DateTimeOffset.Now)
                    end = DateTimeOffset.Now;
                var haccp = store.Where(Store.HaccpConfigurations, h => Store.Str(h, "equipmentGuid") == guid);
                var list = new List<JsonNode>();
                foreach (var type in filter["types"]?.AsArray() ?? new JsonArray())
                {
                    var typeGuid = (string)type["guid"];
                    if (!Types(equipment).Contains(typeGuid))
                        continue;
                    var count = Math.Min(800, (int?)type["numberOfPixels"] ?? 400);
                    var step = count > 1 ? (end - begin) / (count - 1) : TimeSpan.Zero;
                    var values = Enumerable.Range(0, count).Select(i => begin + step * i)
                        .Select(t => (JsonNode)new JsonObject { ["beginDate"] = Api.Iso(t), ["duration"] = (int)step.TotalSeconds, ["param1"] = Reading(guid, typeGuid, t) }).ToArray();
                    var configuration = haccp.FirstOrDefault(h => Store.Str(h, "targetDiagnosticType") == typeGuid);
                    list.Add(new JsonObject
                    {
                        ["beginDate"] = Api.Iso(begin), ["endDate"] = Api.Iso(end),
                        ["type"] = Views.DiagnosticType(store, typeGuid),
                        ["values"] = new JsonArray(values),
                        ["aggregations"] = new JsonArray((type["aggregations"]?.AsArray() ?? new JsonArray()).Select(a => (JsonNode)Aggregate(guid, typeGuid, a, begin, end)).ToArray()),
                        ["haccpConfiguration"] = configuration == null ? null : Haccp(store, configuration)
                    });
                }
                return Api.List(list);
            });

            app.MapGet(Paths.HACCP_CONFIGURATION, (string guid) =>
                Api.List(store.Where(Store.HaccpConfigurations, h => Store.Str(h, "equipmentGuid") == guid).Select(h => Haccp(store, h))));

            app.MapGet(Paths.SINGLE_HACCP_CONFIGURATION, (string guid, string diagnosticTypeGuid) =>
                FindHaccp(store, guid, diagnosticTypeGuid) is { } h ? Api.Json(Haccp(store, h)) : Api.NotFound("HACCP configuration"));

            // {"date", "diagnosticGuid", "defrostDiagnosticGuid" ("" for none), "minTemperature",
            // "maxTemperature" (Celsius), "productCategoryGuid" (a content type of the equipment's model)}:
            // the HACCP configuration of a probe of the equipment that supports HACCP, new or replaced.
            app.MapPut(Paths.SINGLE_HACCP_CONFIGURATION, async (string guid, string diagnosticTypeGuid, HttpRequest request) =>
            {
                var body = (await Api.Body(request)) as JsonObject;
                var equipment = store.Find(Store.Equipment, guid);
                if (equipment == null)
                    return Api.NotFound("Equipment");
                if (body == null)
                    return Api.BadRequest("A HACCP setup is expected");
                var type = store.Find(Store.DiagnosticTypes, diagnosticTypeGuid);
                if (type == null || !Types(equipment).Contains(diagnosticTypeGuid) || type["supportsHaccp"]?.GetValue<bool>() != true)
                    return Api.BadRequest("The equipment has no probe " + diagnosticTypeGuid + " that supports HACCP");
                if (Store.Str(body, "diagnosticGuid") is { Length: > 0 } sent && sent != diagnosticTypeGuid)
                    return Api.BadRequest("diagnosticGuid is not the probe of the address");
                var defrost = Store.Str(body, "defrostDiagnosticGuid") is { Length: > 0 } d ? d : null;
                if (defrost != null && store.Find(Store.DiagnosticTypes, defrost) == null)
                    return Api.BadRequest("Unknown defrost diagnostic type: " + defrost);
                var category = store.Find(Store.ContentTypes, Store.Str(body, "productCategoryGuid") ?? "");
                var model = Store.Str(equipment, "model");
                if (category == null || (category["_models"] as JsonArray)?.Any(m => (string)m == model) != true)
                    return Api.BadRequest("Unknown content type for the equipment's model: " + body["productCategoryGuid"]);
                double? min = Number(body["minTemperature"]), max = Number(body["maxTemperature"]);
                if (min == null || max == null || min > max)
                    return Api.BadRequest("minTemperature and maxTemperature are numbers, min not above max");
                var record = new JsonObject
                {
                    ["equipmentGuid"] = guid,
                    ["haccpConfigurationGuid"] = Store.Str(FindHaccp(store, guid, diagnosticTypeGuid), "haccpConfigurationGuid") ?? Guid.NewGuid().ToString(),
                    ["targetDiagnosticType"] = diagnosticTypeGuid,
                    ["defrostDiagnosticType"] = defrost,
                    ["productCategory"] = new JsonObject { ["guid"] = Store.Key(category), ["name"] = Store.Str(category, "name") },
                    ["minTemperature"] = min,
                    ["maxTemperature"] = max,
                    ["_date"] = Store.Str(body, "date") ?? Api.Iso(DateTimeOffset.Now)
                };
                store.Replace(Store.HaccpConfigurations, h => Store.Str(h, "equipmentGuid") == guid && Store.Str(h, "targetDiagnosticType") == diagnosticTypeGuid, record);
                return Api.Json(Haccp(store, record));
            });

            // The types of typeGuid's family: those with the same root (following
            // sourceDiagnosticType), by order; onlyMine=true: those the caller's equipment has.
            app.MapGet(Paths.DIAGNOSTIC_TYPES_TREE, (string guid, HttpContext context) =>
            {
                if (store.Find(Store.DiagnosticTypes, guid) == null)
                    return Api.NotFound("Diagnostic type");
                var root = Root(store, guid);
                var family = store.Where(Store.DiagnosticTypes, t => Root(store, Store.Key(t)) == root);
                if (Api.Bool(context.Request, "onlyMine") == true)
                {
                    var owners = Access.Owners(store, context);
                    var mine = store.Where(Store.Equipment, e => owners(Store.Str(e, "dataOwnerGuid"))).SelectMany(Types).ToHashSet();
                    family = family.Where(t => mine.Contains(Store.Key(t))).ToList();
                }
                return Api.List(family.OrderBy(t => (int?)t["order"] ?? int.MaxValue).Select(t => (JsonNode)Views.DiagnosticType(store, Store.Key(t))));
            });

            app.MapDelete(Paths.SINGLE_HACCP_CONFIGURATION, (string guid, string diagnosticTypeGuid) =>
                store.RemoveWhere(Store.HaccpConfigurations, h => Store.Str(h, "equipmentGuid") == guid && Store.Str(h, "targetDiagnosticType") == diagnosticTypeGuid)
                    ? Api.Ok() : Api.NotFound("HACCP configuration"));

            // granularity HOURLY or DAILY; without startDate the last 24 hours; unit CELSIUS or
            // FAHRENHEIT. Configuration "0" colours the cells: in range, steps colder and hotter.
            app.MapGet(Paths.HACCP_REPORT, (string guid, string diagnosticTypeGuid, HttpRequest request) =>
            {
                var configuration = FindHaccp(store, guid, diagnosticTypeGuid);
                if (configuration == null)
                    return Api.NotFound("HACCP configuration");
                var granularity = Api.Query(request, "granularity") ?? "HOURLY";
                var hourly = granularity != "DAILY";
                var now = DateTimeOffset.Now;
                var start = Api.Date(Api.Query(request, "startDate")) ?? (hourly ? now.AddHours(-24) : now.AddDays(-7));
                var end = Api.Date(Api.Query(request, "endDate")) ?? now;
                var fahrenheit = Api.Query(request, "unit") == "FAHRENHEIT";
                double Unit(double c) => Math.Round(fahrenheit ? c * 9 / 5 + 32 : c, 1);
                var bucket = hourly ? TimeSpan.FromHours(1) : TimeSpan.FromDays(1);
                var first = hourly ? new DateTimeOffset(start.Year, start.Month, start.Day, start.Hour, 0, 0, start.Offset) : new DateTimeOffset(start.Date, start.Offset);
                var records = new List<JsonNode>();
                for (var t = first; t <= end; t += bucket)
                {
                    var samples = Enumerable.Range(0, 12).Select(i => Reading(guid, diagnosticTypeGuid, t + bucket * i / 12)).ToList();
                    var future = t > now;
                    var mean = samples.Average();
                    records.Add(new JsonObject
                    {
                        ["date"] = Api.Iso(t), ["configurationId"] = 0, ["defrostOn"] = future ? null : false, ["switchOn"] = future ? null : false,
                        ["min"] = future ? null : Unit(samples.Min()), ["max"] = future ? null : Unit(samples.Max()), ["mean"] = future ? null : Unit(mean),
                        ["sd"] = future ? null : Math.Round(Math.Sqrt(samples.Average(v => (v - mean) * (v - mean))), 2)
                    });
                }
                double min = (double)configuration["minTemperature"], max = (double)configuration["maxTemperature"];
                return Api.Json(new JsonObject
                {
                    ["granularity"] = granularity, ["unit"] = fahrenheit ? "FAHRENHEIT" : "CELSIUS", ["records"] = new JsonArray(records.ToArray()),
                    ["configurations"] = new JsonObject
                    {
                        ["0"] = new JsonObject
                        {
                            ["colderSteps"] = new JsonArray(Unit(min - 2), Unit(min - 4)), ["minValidRange"] = Unit(min), ["maxValidRange"] = Unit(max),
                            ["hotterSteps"] = new JsonArray(Unit(max + 2), Unit(max + 4)),
                            ["colderColours"] = new JsonArray("#9ECAE1", "#3182BD"), ["hotterColours"] = new JsonArray("#FDAE6B", "#E6550D"),
                            ["inRangeColour"] = "#A1D99B", ["defrostOnColour"] = "#BCBDDC", ["switchOnColour"] = "#FDD0A2", ["missingColour"] = "#D9D9D9"
                        }
                    }
                });
            });
        }

        /// <summary>The type at the end of the sourceDiagnosticType links from guid.</summary>
        private static string Root(Store store, string guid)
        {
            var seen = new HashSet<string>();
            while (seen.Add(guid) && Store.Str(store.Find(Store.DiagnosticTypes, guid), "sourceDiagnosticType") is { } source)
                guid = source;
            return guid;
        }

        private static double? Number(JsonNode node) =>
            node is JsonValue v && v.TryGetValue(out double d) ? d : node is JsonValue s && s.TryGetValue(out string text)
                && double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsed) ? parsed : null;

        /// <summary>The app's Diagnostics of the equipment's last readings, one a type (its news).</summary>
        public static IEnumerable<JsonNode> Latest(Store store, JsonObject equipment)
        {
            var now = DateTimeOffset.Now;
            return Types(equipment).Select(t => (JsonNode)new JsonObject
            {
                ["beginDate"] = Api.Iso(now), ["endDate"] = Api.Iso(now),
                ["type"] = Views.DiagnosticType(store, t),
                ["values"] = new JsonArray(new JsonObject { ["beginDate"] = Api.Iso(now), ["duration"] = 0, ["param1"] = Reading(Store.Key(equipment), t, now) })
            }).Where(d => d["type"] != null);
        }

        private static List<string> Types(JsonObject equipment) =>
            (equipment["_diagnosticTypes"] as JsonArray)?.Select(t => (string)t).ToList() ?? new List<string>();

        private static JsonObject FindHaccp(Store store, string equipmentGuid, string diagnosticTypeGuid) =>
            store.FindBy(Store.HaccpConfigurations, h => Store.Str(h, "equipmentGuid") == equipmentGuid && Store.Str(h, "targetDiagnosticType") == diagnosticTypeGuid);

        private static JsonNode Haccp(Store store, JsonObject configuration)
        {
            var view = Views.WithDiagnosticTypes(store, Store.Public(configuration)).AsObject();
            view["equipment"] = new JsonObject { ["href"] = "v7/equipment/" + Store.Str(configuration, "equipmentGuid") };
            return view;
        }

        /// <summary>
        /// The reading of a type at an instant: temperatures wave around the HACCP middle
        /// (cabinet probe around 4 °C, evaporator -6 °C, product probe of the freezer -18 °C), states switch now and then,
        /// signal around -70 dBm, set point 4.
        /// </summary>
        public static double Reading(string equipmentGuid, string typeGuid, DateTimeOffset at)
        {
            var minutes = at.ToUnixTimeSeconds() / 60.0;
            var noise = Access.Noise(equipmentGuid + typeGuid + (long)(minutes / 5)) - 0.5;
            switch (typeGuid)
            {
                case DOOR: return noise > 0.42 ? 1 : 0;
                case DEFROST: return (long)(minutes / 20) % 18 == 0 ? 1 : 0;
                case SIGNAL: return Math.Round(-70 + 10 * noise);
                case SETPOINT: return 4;
            }
            var middle = typeGuid.EndsWith("3") ? -18 : typeGuid.EndsWith("2") ? -6 : 4;
            return Math.Round(middle + 1.5 * Math.Sin(minutes / 90) + noise, 1);
        }

        private static JsonObject Aggregate(string equipmentGuid, string typeGuid, JsonNode aggregation, DateTimeOffset begin, DateTimeOffset end)
        {
            var function = aggregation["aggregationFunction"] is JsonValue v && v.TryGetValue(out int i) ? Aggregations[i] : (string)aggregation["aggregationFunction"];
            var samples = Enumerable.Range(0, 60).Select(k => Reading(equipmentGuid, typeGuid, begin + (end - begin) * k / 59)).ToList();
            double value = function switch
            {
                "SUM" => samples.Sum(), "COUNT" => samples.Count, "MIN" => samples.Min(), "AVG" => Math.Round(samples.Average(), 1),
                "MAX" => samples.Max(), "FIRST" => samples[0], _ => samples[^1]
            };
            var result = aggregation.DeepClone().AsObject();
            result["data"] = new JsonObject { ["beginDate"] = Api.Iso(end), ["param1"] = value };
            return result;
        }
    }
}
