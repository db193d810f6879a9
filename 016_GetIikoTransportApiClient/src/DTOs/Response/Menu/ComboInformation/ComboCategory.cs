using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ComboInformation
{
    /// <summary>
    /// Category that combo specifications point to through ComboSpecification.CategoryId.
    /// </summary>
    public class ComboCategory
    {
        /// <summary>
        /// Внутренний идентификатор категории комбо iiko.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Название категории комбо.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
