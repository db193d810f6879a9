/*
 * Models the JSON snapshot of a point-of-sale order that the plugin exchanges with Sydafen. The
 * one-argument constructor builds a first snapshot from the order alone. The two-argument
 * constructor rebuilds it from the current order plus the previous snapshot, carrying over the
 * server id, payment type, external data and any final status or payment status. The copy
 * constructor duplicates a snapshot with new lists holding the same elements. Sums are recomputed
 * from the order on each rebuild. Equals compares every field, so a caller can detect whether a
 * rebuilt snapshot differs from the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.Sydafen.Models.Extensions;
using SymeVo.Sydafen.Models.Enums;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class SydafenOrder : IEquatable<SydafenOrder>
    {
        #region Properties

        [JsonProperty("id")] public string Id { get; set; }

        /// <summary>
        /// Read from the order's stored external data only on the first build; later rebuilds take
        /// it from the previous snapshot.
        /// </summary>
        [JsonProperty("idServer")] public int? IdServer { get; set; }

        [JsonProperty("tableId")] public string TableId { get; set; }

        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public FxAddress FxAddress { get; set; }

        [JsonProperty("customer", NullValueHandling = NullValueHandling.Ignore)]
        public FxCustomer Customer { get; set; }

        [JsonProperty("items")] public List<Item> Items { get; set; }

        [JsonProperty("paymentType")] public string PaymentType { get; set; }

        [JsonProperty("payStatus")] public string PayStatus { get; set; }

        [JsonProperty("status")] public string Status { get; set; }

        [JsonProperty("payments", NullValueHandling = NullValueHandling.Ignore)]
        public List<FxPayment> Payments { get; set; }

        [JsonProperty("externalData", NullValueHandling = NullValueHandling.Ignore)]
        public List<ExternalData> ExternalData { get; set; }

        /// <summary>
        /// These three sums are public fields, not properties, yet Newtonsoft still serializes them
        /// through JsonProperty.
        /// </summary>
        [JsonProperty("discountSum")]
        public decimal DiscountSum;

        [JsonProperty("bonusSum")]
        public decimal BonusSum;

        [JsonProperty("resultSum")]
        public decimal ResultSum;
        #endregion

        #region Constructors

        public SydafenOrder()
        {
        }

        /// <summary>
        /// Builds a first snapshot from the point-of-sale order alone; TableId is null when the
        /// order has no table.
        /// </summary>
        public SydafenOrder(IOrder order)
        {
            Id = order.Id.ToString();
            // Holds only the product lines that are not deleted; see GetItems for the
            // deleted-order case.
            Items = GetItems(order);
            TableId = order.Tables.FirstOrDefault()?.Number.ToString();
            IdServer = GetIdServer(order);
            FxAddress = order is IDeliveryOrder deliveryOrder ? new FxAddress(deliveryOrder) : null;
            Customer = new FxCustomer(order);
            PaymentType = GetPaymentType(order.Payments);
            PayStatus = GetPayStatus(order);
            Payments = GetPayments(order.Payments);
            Status = GetFxOrderStatus(order);
            ExternalData = new List<ExternalData>();
            DiscountSum = GetDiscounts(order);
            BonusSum = GetBonuses(order);
            ResultSum = GetResultSum(order);
        }

        public SydafenOrder(IOrder order, SydafenOrder fxOrder)
        {
            Id = order.Id.ToString();
            Items = GetItems(order, fxOrder);
            TableId = order.Tables.FirstOrDefault()?.Number.ToString();
            // Not reread from the order; a null fxOrder gives a null server id.
            IdServer = fxOrder?.IdServer;
            FxAddress = order is IDeliveryOrder deliveryOrder ? new FxAddress(deliveryOrder) : fxOrder?.FxAddress;
            // The card lookup runs on every snapshot and keeps the previous customer's values when
            // the lookup fails.
            Customer = new FxCustomer(order, fxOrder);
            // Once a previous snapshot exists, its payment type is kept unchanged; see
            // GetPaymentType.
            PaymentType = GetPaymentType(order.Payments, fxOrder);
            PayStatus = GetPayStatus(order, fxOrder);
            Payments = GetPayments(order.Payments);
            Status = GetFxOrderStatus(order, fxOrder);
            // A new list is made so that adding external data to this snapshot leaves the previous
            // snapshot's list untouched.
            ExternalData = fxOrder?.ExternalData == null
                ? new List<ExternalData>()
                : new List<ExternalData>(fxOrder.ExternalData);
            
            // The sums are always read again from the order, so changes in items, payments or
            // discounts reach the snapshot.
            DiscountSum = GetDiscounts(order);
            BonusSum = GetBonuses(order);
            ResultSum = GetResultSum(order);
        }

        public SydafenOrder(SydafenOrder fxOrder)
        {
            Id = fxOrder.Id;
            // A shallow copy: the list is new but holds the same Item objects; fxOrder.Items must
            // not be null.
            Items = new List<Item>(fxOrder.Items);
            TableId = fxOrder.TableId;
            IdServer = fxOrder?.IdServer;
            FxAddress = fxOrder?.FxAddress;
            // Customer and address are shared references with the source snapshot, not copies.
            Customer = fxOrder.Customer;
            PaymentType = fxOrder.PaymentType;
            PayStatus = fxOrder.PayStatus;
            Payments = fxOrder?.Payments == null ? null : new List<FxPayment>(fxOrder.Payments);
            Status = fxOrder.Status;
            ExternalData = fxOrder?.ExternalData == null
                ? new List<ExternalData>() : new List<ExternalData>(fxOrder.ExternalData);
            DiscountSum = fxOrder?.DiscountSum ?? 0;
            BonusSum = fxOrder?.BonusSum ?? 0;
            ResultSum = fxOrder?.ResultSum ?? 0;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Normally returns the order's non-deleted product lines as new Items. A deleted order is
        /// the one exception: if all of its lines are deleted and the previous snapshot had items,
        /// the previous list instance itself is returned. For example, a deleted order with three
        /// deleted lines and a prior snapshot of three items keeps those three, so the final
        /// snapshot does not report an empty order.
        /// </summary>
        public static List<Item> GetItems(IOrder order, SydafenOrder fxOrder = null)
        {
            var productItems = order.Items.OfType<IOrderProductItem>().ToList();
            if (order.Status == OrderStatus.Deleted)
            {
                if (productItems.Where(i => ! i.Deleted).Count() == 0 && fxOrder != null && fxOrder.Items.Count > 0)
                {
                    return fxOrder.Items; 
                }
            }
            var items = new List<Item>();
            productItems
               .Where(i => ! i.Deleted)
               .ForEach(i => items.Add(new Item(i)));

            return new List<Item>(items);
        }

        /// <summary>
        /// Deserializes the JSON stored under the card-number key and returns its IdServer. A
        /// missing key gives null. A parse failure is logged and also gives null, the default of
        /// int?.
        /// </summary>
        private int? GetIdServer(IOrder order)
        {
            try
            {
                var externalData = order.TryGetOrderExternalDataByKey("Sydafen card_number");
                return externalData == null
                    ? null
                    : JsonConvert.DeserializeObject<OrderExternalData>(externalData)?.IdServer;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error DeserializeObject.", ex);
                return default;
            }
        }

        /// <summary>
        /// Maps each payment item, in order, to one FxPayment.
        /// </summary>
        private List<FxPayment> GetPayments(IReadOnlyList<IPaymentItem> payments)
        {
            var paymentsList = new List<FxPayment>();
            payments.ForEach(item => paymentsList.Add(new FxPayment(item)));
            return new List<FxPayment>(paymentsList);
        }

        /// <summary>
        /// The checks run in a fixed order. First, a previous PaidByClient or PaidByAdmin status is
        /// final. Second, on a rebuild, NotPaid becomes PaidByClient when the payments exactly
        /// cover the order. Third, on a first build, the order counts as paid when it has payments
        /// and all of them are processed.
        /// </summary>
        private string GetPayStatus(IOrder order, SydafenOrder fxOrder = null)
        {
            var payments = order.Payments;
            if (fxOrder != null && (fxOrder?.PayStatus == SydafenPaymentStatus.PaidByClient.DisplayName() ||
                                    fxOrder?.PayStatus == SydafenPaymentStatus.PaidByAdmin.DisplayName()))
            {
                return fxOrder.PayStatus;
            }

            if (fxOrder != null && ! string.IsNullOrEmpty(fxOrder.Id))
            {
                // The order is fetched again by id for the item total, while the payment total
                // below uses the payments read from the order passed in.
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                var orderSum = order.Items.OfType<IOrderProductItem>().Where(c => !c.Deleted).Select(c => c.ResultSum).Sum();

                var paymentSum = payments.Select(c => c.Sum).Sum();
                
                // Example: undeleted lines of 300 and 200 give 500; payments of 500 turn NotPaid
                // into PaidByClient. Payments of 0 or 450 keep the previous status.
                if (paymentSum != 0 && orderSum == paymentSum &&
                    fxOrder.PayStatus == SydafenPaymentStatus.NotPaid.DisplayName())
                {
                    return SydafenPaymentStatus.PaidByClient.DisplayName();
                }
                
                return fxOrder.PayStatus;
            }
            
            // An order with no payments is NotPaid on a first build.
            if (payments.Count > 0 &&
                payments.All(p => p.Status == PaymentStatus.Processed))
            {
                return SydafenPaymentStatus.PaidByClient.DisplayName();
            }

            return SydafenPaymentStatus.NotPaid.DisplayName();
        }

        /// <summary>
        /// A previous snapshot's payment type always wins. Otherwise any prepay item gives Prepay,
        /// and any payment that is neither New nor Processed gives NoPay. The rest give AfterPay,
        /// including an order with no payments, since All is true for an empty list.
        /// </summary>
        private string GetPaymentType(IReadOnlyList<IPaymentItem> payments, SydafenOrder fxOrder = null)
        {
            if (fxOrder != null)
            {
                return fxOrder.PaymentType;
            }

            if (payments.FirstOrDefault(p => p.IsPrepay) != null)
            {
                return SydafenPaymentType.Prepay.DisplayName();
            }

            if (! payments.All(p => p.Status == PaymentStatus.New ||
                                    p.Status == PaymentStatus.Processed))
            {
                return SydafenPaymentType.NoPay.DisplayName();
            }

            return SydafenPaymentType.AfterPay.DisplayName();
        }

        /// <summary>
        /// Canceled and Finished from a previous snapshot are final and never revert.
        /// </summary>
        private string GetFxOrderStatus(IOrder order, SydafenOrder fxOrder = null)
        {
            if (fxOrder != null && (fxOrder?.Status == SydafenOrderStatus.Canceled.DisplayName() ||
                                    fxOrder?.Status == SydafenOrderStatus.Finished.DisplayName()))
            {
                return fxOrder.Status;
            }

            // For a delivery order, only the delivery status decides cancellation; the order's
            // Deleted status is not checked here. Either a closed delivery or a closed order
            // counts as finished.
            if (order is IDeliveryOrder deliveryOrder)
            {
                if (deliveryOrder == null || deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled)
                {
                    return SydafenOrderStatus.Canceled.DisplayName();
                }

                if (deliveryOrder.DeliveryStatus == DeliveryStatus.Closed ||
                    order.Status == OrderStatus.Closed)
                {
                    return SydafenOrderStatus.Finished.DisplayName();
                }
            }
            else
            {
                if (order == null || order.Status == OrderStatus.Deleted)
                {
                    return SydafenOrderStatus.Canceled.DisplayName();
                }

                if (order.Status == OrderStatus.Closed)
                {
                    return SydafenOrderStatus.Finished.DisplayName();
                }
            }

            // Deleted lines are counted too. If any product line has a print time the order is
            // Accepted; otherwise it is Created.
            var itemsList = new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>());
            if (itemsList.Count > 0 && itemsList.Where(i => i.PrintTime != null).Count() > 0)
            {
                return SydafenOrderStatus.Accepted.DisplayName();
            }

            return SydafenOrderStatus.Created.DisplayName();
        }

        /// <summary>
        /// Adds the first payment of the external bonus type and the first of the loyalty type; a
        /// missing one counts as 0. Example: 50 external bonus plus 30 loyalty gives 80. A second
        /// payment of the same type is not counted.
        /// </summary>
        private decimal GetBonuses(IOrder order) =>
            (order.Payments
                 ?.FirstOrDefault(p => p.Type.Id == SydafenPlugin.FxExternalBonusPayment.Id)
                 ?.Sum ?? 0)
            + (order.Payments?.FirstOrDefault(p => p.Type.Id == SydafenPlugin.FxLoyaltyPayment.Id)
                 ?.Sum ?? 0);

        /// <summary>
        /// Only the first applied discount whose type matches the configured FlexibleDiscountId is
        /// counted; with none, the result is 0.
        /// </summary>
        private decimal GetDiscounts(IOrder order) =>
            order.AppliedDiscounts
                 ?.FirstOrDefault(
                    d => d.Discount.DiscountType.Id == SymeVo.Sydafen.Properties.Settings
                                                         .Default.FlexibleDiscountId)?.DiscountSum ?? 0;

        /// <summary>
        /// Prefers the total of all payment sums. When that total is 0, either because there are no
        /// payments or because they cancel out, the order's own ResultSum is used. Example:
        /// payments of 400 and 100 give 500.
        /// </summary>
        private decimal GetResultSum(IOrder order)
        {
            var resultSum = order.Payments?.Select(p => p.Sum)?.Sum() ?? 0;
            if (resultSum == 0)
            {
                return order.ResultSum;
            }

            return resultSum;
        }

        #endregion

        #region Equals

        public override bool Equals(object obj)
        {
            return Equals(obj as SydafenOrder);
        }

        /// <summary>
        /// Compares every serialized field. Items and Payments use SequenceEqual, so both lists
        /// must match element by element and in the same order. Items match through Item.Equals and
        /// Customer through FxCustomer.Equals, so two separately built snapshots of an unchanged
        /// order compare equal. The three sums compare numerically as decimals.
        /// </summary>
        public bool Equals(SydafenOrder other)
        {
            if (other == null)
            {
                return false;
            }

            return (Id == null ? other?.Id == null : Id.Equals(other.Id)) &&
                   (TableId == null ? other?.TableId == null : TableId.Equals(other.TableId)) &&
                   (IdServer == null ? other?.IdServer == null : IdServer.Equals(other.IdServer)) &&
                   PaymentType.Equals(other.PaymentType) &&
                   PayStatus.Equals(other.PayStatus) &&
                   Status.Equals(other.Status) &&
                   (Customer == other.Customer || (Customer != null && Customer.Equals(other.Customer)))
                   && (FxAddress == null ? other?.FxAddress == null : ReferenceEquals(FxAddress, other.FxAddress) ||
                                                                      (FxAddress != null &&
                                                                       FxAddress.Equals(other.FxAddress)))
                   && (Items == other.Items ||
                       (Items != null && Items.SequenceEqual(other.Items)))
                   && (Payments == null ? other?.Payments == null : ReferenceEquals(Payments, other.Payments) ||
                                                                    (Payments != null &&
                                                                     Payments.SequenceEqual(other.Payments)))
                   && (ExternalData == null ? other?.ExternalData == null : ReferenceEquals(ExternalData, other.ExternalData) ||
                                                                             (ExternalData != null &&
                                                                              ExternalData.SequenceEqual(other
                                                                                  .ExternalData)))
                   && DiscountSum.Equals(other.DiscountSum)
                   && BonusSum.Equals(other.BonusSum)
                   && ResultSum.Equals(other.ResultSum);
        }

        #endregion
    }
}
