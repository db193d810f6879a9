/*
 * Reasons an item is on a stop list, serialized to JSON as member names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StopListLocationReason
    {
        StopListIikoFront = 0,
        NotAllowedForSaleOnCurrentTerminal = 1,
        MarkingProductInvalidGtinCode = 2,
        MarkingProductInvalidVolume = 3,
        DisableBySchedule = 4
    }
}
