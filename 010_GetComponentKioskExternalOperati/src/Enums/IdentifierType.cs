using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Тип идентификации
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IdentifierType
    {
        /// <summary>
        /// Неверный идентификатор
        /// </summary>
        INVALID = 0,

        /// <summary>
        /// Гуид гостя из группы
        /// </summary>
        ID,

        /// <summary>
        /// Телефон
        /// </summary>
        PHONE,

        /// <summary>
        /// Карта
        /// </summary>
        CARD
    }
}
