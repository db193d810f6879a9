/*
 * JSON shapes for a customer record, its discount card and a response that bundles customer, order
 * and balances. The two-argument constructor builds a lookup customer from a QR identifier,
 * setting either the card number or the mobile phone, never both. Flags, dates and status fields
 * are plain strings, kept as the JSON carries them. DiscountCard has no fields of its own; its
 * number lives in the inherited ids map under a key name taken from settings.
 */
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.MindBox.DTOs
{
    public class CustomerInfo : EntityIdContainer
    {        
        [JsonProperty("mobilePhone")]
        public string MobilePhone { get; set; }

        [JsonProperty("processingStatus")]
        public string ProcessingStatus { get; set; }

        [JsonProperty("sex")]
        public string Sex { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Kept as a string rather than parsed to a bool.
        /// </summary>
        [JsonProperty("isEmailInvalid")]
        public string IsEmailInvalid { get; set; }

        [JsonProperty("isEmailConfirmed")]
        public string IsEmailConfirmed { get; set; }

        [JsonProperty("pendingEmail")]
        public string PendingEmail { get; set; }

        [JsonProperty("isMobilePhoneInvalid")]
        public string IsMobilePhoneInvalid { get; set; }

        [JsonProperty("isMobilePhoneConfirmed")]
        public string IsMobilePhoneConfirmed { get; set; }

        [JsonProperty("pendingMobilePhone")]
        public string PendingMobilePhone { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("birthDate")]
        public string BirthDate { get; set; }

        [JsonProperty("area")]
        public Area Area { get; set; }
        
        [JsonProperty("subscriptions")]
        public List<Subscription> Subscriptions { get; set; }

        [JsonProperty("changeDateTimeUtc")]
        public string ChangeDateTimeUtc { get; set; }

        [JsonProperty("discountCard")]
        public DiscountCard DiscountCard { get; set; }

        /// <summary>
        /// Обработка идентификатора QR-кода в зависимости от его типа (карта или номер телефона)
        /// </summary>
        /// <param name="identifier">Идентификатор из QR-кода (номер карты или телефона)</param>
        /// <param name="qrContainsType">Тип идентификатора (карта или телефон)</param>
        public CustomerInfo(string identifier, QrContainsType qrContainsType)
        {
            // Any other QrContainsType value leaves both unset, so only an empty ids map remains.
            switch (qrContainsType)
            {
                case QrContainsType.Card:
                    DiscountCard = new DiscountCard(identifier);
                    break;
                case QrContainsType.Phone:
                    MobilePhone = identifier;
                    break;
            }
        }

        /// <summary>
        /// Parameterless constructor that Newtonsoft.Json uses when it deserializes a response.
        /// </summary>
        public CustomerInfo()
        {
        }
    }

    public class DiscountCard : EntityIdContainer
    {
        public DiscountCard()
        {
        }

        public DiscountCard(string card)
        {
            // With card "123" the card serializes as an ids map holding one entry, the settings
            // key mapped to "123".
            SetId(Properties.Settings.Default.CardNumberPropName, card);
        }
    }

    /// <summary>
    /// Wraps the customer, order and balance data that arrive together in one response.
    /// </summary>
    public class CustomerInfoResponse : ApiResponseStatus
    {
        [JsonProperty("customer")]
        public CustomerInfo Customer { get; set; }

        [JsonProperty("order")]
        public OrderInfo Order { get; set; }

        [JsonProperty("balances")]
        public List<Balance> Balances { get; set; }
    }
}
