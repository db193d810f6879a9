using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Enums
{
    /// <summary>
    /// Описывает, в какой точке плагин просит верифицировать гостя
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [DefaultValue(Unknown)]
    public enum VerificationPointType
    {
        /// <summary>
        /// Неизвестный тип
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Верификация не требуется
        /// </summary>
        None,
        /// <summary>
        /// Верификация по смс при аутентификации
        /// </summary>
        OnAuth,
        /// <summary>
        /// Верификация по смс при оплате
        /// </summary>
        OnPay,
    }
}
