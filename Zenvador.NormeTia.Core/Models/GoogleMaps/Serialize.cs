/*
 * Extension method that writes a feature list to JSON with the same settings Feature.FromJson
 * reads with.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zenvador.NormeTia.Core.Models.GoogleMaps
{
    public static class Serialize
    {
        public static string ToJson(this List<Feature> self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }
}
