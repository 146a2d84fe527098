using Newtonsoft.Json;

namespace FENLARIA.SL
{
    /// <summary>
    /// Reads a JSON number or string into a string property and writes the string back.
    /// </summary>
    public class IntToStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(string);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value as string);
        }
    }
}
