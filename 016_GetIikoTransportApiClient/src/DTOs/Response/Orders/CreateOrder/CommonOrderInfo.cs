using Get.IikoTransportApiClient.DTOs.Response.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Orders.CreateOrder
{
    /// <summary>
    /// Order info whose order part is typed as CommonOrder.
    /// </summary>
    public class CommonOrderInfo : OrderInfo
    {
        /// <summary>
        /// Can only be null if there were mistakes in the request
        /// </summary>
        [JsonProperty("order", NullValueHandling = NullValueHandling.Ignore)]
        public CommonOrder CommonOrder;
    }
}
