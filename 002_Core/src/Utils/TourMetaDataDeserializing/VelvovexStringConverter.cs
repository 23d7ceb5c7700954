/*
 * Reads a JSON value into StringI18n. A plain string fills Value, and any other token is read as a
 * string-to-string object into Values. Writing is not supported.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Utils.TourMetaDataDeserializing {
    public class VelvovexStringConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            return reader.ValueType == typeof(string)
                ? new StringI18n() {Value = serializer.Deserialize<string>(reader)}
                : new StringI18n() {Values = serializer.Deserialize<Dictionary<string,string>>(reader)};
        }

        public override bool CanConvert(Type objectType) {
            // Matches both the plain and the nullable form, so nullable fields use this converter
            // too.
            return objectType == typeof(StringI18n) || objectType == typeof(StringI18n?);
        }
    }
}
