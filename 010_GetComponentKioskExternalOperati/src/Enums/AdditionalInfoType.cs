using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Тип доп. информации
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AdditionalInfoType
    {
        /// <summary>
        /// Информация к подарочному товару (мини предпросмотр)
        /// </summary>
        AwardProductPopup,

        /// <summary>
        /// Модальное окно
        /// </summary>
        Popup,

        /// <summary>
        /// Выдвижная шторка
        /// </summary>
        Drawer,

        /// <summary>
        /// Селектор страниц
        /// </summary>
        Page
    }
}
