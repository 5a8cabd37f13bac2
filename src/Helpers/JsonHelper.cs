/*
 * Reads JSON stored as WPF application resources, found by a relative pack URI, with
 * Newtonsoft.Json. One method deserializes a whole Settings object. The other deserializes a
 * product list and picks the entry that matches the version and product name in Program.Settings.
 */
using DraleRen.Models.Json;
using DraleRen.Models.Settings;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Windows;

namespace DraleRen.Helpers
{
    public class JsonHelper
    {

        public static Settings ReadFromResource(string sourcePath)
        {
            var serializer = new JsonSerializer();
            var stream = Application.GetResourceStream(new System.Uri(sourcePath, System.UriKind.Relative))?.Stream;
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<Settings>(reader);
            }
        }

        public static ProductModel ReadProductsFromResource(string sourcePath)
        {
            var product = new ProductModel();

            var serializer = new JsonSerializer();
            var stream = Application.GetResourceStream(new System.Uri(sourcePath, System.UriKind.Relative))?.Stream;
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                var productList = serializer.Deserialize<ProductListModel>(reader);

                if (productList != null && productList.Products.Count > 0)
                {
                    // Matching ignores case on both Version and ProductName. When no entry
                    // matches, FirstOrDefault gives null, so the caller gets null instead of the
                    // empty ProductModel made above; that empty model is returned only when the
                    // list is null or has no products.
                    product = productList.Products.FirstOrDefault(x =>
                        x.Version.ToLower().Equals(Program.Settings.Version.ToLower()) &&
                        x.ProductName.ToLower().Equals(Program.Settings.ProductName.ToLower()));
                }
            }

            return product;
        }
    }
}
