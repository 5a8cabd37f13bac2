/*
 * JSON shape of one product module, mapping its Name and ProductCode keys.
 */
using Newtonsoft.Json;

namespace DraleRen.Models.Json.Product
{
    public class ModuleModel
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }
    }
}
