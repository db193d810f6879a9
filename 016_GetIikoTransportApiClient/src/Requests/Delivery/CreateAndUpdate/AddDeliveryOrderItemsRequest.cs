/*
 * Builds the JSON body that adds products, and optionally combos, to an existing order. The
 * organization and order IDs are passed to the base constructor, and the products argument is
 * stored in Items.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class AddDeliveryOrderItemsRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("items")]
        public List<Item> Items;
        /// <summary>
        /// Combos is left out of the JSON when null, which is the constructor's default.
        /// </summary>
        [JsonProperty("combos", NullValueHandling = NullValueHandling.Ignore)]
        public List<Combo> Combos;
        
        public AddDeliveryOrderItemsRequest(Guid organizationId, Guid orderId, List<Item> products, List<Combo> combos = null) : base(organizationId, orderId)
        {
            Items = products;
            Combos = combos;
        }
    }
}
