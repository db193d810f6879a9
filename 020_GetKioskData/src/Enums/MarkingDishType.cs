using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.Enums
{
    /// <summary>
    /// Вид маркировки блюда
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MarkingDishType
    {
        None,
        Tobacco,
        LightIndust,
        MarkingDrugsPerishable
    }
}
