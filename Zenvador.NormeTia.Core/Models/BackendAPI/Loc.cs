/*
 * Holds one location reading. Each property has a single-letter JSON name, so Json.NET writes and
 * reads its value under the letters A to H rather than under the C# property name.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Zenvador.NormeTia.Core.Models.BackendAPI
{
    /// <summary>
    /// Last location entity
    /// </summary>
    public class Loc
    {
        [JsonProperty(PropertyName = "A")]
        public double? Accuracy { get; set; }
        [JsonProperty(PropertyName = "B")]
        public double? Altitude { get; set; }

        [JsonProperty(PropertyName = "C")]
        public double? Course { get; set; }

        /// <summary>
        /// IsFromMockProvider is a plain bool, so a missing "D" key leaves it false.
        /// </summary>
        [JsonProperty(PropertyName = "D")]
        public bool IsFromMockProvider { get; set; }

        /// <summary>
        /// Latitude, Longitude and Timestamp are non-nullable, unlike the other readings, so each
        /// reading always has a position and a time.
        /// </summary>
        [JsonProperty(PropertyName = "E")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "F")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "G")]
        public double? Speed { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the reading's UTC offset along with the time.
        /// </summary>
        [JsonProperty(PropertyName = "H")]
        public DateTimeOffset Timestamp { get; set; }
    }
}
