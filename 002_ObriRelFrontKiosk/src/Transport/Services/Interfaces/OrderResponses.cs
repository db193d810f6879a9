/*
 * Defines the JSON shapes returned by the order RPC calls, with the camel-case property names the
 * kiosk reads. SubmitBasketResponse builds a nested SubmitBasketOrderInfo in its constructor from
 * the order's id, number and print flag. OrderInfoResponse is what Finalize returns.
 */
using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.KioskData.DTOs;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    /// <summary>
    /// The answer to SubmitBasket: the basket as it now stands in the order, and the order.
    /// </summary>
    public class SubmitBasketResponse
    {
        public SubmitBasketResponse(BasketContent basketContent, string orderNumber, Guid orderId, bool printOrderNumber,
            string revision, AdditionalInfoViewModel additionalInfo = null)
        {
            BasketContent = basketContent;
            // The three order fields are grouped so they serialize as one orderInfo object.
            // Finalize reads OrderInfo.Id back to load the order that a rebuilding SubmitBasket
            // produced.
            OrderInfo = new SubmitBasketOrderInfo { Id = orderId, Number = orderNumber, PrintOrderNumber = printOrderNumber };
            Revision = revision;
            AdditionalInfo = additionalInfo;
        }

        [JsonProperty("basketContent")]
        public BasketContent BasketContent { get; set; }

        [JsonProperty("orderInfo")]
        public SubmitBasketOrderInfo OrderInfo { get; set; }

        [JsonProperty("revision")]
        public string Revision { get; set; }

        [JsonProperty("additionalInfo")]
        public AdditionalInfoViewModel AdditionalInfo { get; set; }
    }

    public class SubmitBasketOrderInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("printOrderNumber")]
        public bool PrintOrderNumber { get; set; }
    }

    /// <summary>
    /// The answer to finalize: the order number, whether the kiosk prints it, and what else it prints.
    /// </summary>
    public class OrderInfoResponse
    {
        public OrderInfoResponse(string orderNumber, bool printOrderNumber, List<object> additionalPrintInfo)
        {
            OrderNumber = orderNumber;
            PrintOrderNumber = printOrderNumber;
            // A null list becomes an empty one, so additionalPrintInfo serializes as [] rather
            // than null.
            AdditionalPrintInfo = additionalPrintInfo ?? new List<object>();
        }

        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("printOrderNumber")]
        public bool PrintOrderNumber { get; set; }

        /// <summary>
        /// The elements are plain objects because Finalize mixes plugin print-info responses with
        /// the toilet code's additional info in one list.
        /// </summary>
        [JsonProperty("additionalPrintInfo")]
        public List<object> AdditionalPrintInfo { get; set; }
    }
}
