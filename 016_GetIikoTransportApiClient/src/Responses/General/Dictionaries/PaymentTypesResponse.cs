/*
 * Maps the paymentTypes array onto the PaymentTypesList property. Its C# name differs from the
 * JSON key, so a rename must keep the attribute.
 */
using Get.IikoTransportApiClient.DTOs.Response.Dictionaries.PaymentTypes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.General.Dictionaries
{
    public class PaymentTypesResponse : Response
    {
        /// <summary>
        /// Типы оплаты
        /// </summary>
        [JsonProperty("paymentTypes")] 
        public List<PaymentType> PaymentTypesList { get; set; }
    }
}
