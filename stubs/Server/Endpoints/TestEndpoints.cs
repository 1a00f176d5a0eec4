// Stand-in for the app's back-end: one device test in full (v7/tests/...) and the certification of
// installation tests. The tests are the records of "deviceTests"; what a test found on the
// equipment (dispensers, flowmeters, consumptions) is computed from the equipment's planogram.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class TestEndpoints
    {
        private const string INSTALLATION = "INSTALLATION_TEST", READINGS = "TEST_READINGS", FLOWMETER = "FLOWMETER_TESTS";

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet(Paths.INSTALLATION_TEST, (string guid) =>
                Find(store, guid, INSTALLATION) is { } t ? Api.Json(InstallationTest(store, t)) : Api.NotFound("Installation test"));

            app.MapGet(Paths.READING_TEST, (string guid) =>
                Find(store, guid, READINGS) is { } t ? Api.Json(ReadingTest(store, t)) : Api.NotFound("Reading test"));

            app.MapGet(Paths.FLOWMETER_TEST, (string guid) =>
                Find(store, guid, FLOWMETER) is { } t ? Api.Json(ReadingTest(store, t)) : Api.NotFound("Flowmeter test"));

            // The certification of the test ("_certification" of its record), when it has one.
            app.MapGet(Paths.TEST_CERTIFICATION, (string guid) =>
            {
                var test = Find(store, guid, INSTALLATION);
                if (test == null)
                    return Api.NotFound("Installation test");
                return test["_certification"] is JsonObject c ? Api.Json(Store.Copy(c)) : Api.NotFound("Certification");
            });

            // Certifies a passed installation test in the caller's name; once only.
            app.MapPost(Paths.TEST_CERTIFICATION, (string guid, HttpContext context) =>
            {
                var test = Find(store, guid, INSTALLATION);
                if (test == null)
                    return Api.NotFound("Installation test");
                if (test["passed"]?.GetValue<bool>() != true)
                    return Api.Error(StatusCodes.Status409Conflict, "test_not_passed", "Only a passed test can be certified");
                if (test["_certification"] != null)
                    return Api.Error(StatusCodes.Status409Conflict, "already_certified", "The test is certified already");
                var user = Access.User(store, context);
                var now = DateTimeOffset.Now;
                var certification = new JsonObject
                {
                    ["CertificationHash"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(guid + "|" + Store.Key(user) + "|" + Api.Iso(now)))).ToLowerInvariant(),
                    ["CertificationTime"] = Api.Iso(now),
                    ["FormattedCertificationTime"] = now.ToString("yyyy-MM-dd HH:mm"),
                    ["Guid"] = Guid.NewGuid().ToString(),
                    ["Id"] = store.Where(Store.DeviceTests, t => t["_certification"] != null).Count + 1,
                    ["UserGuid"] = Store.Key(user),
                    ["UserName"] = Store.Str(user, "name"),
                    ["UserSurname"] = Store.Str(user, "surname")
                };
                store.Update(Store.DeviceTests, guid, t => t["_certification"] = certification.DeepClone());
                return Api.Json(certification);
            });
        }

        private static JsonObject Find(Store store, string guid, string type) =>
            store.Find(Store.DeviceTests, guid) is { } t && Store.Str(t, "testType") == type ? t : null;

        /// <summary>
        /// The app's DeviceInstallationTestModel: the test, the equipment's readings at the test
        /// (as Diagnostic objects), its dispensers with every valve found working, each flowmeter
        /// found active, and the certification when there is one.
        /// </summary>
        private static JsonObject InstallationTest(Store store, JsonObject test)
        {
            var view = Common(store, test);
            var equipmentGuid = Store.Str(test, "componentGuid");
            var dispensers = Dispensers(store, equipmentGuid);
            var at = Api.Date(Store.Str(test, "executionDate")) ?? DateTimeOffset.Now;
            var types = store.Find(Store.Equipment, equipmentGuid)?["_diagnosticTypes"] as JsonArray ?? new JsonArray();
            var certification = test["_certification"] as JsonObject;
            view["Diagnostics"] = new JsonArray(types.Select(t => (string)t).Select(t => (JsonNode)new JsonObject
            {
                ["beginDate"] = Api.Iso(at), ["endDate"] = Api.Iso(at),
                ["type"] = Views.DiagnosticType(store, t),
                ["values"] = new JsonArray(new JsonObject { ["beginDate"] = Api.Iso(at), ["duration"] = 0, ["param1"] = DiagnosticEndpoints.Reading(equipmentGuid, t, at) })
            }).ToArray());
            view["ActiveFlowmeters"] = new JsonArray(dispensers.Where(d => (string)d["type"] == "FLOWMETERS_BAR")
                .SelectMany(d => d["selections"].AsArray()).Select(_ => (JsonNode)true).ToArray());
            view["DispenserValveStates"] = new JsonArray(dispensers.Select(d => (JsonNode)new JsonObject
            {
                ["Index"] = (int)d["index"], ["SelectionsNumber"] = d["selections"].AsArray().Count,
                ["SelectionsState"] = new JsonArray(d["selections"].AsArray().Select(_ => (JsonNode)true).ToArray())
            }).ToArray());
            view["NumberOfDispenser"] = dispensers.Count;
            view["MaxDispensersValveCount"] = dispensers.Select(d => d["selections"].AsArray().Count).DefaultIfEmpty(0).Max();
            view["FlowmeterTestConsumptions"] = new JsonArray();
            view["Certified"] = certification != null;
            view["CertificationDate"] = certification?["FormattedCertificationTime"]?.DeepClone();
            view["CertificationGuid"] = certification?["Guid"]?.DeepClone();
            view["CertifiedByUser"] = certification == null ? null : (Store.Str(certification, "UserName") + " " + Store.Str(certification, "UserSurname")).Trim();
            view["CertifiedByUserGuid"] = certification?["UserGuid"]?.DeepClone();
            view["HashCode"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Store.Public(test).ToJsonString()))).ToLowerInvariant();
            view["Result"] = new JsonObject();
            view["SolutionActionLink"] = null;
            view["StillInstalledOnComponent"] = Views.Current(store, Store.DeviceInstallations, "device", Store.Str(test, "deviceGuid")) is { } i
                                                && Store.Str(i, "equipment") == equipmentGuid;
            return view;
        }

        /// <summary>
        /// The app's ConsumptionReadingTest: the test's readings, and per dispenser of the
        /// equipment what each selection poured during the test.
        /// </summary>
        private static JsonObject ReadingTest(Store store, JsonObject test)
        {
            var view = Common(store, test);
            var equipmentGuid = Store.Str(test, "componentGuid");
            view["Diagnostics"] = test["diagnostics"]?.DeepClone() ?? new JsonArray();
            view["UseSyrup"] = test["useSyrup"]?.GetValue<bool>() == true;
            view["ComponentConsumptions"] = new JsonArray(Dispensers(store, equipmentGuid).Select(d => (JsonNode)new JsonObject
            {
                ["ComponentIndex"] = (int)d["index"],
                ["ComponentLogo"] = d["selections"].AsArray().Select(s => s["recipe"] as JsonObject).FirstOrDefault(r => r != null) is { } recipe
                    ? new JsonObject { ["Href"] = Store.Str(recipe, "logo") } : null,
                ["ComponentType"] = (string)d["type"],
                ["ConsumptionTests"] = new JsonArray(d["selections"].AsArray().Select(s => (JsonNode)new JsonObject
                {
                    ["Selection"] = (int)s["column"],
                    ["Recipe"] = Store.Str(s["recipe"] as JsonObject, "name"),
                    ["Quantity"] = s["recipe"] == null ? 0 : Math.Round(0.2 + 0.3 * Access.Noise(Store.Key(test) + s["column"]), 2),
                    ["UnitOfMeasure"] = "LITRE"
                }).ToArray())
            }).ToArray());
            return view;
        }

        /// <summary>The fields every test carries, named as the app's test models.</summary>
        private static JsonObject Common(Store store, JsonObject test) => new JsonObject
        {
            ["Guid"] = Store.Key(test),
            ["DeviceGuid"] = Store.Str(test, "deviceGuid"),
            ["ComponentGuid"] = Store.Str(test, "componentGuid"),
            ["ComponentCode"] = Store.Str(test, "componentCode"),
            ["ComponentDummy"] = test["componentDummy"]?.GetValue<bool>() == true,
            ["TestType"] = Store.Str(test, "testType"),
            ["Passed"] = test["passed"]?.GetValue<bool>() == true,
            ["ExecutionDateFormatted"] = Store.Str(test, "executionDateFormatted")
        };

        /// <summary>The dispensers of the equipment's planogram, recipes in place (none without one).</summary>
        private static List<JsonObject> Dispensers(Store store, string equipmentGuid)
        {
            var planogram = store.FindBy(Store.Planograms, p => Store.Str(p, "equipmentGuid") == equipmentGuid);
            var dispensers = planogram?["dispensers"]?.AsArray().Select(d => d.AsObject()).ToList() ?? new List<JsonObject>();
            foreach (var selection in dispensers.SelectMany(d => d["selections"].AsArray()))
                if (selection["recipe"] is JsonObject recipe)
                    selection["recipe"] = Store.Public(store.Find(Store.Recipes, Store.Str(recipe, "guid")));
            return dispensers;
        }
    }
}
