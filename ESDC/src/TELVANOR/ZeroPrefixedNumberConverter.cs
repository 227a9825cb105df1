using Newtonsoft.Json;
using System;

namespace TELVANOR
{
    /// <summary>
    /// Reads integers that carry leading zeros. For example, "007" becomes 7.
    /// </summary>
    public class ZeroPrefixedNumberConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(int) || objectType == typeof(long);  // Apply only for integers
        }

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // A JSON null token has a null Value and throws here.
            string stringValue = reader.Value.ToString();

            // If the value starts with "0", its leading zeros are dropped: the target is a number, not a string
            if (stringValue.StartsWith("0"))
            {
                // "000" trims to "", and PadLeft restores "0". A value outside the range of int or
                // long throws an OverflowException, and non-digits throw a FormatException.
                return Convert.ChangeType(stringValue.TrimStart('0').PadLeft(1, '0'), objectType);
            }

            // Otherwise, parse it as an integer (or long)
            return Convert.ChangeType(stringValue, objectType);
        }

        /// <summary>
        /// CanWrite stays true, so serialising an int or long through this converter throws.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();  // No need to implement WriteJson
        }
    }
}
