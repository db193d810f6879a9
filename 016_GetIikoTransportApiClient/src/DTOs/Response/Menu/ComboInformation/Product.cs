using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ComboInformation
{
    /// <summary>
    /// Product allowed in a combo group. A null SizeId means no specific size is bound.
    /// ForbiddenModifiers lists modifier ids that may not be added to this product within the
    /// combo.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Внутренний идентификатор продукта iiko.
        /// </summary>
        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        /// <summary>
        /// Внутренний идентификатор размера iiko. Может быть null.
        /// </summary>
        [JsonProperty("sizeId")]
        public Guid? SizeId { get; set; }

        /// <summary>
        /// Список запрещенных на комбо модификаторов.
        /// </summary>
        [JsonProperty("forbiddenModifiers")]
        public List<Guid> ForbiddenModifiers { get; set; }

        /// <summary>
        /// Модификатор цены.
        /// </summary>
        [JsonProperty("priceModificationAmount")]
        public decimal PriceModificationAmount { get; set; }
    }
}
