using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Тип верификации
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [DefaultValue(Unknown)]
    public enum VerificationType
    {
        /// <summary>
        /// Тестовая верификация
        /// </summary>
        Test = -2,
        /// <summary>
        /// Неизвестный тип
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Верификация по смс
        /// </summary>
        Sms,
        /// <summary>
        /// Верификация по пин-коду
        /// </summary>
        Pin,
        /// <summary>
        /// Верификация по приложению
        /// </summary>
        App,
        /// <summary>
        /// Верификация не требуется
        /// </summary>
        None
    }
}
