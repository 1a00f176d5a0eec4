// Stand-in for the app's back-end: JSON Patch (RFC 6902 add, remove, replace) on a stored record.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Telneria.Server
{
    public static class JsonPatch
    {
        /// <summary>
        /// Applies the operations in order. Missing objects on the way are created (a patch of
        /// "/recipe/guid" on a null recipe makes {"guid"}); "-" appends to an array.
        /// </summary>
        public static void Apply(JsonNode target, JsonNode operations)
        {
            foreach (var operation in operations?.AsArray() ?? new JsonArray())
            {
                var op = (string)operation["op"];
                var path = ((string)operation["path"] ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Replace("~1", "/").Replace("~0", "~")).ToArray();
                if (path.Length == 0)
                    throw new FormatException("JSON Patch path is empty");

                var parent = target;
                foreach (var step in path.Take(path.Length - 1))
                    parent = Child(parent, step);

                var last = path[^1];
                var value = operation["value"]?.DeepClone();
                if (parent is JsonArray array)
                {
                    if (last == "-")
                        array.Add(value);
                    else if (op == "remove")
                        array.RemoveAt(int.Parse(last));
                    else if (op == "add")
                        array.Insert(int.Parse(last), value);
                    else
                        array[int.Parse(last)] = value;
                }
                else if (op == "remove")
                    parent.AsObject().Remove(last);
                else
                    parent[last] = value;
            }
        }

        private static JsonNode Child(JsonNode parent, string step)
        {
            if (parent is JsonArray array)
                return array[int.Parse(step)];
            var o = parent.AsObject();
            if (o[step] == null)
                o[step] = new JsonObject();
            return o[step];
        }
    }
}
