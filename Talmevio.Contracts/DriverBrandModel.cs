/*
 * Groups driver model names by brand and keeps a set of brands, serialized as brandModels and
 * brands.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talmevio.Contracts
{
    public class DriverBrandModel 
    {
        [JsonProperty(PropertyName = "brandModels")]
        public Dictionary<string, HashSet<string>> BrandModels { get; } = new Dictionary<string, HashSet<string>>();

        [JsonProperty(PropertyName = "brands")]
        public HashSet<string> Brands { get; } = new HashSet<string>();
    }
}
