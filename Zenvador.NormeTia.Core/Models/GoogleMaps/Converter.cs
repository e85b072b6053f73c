/*
 * Shared Json.NET settings used by Feature.FromJson and Serialize.ToJson, so reading and writing
 * features go through the same converters.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zenvador.NormeTia.Core.Models.GoogleMaps
{
    static internal class Converter
    {
        /// <summary>
        /// Metadata keys such as $type are not processed, and date-like strings are not parsed into
        /// dates during reading. ISO dates that have no zone are taken as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                GeometryCoordinateConverter.Singleton,
                CoordinateCoordinateConverter.Singleton,
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
