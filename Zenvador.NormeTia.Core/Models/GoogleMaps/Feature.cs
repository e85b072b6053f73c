/*
 * One map feature with a type, a geometry, properties and a Guid id, plus a helper that reads a
 * JSON array of features.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Zenvador.NormeTia.Core.Models.GoogleMaps
{
   

    public class Feature
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("geometry")]
        public Geometry Geometry { get; set; }

        [JsonProperty("properties")]
        public Properties Properties { get; set; }

        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Expects a top-level JSON array and parses it with Converter.Settings, so nested
        /// coordinates go through the registered coordinate converters.
        /// </summary>
        public static List<Feature> FromJson(string json) => JsonConvert.DeserializeObject<List<Feature>>(json, Zenvador.NormeTia.Core.Models.GoogleMaps.Converter.Settings);
    }
}
