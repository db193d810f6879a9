using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ObriRel.WebArrivals.Dtos;

/// <summary>
/// Класс, который является репрезентацией (десериализованным объектом) ответа 
/// сервера со списком вариантов загруженности и времени задержки
/// </summary>
/// <param name="Organization">Название организации</param>
/// <param name="Items">Элементы</param>
public record TimeLoadsResponse(
    [property: JsonPropertyName("organization")]
    string Organization,
    [property: JsonPropertyName("items")]
    IReadOnlyList<Item> Items
);

/// <summary>
/// One kitchen load level. The service sends snake_case keys, so each property maps its name
/// explicitly.
/// </summary>
public record Item(
    [property: JsonPropertyName("id")]
    int Id,
    [property: JsonPropertyName("name")]
    string Name,
    [property: JsonPropertyName("delay_time")]
    int DelayTime,
    [property: JsonPropertyName("is_active")]
    bool IsActive,
    [property: JsonPropertyName("is_default")]
    bool IsDefault,
    [property: JsonPropertyName("updated_at")]
    DateTime UpdatedAt
)
{
    /// <summary>
    /// Display text joins name and delay, e.g. "Busy" with 15 gives "Busy - 15".
    /// </summary>
    public override string ToString() => $"{Name} - {DelayTime}";
}
