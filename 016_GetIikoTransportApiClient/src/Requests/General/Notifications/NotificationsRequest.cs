/*
 * Builds the JSON body for a notification about one order in one organization, carrying the
 * order's source and extra text.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.General.Notifications
{
    public class NotificationsRequest : RequestSinglOrg
    {
        [JsonProperty("orderSource")]
        public string OrderSource { get; set; }
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
        [JsonProperty("additionalInfo")]
        public string AdditionalInfo { get; set; }
        [JsonProperty("messageType")]
        public string MessageType { get; set; }

        public NotificationsRequest(Guid organizationsId, Guid orderId, string orderSource, string additionalInfo) : base (organizationsId)
        {
            OrderSource = orderSource;
            AdditionalInfo = additionalInfo;
            OrderId = orderId;
            // Every instance starts with this fixed message type, but the public setter can still
            // replace it before serialization.
            MessageType = "order_attention";
        }
    }
}
