/*
 * Builds the JSON body that sets the line status of one order for the point of contact taken from
 * settings.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class ChangeStatusRequest
    {
        /// <summary>
        /// Leaves every property null.
        /// </summary>
        public ChangeStatusRequest() { }

        public ChangeStatusRequest(string orderId)
        {
            PointOfContact = Properties.Settings.Default.PointOfContactExternalId;
            Order = new EntityIdContainer();
            // Stores the order id in Ids under the key name read from settings, so that setting
            // names the id in the JSON.
            Order.Ids[Properties.Settings.Default.ExternalIdFenvoDexPropName] = orderId;
            // Every request built this way uses the fixed status "iikoReturn".
            OrderLinesStatus = "iikoReturn";
        }

        [JsonProperty("pointOfContact")]
        public string PointOfContact { get; set; }

        [JsonProperty("orderLinesStatus")]
        public string OrderLinesStatus { get; set; }

        [JsonProperty("order")]
        public EntityIdContainer Order { get; set; }
    }
}
