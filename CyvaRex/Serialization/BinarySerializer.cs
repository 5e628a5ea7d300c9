/*
 * Turns objects into UTF-8 JSON bytes and back. IncludeFields makes public fields round-trip as
 * well as properties.
 */
using System.Text.Json;

namespace CyvaRex.Serialization
{
    public static class BinarySerializer
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static byte[] SerializeAsBytes(object obj)
        {
            // Uses the runtime type, so members of a derived type are written too.
            return JsonSerializer.SerializeToUtf8Bytes(obj, obj.GetType(), Options);
        }

        public static T DeserializeAs<T>(this byte[] bytes)
        {
            return JsonSerializer.Deserialize<T>(bytes, Options);
        }
    }
}
