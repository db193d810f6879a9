using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Organizations
{
    /// <summary>
    /// The class-level ItemNullValueHandling applies to collection items, such as nulls inside
    /// DeliveryCityIds or AddressLookup; the member settings cover the properties themselves.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Organization
    {
        [JsonProperty("country", NullValueHandling = NullValueHandling.Ignore)]
        public string Country { get; set; }
        [JsonProperty("restaurantAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string RestaurantAddress { get; set; }
        /// <summary>
        /// Non-nullable coordinates read as 0 when absent, so 0,0 cannot be told apart from a
        /// missing location.
        /// </summary>
        [JsonProperty("latitude")]
        public double Latitude { get; set; }
        [JsonProperty("longitude")]
        public double Longitude { get; set; }
        [JsonProperty("useUaeAddressingSystem")]
        public bool UseUaeAddressingSystem { get; set; }
        /// <summary>
        /// Kept as a string; it is not parsed as a number.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("currencyIsoName", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrencyIsoName { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null instead of turning into 0.
        /// </summary>
        [JsonProperty("currencyMinimumDenomination", NullValueHandling = NullValueHandling.Ignore)]
        public double? CurrencyMinimumDenomination { get; set; }
        [JsonProperty("countryPhoneCode", NullValueHandling = NullValueHandling.Ignore)]
        public string CountryPhoneCode { get; set; }
        [JsonProperty("marketingSourceRequiredInDelivery", NullValueHandling = NullValueHandling.Ignore)]
        public bool? MarketingSourceRequiredInDelivery { get; set; }
        /// <summary>
        /// City ids here are strings, while request classes use Guid for cities.
        /// </summary>
        [JsonProperty("defaultDeliveryCityId", NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultDeliveryCityId { get; set; }
        [JsonProperty("deliveryCityIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> DeliveryCityIds { get; set; }
        [JsonProperty("deliveryServiceType", NullValueHandling = NullValueHandling.Ignore)]
        public string DeliveryServiceType { get; set; }
        /// <summary>
        /// Identifier of the default type of payment in the call center
        /// </summary>
        [JsonProperty("defaultCallCenterPaymentTypeId", NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultCallCenterPaymentTypeId { get; set; }
        /// <summary>
        /// Sign that the organization supports comments for nomenclature items
        /// </summary>
        [JsonProperty("orderItemCommentEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? OrderItemCommentEnabled { get; set; }
        [JsonProperty("inn", NullValueHandling = NullValueHandling.Ignore)]
        public string Inn { get; set; }
        /// <summary>
        /// No Ignore setting, so a null value is written out as JSON null.
        /// </summary>
        [JsonProperty("addressFormatType")]
        public string AddressFormatType { get; set; }
        [JsonProperty("isConfirmationEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsConfirmationEnabled { get; set; }
        /// <summary>
        /// A value of 30 would mean a 30-minute window; null when absent.
        /// </summary>
        [JsonProperty("confirmAllowedIntervalInMinutes", NullValueHandling = NullValueHandling.Ignore)]
        public int? ConfirmAllowedIntervalInMinutes { get; set; }
        /// <summary>
        /// Non-nullable flags read as false when absent.
        /// </summary>
        [JsonProperty("isCloud")]
        public bool IsCloud { get; set; }
        /// <summary>
        /// Sign that the organization supports anonymous delivery orders
        /// </summary>
        [JsonProperty("isAnonymousGuestsAllowed")]
        public bool IsAnonymousGuestsAllowed { get; set; }
        [JsonProperty("addressLookup")]
        public List<string> AddressLookup { get; set; }
        /// <summary>
        /// A string here, although request classes take organization ids as Guid.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
    }
}
