/*
 * JSON-mapped payment data that pairs a payment type id with a value, card number, card expiry and
 * authorization reference code.
 */
using System;
using Resto.Front.Api.Data.View;

namespace Get.Plugins.BravaTec.DTOs
{
    public class HpalExternalData
    {
        [Newtonsoft.Json.JsonProperty("paymentTypeId")]
        public Guid PaymentTypeId { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }

        [Newtonsoft.Json.JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        /// <summary>
        /// Expiry is kept as text, so no date parsing happens on deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cardExpirationDate")]
        public string CardExpirationDate { get; set; }

        [Newtonsoft.Json.JsonProperty("authorizationReferenceCode")]
        public string AuthorizationReferenceCode { get; set; }
    }
}
