/*
 * Body of the QR creation request built by QrHelper.GetQr. It carries the amount to charge, the
 * order id as the client transaction, an empty answer URL and a readable comment.
 */
#nullable enable

namespace ObriRel.NewPaySBP.DTOs
{
    using System;
    using ObriRel.NewPaySBP.CustomData;
    using ObriRel.NewPaySBP.Exceptions;
    using ObriRel.NewPaySBP.Handlers;
    using ObriRel.NewPaySBP.Properties;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;

    internal class QrRequest
    {
        public QrRequest(IOrder order, decimal sum)
        {
            this.Cost = sum;
            this.OrderId = order.Id;
            this.AnswerUrl = string.Empty;
            // The comment carries the order number and the opening date in dd-MM-yyyy form: day
            // first, separated by hyphens.
            this.Comment = $"Заказ №{order.Number} от {order.OpenTime.ToString("dd-MM-yyyy")}";
        }

        [JsonProperty("cost")]
        public decimal Cost { get; set; }

        [JsonProperty("client_transaction")]
        public Guid OrderId { get; set; }

        [JsonProperty("answer_url")]
        public string AnswerUrl { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }
    }
}
