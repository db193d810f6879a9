/*
 * Sends the offers chosen for an order as orderId plus selectedOffers, where each group is an id
 * and a list of offer ids.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Requests
{
    public class SelectOffersRequest
    {
        /// <summary>
        /// Json.NET builds both types through these empty constructors and then sets the
        /// properties; the other constructors are for code.
        /// </summary>
        [JsonConstructor]
        public SelectOffersRequest()
        {
        }

        public SelectOffersRequest(Guid orderId, List<SelectedOffersGroup> offersGroups)
        {
            OrderId = orderId;
            SelectedOffersGroupsGroups = offersGroups;
        }
        
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
        
        /// <summary>
        /// Serialized as selectedOffers, whatever the property is called.
        /// </summary>
        [JsonProperty("selectedOffers")]
        public List<SelectedOffersGroup> SelectedOffersGroupsGroups { get; set; }
    }
    
    public class SelectedOffersGroup
    {
        [JsonConstructor]
        public SelectedOffersGroup()
        {
        }
        
        public SelectedOffersGroup(string offerGroupId, List<string> offers)
        {
            OfferGroupId = offerGroupId;
            Offers = offers;
        }
        
        [JsonProperty("id")]
        public string OfferGroupId { get; set; }
        
        [JsonProperty("offers")]
        public List<string> Offers { get; set; }
    }
}
