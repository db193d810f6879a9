/*
 * Month-parity setting, serialized to JSON as member names; Unknown, value zero, is also the
 * declared default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace Get.KioskData.Enums
{
    [DefaultValue(MonthType.Unknown)]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MonthType
    {
        Unknown = 0,
        Even = 1,
        Odd = 2,
        Any = 3
    }
}
