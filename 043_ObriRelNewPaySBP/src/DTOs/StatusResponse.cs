/*
 * Payment status reply read by PaymentHandler.CheckState and OrderHandler: status, sale token,
 * order id, paid cost, a result flag and a phone.
 */
namespace ObriRel.NewPaySBP.DTOs
{
    using ObriRel.NewPaySBP.CustomData;
    using ObriRel.NewPaySBP.Exceptions;
    using ObriRel.NewPaySBP.Handlers;
    using ObriRel.NewPaySBP.Properties;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;

    internal class StatusResponse : Response
    {
        [JsonProperty("status")]
        public PaymentStatusTypes Status { get; set; }

        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }

        /// <summary>
        /// The client_transaction value is kept as a string here, while QrRequest sends it as a
        /// Guid.
        /// </summary>
        [JsonProperty("client_transaction")]
        public string OrderId { get; set; }

        [JsonProperty("cost")]
        public decimal Cost { get; set; }

        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
