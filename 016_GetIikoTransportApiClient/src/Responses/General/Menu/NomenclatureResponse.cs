using Get.IikoTransportApiClient.DTOs.Response.Menu.Nomenclature;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Menu
{
    /// <summary>
    /// Получение номенклатуры
    /// </summary>
    public class NomenclatureResponse
    {
        /// <summary>
        /// Json.NET needs a constructor it can call with no arguments. Every list stays null until
        /// the JSON fills it, and Revision stays 0 when "revision" is absent.
        /// </summary>
        public NomenclatureResponse()
        {

        }

        /// <summary>
        /// Группы
        /// </summary>
        [JsonProperty("groups")]
        public List<Group> Groups;

        /// <summary>
        /// Категории продуктов
        /// </summary>
        [JsonProperty("productCategories")]
        public List<ProductCategory> ProductCategories;

        /// <summary>
        /// Продукты
        /// </summary>
        [JsonProperty("products")] 
        public List<ProductInfo> Products;

        /// <summary>
        /// Размеры
        /// </summary>
        [JsonProperty("sizes")] 
        public List<Size> Sizes;

        /// <summary>
        /// Текущая версия папки (с группами).
        /// </summary>
        [JsonProperty("revision")]
        public long Revision;
    }
}
