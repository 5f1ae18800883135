using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Desktop.Utilities.Converters;

/// <summary>
/// Reads a decimal given as a number, as a string with a point or a comma, or as null or an empty
/// string (null); writes a number or null.
/// </summary>
public class NullableDecimalJsonConvertor : JsonConverter<decimal?>
{
    public override decimal? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;
            case JsonTokenType.Number:
                return reader.GetDecimal();
            case JsonTokenType.String:
                var text = reader.GetString()?.Trim().Replace(',', '.').Replace(" ", string.Empty);
                if (string.IsNullOrEmpty(text)) { return null; }
                if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value)) { return value; }
                break;
        }

        throw new JsonException($"Значение не является числом: {reader.TokenType}");
    }

    public override void Write(Utf8JsonWriter writer, decimal? value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
        }
        else
        {
            writer.WriteNumberValue(value.Value);
        }
    }
}
