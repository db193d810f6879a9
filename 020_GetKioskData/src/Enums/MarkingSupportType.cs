using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.Enums
{
    /// <summary>
    /// Какие маркированные товары киоск умеет продавать
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MarkingSupportType
    {
        All,
        None,
        Tobacco,
        LightIndust
    }
}
