using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

/// <summary>
/// The JSON key here is "isSentToKiosk", while KioskGift uses "isSendedToKiosk". The two types
/// therefore cannot be deserialized from each other's JSON.
/// </summary>
public class GiftedProduct
{
    /// <summary>
    /// Идентификатор позиции заказа с подарком для блюда
    /// </summary>
    [JsonProperty("itemId")]
    public Guid ItemId { get; set; }

    /// <summary>
    /// Идентификатор подарка для блюда
    /// </summary>
    [JsonProperty("productId")]
    public Guid ProductId { get; set; }

    /// <summary>
    /// Отправлено/не отправлено кассе
    /// </summary>
    [JsonProperty("isSentToKiosk")]
    public bool IsSentToKiosk { get; set; }

    /// <summary>
    /// Удалено на киоске
    /// </summary>
    [JsonProperty("isDeleted")]
    public bool IsDeleted { get; set; }
}
