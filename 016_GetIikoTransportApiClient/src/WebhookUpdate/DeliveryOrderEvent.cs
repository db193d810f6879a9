using Get.IikoTransportApiClient.DTOs.Response.Delivery.RetrieveDeliveryOrders;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.WebhookUpdate
{
    // Класс события доставленного заказа
    public class DeliveryOrderEvent : DeliveryOrderInfo, IEventInfo
    {
    }
}
