/*
 * Newtonsoft.Json shapes for a product list: a root with a Products array, where each product has
 * a name, a version and its module entries.
 */
using Newtonsoft.Json;

using System.Collections.Generic;
using DraleRen.Models.Json.Product;

namespace DraleRen.Models.Json
{
    public class ProductModel
    {
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }

        [JsonProperty("Version")]
        public string Version { get; set; }

        [JsonProperty("Modules")]
        public List<ModuleModel> Modules { get; set; }
    }

    public class ProductListModel
    {
        [JsonProperty("Products")]
        public List<ProductModel> Products { get; set; }
    }
}
