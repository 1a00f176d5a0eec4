// Stand-in for the app's back-end: who is calling, what they see, and the records' geography.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Telneria.Server
{
    public static class Access
    {
        public const string MANUFACTURER_TYPE = "99022df4-1c86-4f9b-b720-ddd14a9563f8";

        /// <summary>The user whose token made the call.</summary>
        public static JsonObject User(Store store, HttpContext context) => store.Find(Store.Users, Api.UserGuid(context));

        public static JsonObject Company(Store store, HttpContext context) =>
            store.Find(Store.Companies, Store.Str(User(store, context), "company"));

        /// <summary>
        /// Which owners' records the caller's lists show: its company's and its customers'
        /// (companies whose parent it is); a manufacturer sees everything.
        /// </summary>
        public static Func<string, bool> Owners(Store store, HttpContext context)
        {
            var company = Company(store, context);
            if (Store.Str(company, "typeGuid") == MANUFACTURER_TYPE)
                return _ => true;
            var guid = Store.Key(company);
            var owners = store.Where(Store.Companies, c => Store.Key(c) == guid || Store.Str(c, "parentGuid") == guid)
                .Select(Store.Key).ToHashSet();
            return owner => owner != null && owners.Contains(owner);
        }

        /// <summary>The position of the location an equipment is installed at now, or null.</summary>
        public static JsonNode EquipmentPosition(Store store, string equipmentGuid)
        {
            var installation = Views.Current(store, Store.EquipmentInstallations, "core", equipmentGuid);
            var plant = store.Find(Store.Plants, Store.Str(installation, "plant"));
            return store.Find(Store.Locations, Store.Str(plant, "location"))?["core"]?["geoPosition"];
        }

        /// <summary>Great-circle distance in km (null when either point is missing).</summary>
        public static double? Km(JsonNode a, double? lat, double? lon)
        {
            if (a == null || lat == null || lon == null)
                return null;
            double R(double d) => d * Math.PI / 180;
            var lat1 = (double)a["latitude"];
            var lon1 = (double)a["longitude"];
            var h = Math.Pow(Math.Sin(R((double)lat - lat1) / 2), 2) +
                    Math.Cos(R(lat1)) * Math.Cos(R((double)lat)) * Math.Pow(Math.Sin(R((double)lon - lon1) / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(h));
        }

        /// <summary>
        /// Orders records by the app's sort parameter: "+position(45.46,9.19)" (nearest first,
        /// "-" farthest), "+guid"; other keys keep the order.
        /// </summary>
        public static IEnumerable<JsonObject> Sort(IEnumerable<JsonObject> items, string sort, Func<JsonObject, JsonNode> position)
        {
            if (string.IsNullOrEmpty(sort))
                return items;
            var key = sort.TrimStart('+', '-', ' ');
            var descending = sort.StartsWith("-");
            if (key.StartsWith("position(") && key.TrimEnd(')').Substring(9).Split(',') is { Length: 2 } p &&
                double.TryParse(p[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lat) &&
                double.TryParse(p[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lon))
            {
                double Distance(JsonObject o) => Km(position(o), lat, lon) ?? double.MaxValue;
                return descending ? items.OrderByDescending(Distance) : items.OrderBy(Distance);
            }
            if (key.StartsWith("guid"))
                return descending ? items.OrderByDescending(Store.Key) : items.OrderBy(Store.Key);
            return items;
        }

        /// <summary>A number from 0 to 1 that is the same for the same text at every run.</summary>
        public static double Noise(string text)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (var c in text)
                    h = (h ^ c) * 16777619;
                return (h % 10000) / 10000.0;
            }
        }
    }
}
