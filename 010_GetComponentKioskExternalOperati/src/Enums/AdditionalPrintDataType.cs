using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Тип данных для печати
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AdditionalPrintDataType
    {
        /// <summary>
        /// Текст
        /// </summary>
        Text,
        /// <summary>
        /// Изображение qr-кода
        /// </summary>
        Qr,
        /// <summary>
        /// Изображение
        /// </summary>
        Image
    }
}
