/*
 * Describes the JSON body for changing an order's line status; the order-id constructor fills
 * every property, taking the point of contact from settings and using a fixed status.
 */
using ObriRel.MindBox.DTOs;
using ObriRel.MindBox.Properties;
using Newtonsoft.Json;

namespace ObriRel.MindBox.Handlers
{
    public class ChangeStatusRequest
    {
        [JsonProperty("pointOfContact")]
        public string PointOfContact { get; set; }

        [JsonProperty("orderLinesStatus")]
        public string OrderLinesStatus { get; set; }

        [JsonProperty("order")]
        public EntityIdContainer Order { get; set; }

        /// <summary>
        /// Leaves all three properties null, so Order must be assigned before its Ids are used.
        /// </summary>
        public ChangeStatusRequest()
        {
            
        }

        public ChangeStatusRequest(string orderId)
        {
            PointOfContact = Settings.Default.PointOfContactExternalId;
            Order = new EntityIdContainer();
            Order.Ids.ExternalIdFenvoDex = orderId;
            OrderLinesStatus = "iikoReturn";
        }
    }
}
