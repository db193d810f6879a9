/*
 * Lists the kitchen order stages, serialized by System.Text.Json as their names rather than as
 * numbers.
 */
using System.Text.Json.Serialization;

namespace ObriRel.WebArrivals.Core;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum KitchenOrderStatus
{
    New,
    CookingStarted,
    CookingCompleted,
    Done,
}
