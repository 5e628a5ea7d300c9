/*
 * Small helpers for copying styles and lists and for reordering list items.
 */
using System.Collections.Generic;
using CyvaRex.Serialization;
using CyvaRex.Subtitle;

namespace CyvaRex.Extensions
{
    public static class Extensions
    {
        // A deep copy: changing the copy's colours leaves the style as it was
        public static SubtitleStyle Copy(this SubtitleStyle style)
        {
            // Round-trips the style through JSON, so only the members the serializer writes are
            // copied.
            return BinarySerializer.SerializeAsBytes(style).DeserializeAs<SubtitleStyle>();
        }

        public static List<T> Clone<T>(this List<T> list)
        {
            // Shallow copy: the new list shares its items with the original.
            return new List<T>(list);
        }

        public static void MoveItemAtIndexToFront<T>(this List<T> list, int index)
        {
            // For example, [a, b, c] with index 2 becomes [c, a, b].
            T item = list[index];
            list.RemoveAt(index);
            list.Insert(0, item);
        }
    }
}
