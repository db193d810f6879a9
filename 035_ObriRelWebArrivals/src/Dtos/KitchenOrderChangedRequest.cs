using System;
using System.Text.Json.Serialization;
using ObriRel.WebArrivals.Core;

namespace ObriRel.WebArrivals.Dtos;

/// <summary>
/// Класс, который является репрезентацией (сериализованным объектом) запроса 
/// при изменении статуса заказа КДС в ресторане
/// </summary>
/// <param name="OrderId">Уникальный идентификатор заказа</param>
/// <param name="OrganizationId">Уникальный идентификатор организации</param>
/// <param name="OrganizationName">Название организации</param>
/// <param name="OrderNumber">Номер заказа</param>
/// <param name="ExternalOrderNumber">Номер заказа из других систем</param>
/// <param name="CustomerId">Идентификатор пользователя</param>
/// <param name="Status">Статус заказа</param>
public record KitchenOrderChangedRequest(
    [property: JsonPropertyName("orderId")]
    Guid OrderId,
    [property: JsonPropertyName("organizationId")]
    Guid OrganizationId,
    [property: JsonPropertyName("organizationName")]
    string OrganizationName,
    [property: JsonPropertyName("orderNumber")]
    string OrderNumber,
    [property: JsonPropertyName("externalOrderNumber")]
    string ExternalOrderNumber,
    [property: JsonPropertyName("customerId")]
    Guid? CustomerId,
    [property: JsonPropertyName("status")]
    KitchenOrderStatus Status
)
{
    /// <summary>
    /// Дата и время изменения статуса
    /// </summary> 
    [JsonPropertyName("changedStatusDateTime")]
    public DateTime ChangedStatusDateTime { get; private set; } = DateTime.Now;
}
