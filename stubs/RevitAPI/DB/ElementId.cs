// Plain stand-in for Revit's API: element ids, compared by value and stored as plain numbers.
using System;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    [JsonConverter(typeof(ElementIdConverter))]
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public ElementId(int id)
        {
            IntegerValue = id;
        }

        /// <summary>
        /// The long is cast to int, so a value outside the int range wraps, unlike Revit, which
        /// keeps the full 64-bit value.
        /// </summary>
        public ElementId(long id) : this((int)id)
        {
        }

        public ElementId(BuiltInCategory category) : this((int)category)
        {
        }

        public int IntegerValue { get; }

        public long Value => IntegerValue;

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);

        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    internal class ElementIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ElementId);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : new ElementId(Convert.ToInt32(reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((ElementId)value).IntegerValue);
        }
    }
}
