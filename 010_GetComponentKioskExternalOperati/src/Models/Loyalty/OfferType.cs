using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Models.Loyalty
{
    /// <summary>
    /// Тип товара/подарка
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OfferType
    {
        /// <summary>
        /// Товар
        /// </summary>
        Good
    }
}
