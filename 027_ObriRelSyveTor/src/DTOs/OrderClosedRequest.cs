/*
 * Body of the order-closed call. It combines the order id, the order total, the order contents,
 * the payments and the waiter with the configured establishment id.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace ObriRel.SyveTor.DTOs
{
    internal class OrderClosedRequest
    {
        internal OrderClosedRequest()
        { }

        /// <summary>
        /// The caller supplies the discounts per item, keyed by order item id. OrderDTO passes them
        /// on to each line.
        /// </summary>
        internal OrderClosedRequest(IOrder order, Dictionary<Guid, List<DiscountDTO>> orderItemDiscounts)
        {
            OrderId = order.Id;
            // The total is the ResultSum of the order.
            OrderTotal = order.ResultSum;
            Order = new OrderDTO(order, orderItemDiscounts);
            Payments = new List<PaymentDTO>();
            // Null payments leave an empty list, so "payments" is sent as [] rather than null.
            if (order.Payments != null)
                foreach (var payment in order.Payments)
                {
                    Payments.Add(new PaymentDTO(payment));
                }
            Waiter = new WaiterDTO(order.Waiter);
        }

        [JsonProperty("establishmentId")]
        public int EstablishmentId
        {
            get
            {
                // Read from settings each time it is serialized, not stored on the object.
                return Properties.Settings.Default.EstablishmentId;
            }
        }

        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }

        [JsonProperty("orderTotal")]
        public decimal OrderTotal { get; set; }

        [JsonProperty("order")]
        public OrderDTO Order { get; set; }

        [JsonProperty("payments")]
        public List<PaymentDTO> Payments { get; set; }

        [JsonProperty("waiter")]
        public WaiterDTO Waiter { get; set; }
    }
}
