/*
 * Request body for the operations endpoint, built from a closed order and a known card. Asset and
 * sale point ids are read from settings each time the object is serialized, and the cart itself is
 * built by QmOrder. Timers resends instances held in the not-sent cache through
 * QMApiClient.SendOperation.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using SymeVo.QualityMark.Properties;

namespace SymeVo.QualityMark.QualityMark.Models
{
    public class QmOperation
    {
        public QmOperation() { }
        public QmOperation(IOrder order, QmCardInfo cardInfo)
        {
            LocalId = order.Id;
            CardId = cardInfo.CardId;
            // CloseTime.Value throws when the order has no close time, so the order must already
            // be closed. The value is written as year-month-day with 24-hour time and seconds.
            ClosedAt = order.CloseTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
            Order = new QmOrder(order);
        }

        [JsonProperty("asset_id")]
        public int AssetId => Settings.Default.AssetId;

        /// <summary>
        /// Zero is left out of the JSON because of the default-value handling.
        /// </summary>
        [JsonProperty("sale_point_id", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int SalePointId => Settings.Default.SalePointId;

        /// <summary>
        /// Left out of the JSON when null, and neither constructor sets it.
        /// </summary>
        [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Source { get; set; }

        [JsonProperty("local_id")]
        public Guid LocalId { get; set; }

        [JsonProperty("card_id", NullValueHandling = NullValueHandling.Ignore)]
        public int CardId { get; set; }

        [JsonProperty("card_number", NullValueHandling = NullValueHandling.Ignore)]
        public string CardNumber { get; set; }

        [JsonProperty("closed_at")]
        public string ClosedAt { get; set; }

        [JsonProperty("order")]
        public QmOrder Order { get; set; }
    }
}
