using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Тип данных для доп. информации
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AdditionalInfoDataType
    {
        /// <summary>
        /// Отсутствует
        /// </summary>
        None,

        /// <summary>
        /// Информация для продукта
        /// </summary>
        Product,

        /// <summary>
        /// Информация для комбо
        /// </summary>
        Combo,

        /// <summary>
        /// Сырые данные
        /// </summary>
        Raw,
        
        /// <summary>
        /// Картинка
        /// </summary>
        Image
    }
}
