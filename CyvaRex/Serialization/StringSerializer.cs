/*
 * JSON text counterpart of BinarySerializer. It shares that class's Options, so both treat fields
 * the same way.
 */
using System.Text.Json;

namespace CyvaRex.Serialization
{
    public static class StringSerializer
    {
        public static string SerializeAsString(this object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), BinarySerializer.Options);
        }

        public static T DeserializeAs<T>(string text)
        {
            return JsonSerializer.Deserialize<T>(text, BinarySerializer.Options);
        }
    }
}
