// Stand-in for the app's back-end: sales, made from each equipment's daily average per product
// (collection "sales"), the same for the same day at every run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telneria.Server
{
    public static class Sales
    {
        /// <summary>The products an equipment sells, with their average units a day.</summary>
        public static Dictionary<string, double> Products(Store store, string equipmentGuid) =>
            (store.FindBy(Store.Sales, s => Store.Str(s, "equipmentGuid") == equipmentGuid)?["products"] as JsonObject)?
            .ToDictionary(p => p.Key, p => (double)p.Value) ?? new Dictionary<string, double>();

        /// <summary>Units of a product sold from from to to (not past now).</summary>
        public static double Units(string equipmentGuid, string product, double perDay, DateTimeOffset from, DateTimeOffset to)
        {
            if (to > DateTimeOffset.Now)
                to = DateTimeOffset.Now;
            double total = 0;
            for (var day = new DateTimeOffset(from.Date, from.Offset); day < to; day = day.AddDays(1))
            {
                var start = day < from ? from : day;
                var end = day.AddDays(1) > to ? to : day.AddDays(1);
                var weekend = day.DayOfWeek is DayOfWeek.Friday or DayOfWeek.Saturday ? 1.3 : 1;
                var units = perDay * weekend * (0.6 + 0.8 * Access.Noise(equipmentGuid + product + day.ToString("yyyy-MM-dd")));
                total += units * (end - start).TotalDays;
            }
            return Math.Round(total, 1);
        }

        public static double Total(Store store, string equipmentGuid, DateTimeOffset from, DateTimeOffset to) =>
            Products(store, equipmentGuid).Sum(p => Units(equipmentGuid, p.Key, p.Value, from, to));

        /// <summary>The periods from from to to of one SalePeriod.TimeGranularity (the last may end early).</summary>
        public static IEnumerable<(DateTimeOffset Start, DateTimeOffset End)> Buckets(DateTimeOffset from, DateTimeOffset to, string granularity)
        {
            Func<DateTimeOffset, DateTimeOffset> next = granularity switch
            {
                "HOURLY" => d => d.AddHours(1),
                "WEEKLY" => d => d.AddDays(7),
                "MONTHLY" => d => d.AddMonths(1),
                "QUATERLY" => d => d.AddMonths(3),
                "YEARLY" => d => d.AddYears(1),
                _ => d => d.AddDays(1)
            };
            for (var start = from; start < to; start = next(start))
                yield return (start, next(start) < to ? next(start) : to);
        }

        /// <summary>
        /// The app's Rank of an equipment by its sales since from among the equipment of domain
        /// (ALL, LOC_TYPE: same type of location, NEAR: within 2 km, IN_LOC: same location);
        /// rankValue is null when it sold nothing.
        /// </summary>
        public static JsonObject Rank(Store store, string equipmentGuid, DateTimeOffset from, string domain, string rankType)
        {
            var location = Location(store, equipmentGuid);
            var position = Access.EquipmentPosition(store, equipmentGuid);
            bool InDomain(string other)
            {
                var otherLocation = Location(store, other);
                return domain switch
                {
                    "LOC_TYPE" => Store.Str(otherLocation?["core"] as JsonObject, "type") == Store.Str(location?["core"] as JsonObject, "type"),
                    "NEAR" => Access.Km(Access.EquipmentPosition(store, other), (double?)position?["latitude"], (double?)position?["longitude"]) <= 2,
                    "IN_LOC" => Store.Key(otherLocation) == Store.Key(location),
                    _ => true
                };
            }

            var now = DateTimeOffset.Now;
            var ranking = store.All(Store.Sales).Select(s => Store.Str(s, "equipmentGuid"))
                .Where(e => e == equipmentGuid || InDomain(e))
                .Select(e => (Guid: e, Total: Total(store, e, from, now)))
                .Where(r => r.Total > 0)
                .OrderByDescending(r => r.Total).ToList();
            var index = ranking.FindIndex(r => r.Guid == equipmentGuid);
            return new JsonObject
            {
                ["rankType"] = new JsonObject
                {
                    ["over"] = domain, ["overFilter"] = null, ["type"] = "SALES",
                    ["params"] = new JsonObject { ["start"] = Api.Iso(from), ["end"] = Api.Iso(now), ["guid"] = equipmentGuid }
                },
                ["rankValue"] = index < 0 ? null : new JsonObject
                {
                    ["competitors"] = ranking.Count,
                    ["position"] = index + 1,
                    ["rank"] = ranking.Count == 1 ? 1 : 1 - (double)index / (ranking.Count - 1),
                    ["score"] = ranking[index].Total
                }
            };
        }

        private static JsonObject Location(Store store, string equipmentGuid)
        {
            var installation = Views.Current(store, Store.EquipmentInstallations, "core", equipmentGuid);
            var plant = store.Find(Store.Plants, Store.Str(installation, "plant"));
            return store.Find(Store.Locations, Store.Str(plant, "location"));
        }
    }
}
