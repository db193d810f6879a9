/*
 * Builds the JSON body of an update-order call from an order ID, its open time and optional coupon
 * and manual conditions. The outer request nests a RequestOrderUpdate, which nests a PosOrder.
 * Optional parts left null are left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class PosUpdateOrderRequest
    {
        public PosUpdateOrderRequest(Guid orderId, DateTime openTime, string coupone = null, List<Guid> activatedManualConditions = null)
        {
            // The open time is sent as text in day.month.year hour:minute:second form, not as a
            // JSON date.
            Request = new RequestOrderUpdate(orderId, openTime.ToString("dd.MM.yyyy HH:mm:ss"), coupone, activatedManualConditions);
        }

        [JsonProperty("request")]
        public RequestOrderUpdate Request { get; set; }
    }

    public class PosOrder
    {
        public PosOrder(Guid orderId, string openTimeString)
        {
            OrderId = orderId;
            OpenTimeString = openTimeString;
        }

        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
        /// <summary>
        /// This is an expression body, so each read returns a new empty list and the order always
        /// serializes with an empty items array.
        /// </summary>
        [JsonProperty("items")]
        public List<object> Items => new List<object>();
        [JsonProperty("openTimeString")]
        public string OpenTimeString { get; set; }
    }

    public class RequestOrderUpdate
    {
        public RequestOrderUpdate(Guid orderId, string openTimeString, string coupone, List<Guid> activatedManualConditions)
        {
            Order = new PosOrder(orderId, openTimeString);
            // A null, empty or blank coupon leaves Coupons null, so the "coupons" key is omitted.
            // Otherwise the list holds that one code.
            if (!string.IsNullOrWhiteSpace(coupone))
            {
                Coupons = new List<string> { coupone };
            }
            // A null list here is also omitted from the JSON.
            ActivatedManualConditions = activatedManualConditions;
        }

        [JsonProperty("order")]
        public PosOrder Order { get; set; }

        [JsonProperty("coupons", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Coupons { get; }

        [JsonProperty("activatedManualConditions", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> ActivatedManualConditions { get; }
    }
}
