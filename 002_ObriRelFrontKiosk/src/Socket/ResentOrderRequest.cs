/*
 * Newtonsoft.Json-mapped carrier of a user session id, a payment list, basket content and order
 * parameters, bound to the camelCase keys named in the attributes.
 */
using System.Collections.Generic;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Transport.Services.OrderRpcService;
using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Socket
{
    public class ResentOrderRequest
    {
        [JsonProperty("userSession")]
        public string UserSession { get; set; }
        
        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }
        
        [JsonProperty("basketContent")]
        public BasketContent BasketContent { get; set; }
        
        [JsonProperty("orderParams")]
        public OrderParams OrderParams { get; set; }
    }
}
