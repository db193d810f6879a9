/*
 * JSON body of the close hook, mapped by Newtonsoft property names: a result flag and a data block
 * naming the club, the counterparty, the orders to close and one payment type for all of them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SymeVo.Plugin.Talbetia.Server.Models
{
    public class CloseOrderReq
    {
        [JsonProperty("result")]
        public bool Result { get; set; }
        [JsonProperty("data")]
        public Data Data { get; set; }
    }
    public class Data
    {
        [JsonProperty("club_id")]
        public string ClubId { get; set; }
        [JsonProperty("counterparty_id")]
        public string CounterpartyId { get; set; }
        [JsonProperty("orders")]
        public List<Order> Orders { get; set; }
        [JsonProperty("payment_type")]
        public PaymentType PaymentType { get; set; }
    }
    public class Order
    {
        /// <summary>
        /// Holds the front order Guid as text; the controller parses it with Guid.Parse.
        /// </summary>
        [JsonProperty("order_externalNumber")]
        public string OrderId { get; set; }
    }
}
