/*
 * Order statuses, written to and read from JSON as their member names, such as "OnWay", rather
 * than as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.IikoTransportApiClient.DTOs.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum OrderStatusTypes
{
    Unconfirmed,
    WaitCooking,
    ReadyForCooking,
    CookingStarted,
    CookingCompleted,
    Waiting,
    OnWay,
    Delivered,
    Closed,
    Cancelled
}
