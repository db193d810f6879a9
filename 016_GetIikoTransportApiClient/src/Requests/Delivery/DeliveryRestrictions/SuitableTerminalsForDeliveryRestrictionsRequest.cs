/*
 * Builds the JSON body that asks which terminal groups, across the given organizations, can take a
 * delivery of the listed items. The constructor requires the items and the courier flag. The
 * address, location, date and both sums are optional, and their null-ignoring attributes drop them
 * from the JSON when they are not given.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Delivery.DeliveryRestrictions;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.DeliveryRestrictions
{
    public class SuitableTerminalsForDeliveryRestrictionsRequest : RequestMultiOrg
    {
        /// <summary>
        /// Address and location are separate optional inputs, so either, both or neither may be
        /// sent, because each is left out only when null.
        /// </summary>
        [JsonProperty("deliveryAddress",NullValueHandling = NullValueHandling.Ignore)]
        public DeliveryAddress DeliveryAddress;
        [JsonProperty("orderLocation",NullValueHandling = NullValueHandling.Ignore)]
        public DeliveryOrderLocation OrderLocation;
        [JsonProperty("orderItems")]
        public List<DeliveryOrderItem> OrderItems;
        
        /// <summary>
        /// This is a plain bool with no null case, so false here is a real value sent by the
        /// caller, not an absent one.
        /// </summary>
        [JsonProperty("isCourierDelivery")]
        public bool IsCourierDelivery;
        /// <summary>
        /// Example: built with only the organizations, items and true, the JSON from this class
        /// holds orderItems and isCourierDelivery and none of the five optional keys.
        /// </summary>
        [JsonProperty("deliveryDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDate;
        [JsonProperty("deliverySum", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? DeliverySum;
        [JsonProperty("discountSum", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? DiscountSum;
        public SuitableTerminalsForDeliveryRestrictionsRequest(List<Guid> organizationIds, List<DeliveryOrderItem> orderItems, bool isCourierDelivery, DeliveryAddress deliveryAddress = null, DeliveryOrderLocation orderLocation = null,
            DateTime? deliveryDate = null, decimal? deliverySum = null, decimal? discountSum = null) 
            : base(organizationIds)
        {
            IsCourierDelivery = isCourierDelivery;
            DeliveryAddress = deliveryAddress;
            DeliveryDate = deliveryDate;
            DeliverySum = deliverySum;
            DiscountSum = discountSum;
            OrderItems = orderItems;
            OrderLocation = orderLocation;
        }
    }
}
