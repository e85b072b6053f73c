/*
 * Json.NET converters for coordinate entries that mix bare numbers and arrays. Each converter
 * switches on the current token, deserialises a double or a list and casts it to its struct, which
 * holds one of the two. The outer list holds CoordinateCoordinate elements, so reading goes two
 * levels deep. Writing emits whichever member is set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Zenvador.NormeTia.Core.Models.GoogleMaps
{
    /// <summary>
    /// Reads a coordinates entry that is either a number or an array of entries.
    /// </summary>
    internal class GeometryCoordinateConverter : JsonConverter
    {
        /// <summary>
        /// The converter has no fields, so this one shared instance can serve every serialiser.
        /// </summary>
        public static readonly GeometryCoordinateConverter Singleton = new GeometryCoordinateConverter();

        /// <summary>
        /// The nullable type is accepted too. A JSON null token is not one of the cases below, so
        /// it ends in the exception.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(GeometryCoordinate) || t == typeof(GeometryCoordinate?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                    return (GeometryCoordinate)serializer.Deserialize<double>(reader);
                case JsonToken.StartArray:
                    // An array at this level becomes a list of nested entries, and each entry may
                    // itself be a number or an array of numbers.
                    return (GeometryCoordinate)serializer.Deserialize<List<CoordinateCoordinate>>(reader);
            }
            throw new JsonSerializationException("Cannot read GeometryCoordinate");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            var value = (GeometryCoordinate)untypedValue;
            // A set Double means the entry was a number; otherwise the array is written. This way
            // an entry read from JSON is written back in the same shape.
            if (value.Double != null)
                serializer.Serialize(writer, value.Double.Value);
            else
                serializer.Serialize(writer, value.AnythingArray);
        }
    }

    /// <summary>
    /// Reads a nested coordinates entry that is either a number or an array of numbers.
    /// </summary>
    internal class CoordinateCoordinateConverter : JsonConverter
    {
        public static readonly CoordinateCoordinateConverter Singleton = new CoordinateCoordinateConverter();

        public override bool CanConvert(Type t) => t == typeof(CoordinateCoordinate) || t == typeof(CoordinateCoordinate?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                    return (CoordinateCoordinate)serializer.Deserialize<double>(reader);
                case JsonToken.StartArray:
                    // This is the innermost level, so an array here must hold only numbers, as in
                    // [1.5, 2.0].
                    return (CoordinateCoordinate)serializer.Deserialize<List<double>>(reader);
            }
            throw new JsonSerializationException("Cannot read CoordinateCoordinate");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            var value = (CoordinateCoordinate)untypedValue;
            // Same rule as above: the number is written if it is set, otherwise the list of
            // doubles.
            if (value.Double != null)
                serializer.Serialize(writer, value.Double.Value);
            else
                serializer.Serialize(writer, value.DoubleArray);
        }
    }
}
