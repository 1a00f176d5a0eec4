/*
 * Sends a patch as a bare JSON array of operations rather than as an object with a list member:
 * the nested converter writes and reads the list directly. Each JsonPatchValue carries one
 * operation, its target path and an optional value, with the operation written as a lowercase
 * word.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Telneria.Models.Api
{
    /// <summary>
    /// A JSON Patch document (RFC 6902): the operations, sent as a JSON array.
    /// </summary>
    [JsonConverter(typeof(JsonPatchConverter))]
    public class JsonPatch
    {
        public List<JsonPatchValue> list { get; set; } = new List<JsonPatchValue>();

        private class JsonPatchConverter : JsonConverter<JsonPatch>
        {
            public override void WriteJson(JsonWriter writer, JsonPatch value, JsonSerializer serializer)
            {
                // Only the list is serialized, so a patch with no operations becomes [].
                serializer.Serialize(writer, value.list);
            }

            public override JsonPatch ReadJson(JsonReader reader, System.Type objectType, JsonPatch existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                // Reading expects a JSON array at the reader's position and wraps it in a new
                // patch.
                return new JsonPatch { list = serializer.Deserialize<List<JsonPatchValue>>(reader) };
            }
        }
    }

    [DataContract]
    public class JsonPatchValue
    {
        public enum OpType
        {
            [EnumMember(Value = "add")] ADD,
            [EnumMember(Value = "remove")] REMOVE,
            [EnumMember(Value = "replace")] REPLACE
        }

        public JsonPatchValue()
        {
        }

        public JsonPatchValue(OpType op, string path, object value = null)
        {
            this.op = op;
            this.path = path;
            this.value = value;
        }

        /// <summary>
        /// StringEnumConverter honours EnumMember, so REPLACE is written as "replace" rather than
        /// as a number.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public OpType op { get; set; }

        [DataMember]
        public string path { get; set; }

        [DataMember]
        public object value { get; set; }
    }
}
