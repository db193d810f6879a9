using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

/// <summary>
/// Специальные предложения для гостя
/// </summary>
public class SpecialOffers
{
    /// <summary>
    /// Used for deserialization. NameTranslations stays null if it is absent from the JSON.
    /// </summary>
    [JsonConstructor]
    public SpecialOffers()
    {
    }

    /// <summary>
    /// Only nameTranslations gets an empty default. offerGroups is stored as given, even when null.
    /// </summary>
    public SpecialOffers(string name, int minimumAmount, int maximumAmount, List<OfferGroup> offerGroups,
        Dictionary<string, string> nameTranslations)
    {
        Name = name;
        MinimumAmount = minimumAmount;
        MaximumAmount = maximumAmount;
        OfferGroups = offerGroups;
        // An empty dictionary replaces null so that translation lookups do not need a null check.
        NameTranslations = nameTranslations ?? new Dictionary<string, string>();
    }

    /// <summary>
    /// Название специальных предложений
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Перевод названия
    /// </summary>
    [JsonProperty("nameTranslations")]
    public Dictionary<string, string> NameTranslations { get; set; }

    /// <summary>
    /// Минимальное количество, которое надо выбрать
    /// </summary>
    [JsonProperty("minimumAmount")]
    public int MinimumAmount { get; set; }

    /// <summary>
    /// Максимальное количество, которое можно выбрать
    /// </summary>
    [JsonProperty("maximumAmount")]
    public int MaximumAmount { get; set; }

    /// <summary>
    /// Группы предложений
    /// </summary>
    [JsonProperty("offerGroups")]
    public List<OfferGroup> OfferGroups { get; set; }
}
