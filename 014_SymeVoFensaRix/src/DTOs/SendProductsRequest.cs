/*
 * Builds the product catalogue payload: the organization id from the plugin's terminal group, the
 * version of the plugin's assembly, and one flat entry per product with its category.
 * SendProductsRequest turns the incoming product list into ProductFofSend entries. The
 * parameterless constructors let the types be created empty.
 */
using Resto.Front.Api.Data.Assortment;
using System.Collections.Generic;
using System.Reflection;
using Resto.Front.Api;
using Newtonsoft.Json;

namespace SymeVo.FensaRix.DTOs
{
    class SendProductsRequest
    {
        [JsonProperty("OrganizationId")]
        public string OrganizationId;

        [JsonProperty("PluginVersion")]
        public string PluginVersion;

        [JsonProperty("Products")]
        public List<ProductFofSend> Products;

        public SendProductsRequest() { }

        /// <summary> Request constructor. </summary>
        /// <param name="products"> List of product to send. </param>
        public SendProductsRequest(List<IProduct> products)
        {
            OrganizationId = FensaRixPlugin.TerminalsGroup.Id.ToString();
            // Reads the version from the assembly that contains FensaRixPlugin, not from the
            // calling assembly.
            PluginVersion = Assembly.GetAssembly(typeof(FensaRixPlugin)).GetName().Version.ToString();
            Products = GetProducts(products);
        }

        /// <summary> Create list of product to send. </summary>
        /// <param name="products"> List of product to send. </param>
        /// <returns> List of product to send. </returns>
        private List<ProductFofSend> GetProducts(List<IProduct> products)
        {
            var result = new List<ProductFofSend>();

            // Keeps the input order. An empty list yields an empty Products list, and a null list
            // throws here.
            foreach (var product in products)
            {
                result.Add(new ProductFofSend(product));
               
            }

            return result;
        }
    }

    class ProductFofSend 
    {
        public ProductFofSend() { }

        public ProductFofSend(IProduct product)
        {
            ProductId = product.Id.ToString();
            ProductName = product.Name;
            // The null-conditional covers the whole chain, so a product without a category gets
            // null for both CategoryId and CategoryName.
            CategoryId = product.Category?.Id.ToString();
            CategoryName = product.Category?.Name;
           
        }

        [JsonProperty("ProductId")]
        public string ProductId;

        [JsonProperty("ProductName")]
        public string ProductName;

        [JsonProperty("CategoryId")]
        public string CategoryId;

        [JsonProperty("CategoryName")]
        public string CategoryName;
    }
}
