/*
 * How a tag is shown, serialized to JSON by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TagDisplayType
    {
        Text = 0,
        Image = 1
    }
}
