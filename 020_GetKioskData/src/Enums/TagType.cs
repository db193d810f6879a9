/*
 * Kind of tag, written to JSON as member names, not integers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TagType
    {
        Tag = 0,
        Allergen = 1,
        Filter = 2
    }
}
