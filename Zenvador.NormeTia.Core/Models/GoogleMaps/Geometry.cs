/*
 * Geometry of a feature: a type string and a coordinates list whose items may be numbers or nested
 * lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zenvador.NormeTia.Core.Models.GoogleMaps
{

    public class Geometry
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("coordinates")]
        public List<GeometryCoordinate> Coordinates { get; set; }
    }
}
