/*
 * Properties of a feature: a type and an optional color and radius.
 */
using Newtonsoft.Json;
using System;

namespace Zenvador.NormeTia.Core.Models.GoogleMaps
{
    public class Properties
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Color and Radius are left out of the written JSON when they are null.
        /// </summary>
        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        [JsonProperty("radius", NullValueHandling = NullValueHandling.Ignore)]
        public double? Radius { get; set; }
    }
}
