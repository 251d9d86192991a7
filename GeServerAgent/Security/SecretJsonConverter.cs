/*
 * Lets SecretInt and SecretLong fields appear in JSON as bare numbers: reading deserializes an int
 * or long and wraps it, and writing unwraps Value.
 */
using System;
using Newtonsoft.Json;

namespace GeServerAgent.Security
{
    /// <summary>Reads and writes a secret value as its plain JSON number.</summary>
    public class SecretJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(SecretInt) || objectType == typeof(SecretLong);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null field instead of a wrapped zero.
            if (reader.TokenType == JsonToken.Null) return null;
            if (objectType == typeof(SecretInt)) return new SecretInt(serializer.Deserialize<int>(reader));
            // Any type other than SecretInt is read as a long.
            return new SecretLong(serializer.Deserialize<long>(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Objects of neither type are written as null.
            if (value is SecretInt i) writer.WriteValue(i.Value);
            else if (value is SecretLong l) writer.WriteValue(l.Value);
            else writer.WriteNull();
        }
    }
}
