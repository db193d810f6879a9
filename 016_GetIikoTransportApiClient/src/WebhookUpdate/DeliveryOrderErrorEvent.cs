using Get.IikoTransportApiClient.DTOs.Response.Delivery.RetrieveDeliveryOrders;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.WebhookUpdate
{
    // Класс события отправки информации об ошибке доставленного заказа
    public class DeliveryOrderErrorEvent : DeliveryOrderInfo, IEventInfo
    {
    }
}
