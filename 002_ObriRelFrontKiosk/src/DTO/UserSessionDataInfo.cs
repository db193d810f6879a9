/*
 * Per-session state: basket, order parameters, a basket lock flag, and the payments each paired
 * with an extension dictionary as a named tuple.
 */
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Transport.Services;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.DTO
{
    public class UserSessionDataInfo
    {
        public string SessionId { get; set; }
        public BasketContent Basket { get; set; }
        public OrderParams Params { get; set; }
        public bool IsBasketLocked { get; set; }
        public List<(OrderRpcService.Payment Payment, Dictionary<string, object> Extenstions)> PaymentsInfo { get; set; }
    }
}
