/*
 * Builds the Sydafen order payload for JSON from a front-office IOrder and holds its items,
 * customer and payments as comparable values. The constructor taking only an IOrder derives every
 * field from the order and the plugin's external data. The constructor taking a stored
 * SydafenOrder also rebuilds from the order, but keeps the stored server id, payment type, final
 * statuses and external data, and keeps the stored customer when the card lookup fails. The copy
 * constructor duplicates a stored payload without reading any order. Equality over all serialized
 * fields, down to items, payments and customer, lets a fresh build be compared with a stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.Sydafen.Enums;
using SymeVo.Sydafen.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using SymeVo.Sydafen.Extensions;

namespace SymeVo.Sydafen.DTOs
{
    public class SydafenOrder : IEquatable<SydafenOrder>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("idServer")]
        public int? IdServer { get; set; }

        [JsonProperty("tableId")]
        public string TableId { get; set; }

        /// <summary>
        /// With NullValueHandling.Ignore the "address" key is left out of the JSON when this is
        /// null, as it is for a non-delivery order with no stored address.
        /// </summary>
        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public SydafenAddress SydafenAddress { get; set; }

        [JsonProperty("customer", NullValueHandling = NullValueHandling.Ignore)]
        public SydafenCustomer Customer { get; set; }

        [JsonProperty("items")]
        public List<Item> Items { get; set; }

        [JsonProperty("paymentType")]
        public string PaymentType { get; set; }

        [JsonProperty("payStatus")]
        public string PayStatus { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The order-based constructors always build a list here; only the copy constructor can
        /// carry a null through, which then drops the key from the JSON.
        /// </summary>
        [JsonProperty("payments", NullValueHandling = NullValueHandling.Ignore)]
        public List<SydafenPayment> Payments { get; set; }

        [JsonProperty("externalData", NullValueHandling = NullValueHandling.Ignore)]
        public List<ExternalData> ExternalData { get; set; }

        [JsonProperty("discountSum")]
        public decimal DiscountSum { get; set; }

        [JsonProperty("bonusSum")]
        public decimal BonusSum { get; set; }

        [JsonProperty("resultSum")]
        public decimal ResultSum { get; set; }

        public SydafenOrder()
        {
        }

        /// <summary>
        /// Reads every field from the order. The customer lookup and the external-data read both go
        /// through the plugin context.
        /// </summary>
        public SydafenOrder(IOrder order)
        {
            Id = order.Id.ToString();
            Items = GetItems(order);
            // Uses the number of the first table only. An order with no table gives a null
            // TableId.
            TableId = order.Tables.FirstOrDefault()?.Number.ToString();
            IdServer = GetIdServer(order);
            SydafenAddress = order is IDeliveryOrder deliveryOrder ? new SydafenAddress(deliveryOrder) : null;
            Customer = new SydafenCustomer(order);
            PaymentType = GetPaymentType(order.Payments);
            PayStatus = GetPayStatus(order);
            Payments = GetPayments(order.Payments);
            Status = GetSydafenOrderStatus(order);
            ExternalData = new List<ExternalData>();
            DiscountSum = GetDiscounts(order);
            BonusSum = GetBonuses(order);
            ResultSum = GetResultSum(order);
        }

        /// <summary>
        /// Rebuilds the payload from the current order while keeping the fields that must survive
        /// updates, taken from the stored payload.
        /// </summary>
        public SydafenOrder(IOrder order, SydafenOrder sydafenOrder)
        {
            Id = order.Id.ToString();
            Items = GetItems(order, sydafenOrder);
            TableId = order.Tables.FirstOrDefault()?.Number.ToString();
            // The server id is only carried over from the stored payload here; the order's
            // external data is not read for it, unlike in the single-argument constructor.
            IdServer = sydafenOrder?.IdServer ?? null;
            // A delivery order always rebuilds the address from itself. Any other order keeps the
            // stored address, or null when nothing is stored.
            SydafenAddress = order is IDeliveryOrder deliveryOrder
                ? new SydafenAddress(deliveryOrder)
                : sydafenOrder?.SydafenAddress ?? null;
            // The card lookup runs on every update and keeps the stored customer when it fails.
            Customer = new SydafenCustomer(order, sydafenOrder);
            PaymentType = GetPaymentType(order.Payments, sydafenOrder);
            PayStatus = GetPayStatus(order, sydafenOrder);
            // Payments are always rebuilt from the order, so removed or added payments show up in
            // the new payload.
            Payments = GetPayments(order.Payments);
            Status = GetSydafenOrderStatus(order, sydafenOrder);
            // A new list is built so that additions to this payload do not change the stored one's
            // list.
            ExternalData = sydafenOrder?.ExternalData != null
                ? new List<ExternalData>(sydafenOrder.ExternalData)
                : new List<ExternalData>();
            // The sums are always read again from the order, so later changes reach the service.
            DiscountSum = GetDiscounts(order);
            BonusSum = GetBonuses(order);
            ResultSum = GetResultSum(order);
        }

        /// <summary>
        /// The Items, Payments and ExternalData lists are new, but their elements are the same
        /// objects as in the source. Customer and address are shared references.
        /// </summary>
        public SydafenOrder(SydafenOrder sydafenOrder)
        {
            Id = sydafenOrder.Id;
            Items = new List<Item>(sydafenOrder.Items);
            TableId = sydafenOrder.TableId;
            IdServer = sydafenOrder?.IdServer ?? null;
            SydafenAddress = sydafenOrder?.SydafenAddress ?? null;
            Customer = sydafenOrder.Customer;
            PaymentType = sydafenOrder.PaymentType;
            PayStatus = sydafenOrder.PayStatus;
            Payments = sydafenOrder?.Payments == null ? (List<SydafenPayment>) null : new List<SydafenPayment>(sydafenOrder.Payments);
            Status = sydafenOrder.Status;
            ExternalData = sydafenOrder?.ExternalData == null
                ? new List<ExternalData>()
                : new List<ExternalData>(sydafenOrder.ExternalData);
            DiscountSum = sydafenOrder?.DiscountSum ?? 0;
            BonusSum = sydafenOrder?.BonusSum ?? 0;
            ResultSum = sydafenOrder?.ResultSum ?? 0;
        }

        /// <summary>
        /// Maps the order's non-deleted product lines to Items. Lines of any other kind are
        /// ignored.
        /// </summary>
        public static List<Item> GetItems(IOrder order, SydafenOrder sydafenOrder = null)
        {
            var itemsList = order.Items.OfType<IOrderProductItem>().ToList();
            // A deleted order whose product lines are all deleted would otherwise give an empty
            // list. In that case the last stored items are sent instead, provided there are any.
            if (order.Status == OrderStatus.Deleted &&
                itemsList.Where(i => !i.Deleted).Count() == 0 &&
                sydafenOrder != null &&
                sydafenOrder.Items.Count > 0)
            {
                // This returns the stored list instance itself, not a copy.
                return sydafenOrder.Items;
            }

            var items = new List<Item>();
            itemsList.Where(i => !i.Deleted)
                .ForEach(i =>
                {
                    var item = new Item(i);
                    items.Add(item);
                });

            return new List<Item>(items);
        }

        private int? GetIdServer(IOrder order)
        {
            try
            {
                // Reads the JSON stored under the plugin's key on the order. When no data is
                // stored, the result is null.
                var json = order.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey);
                if (json == null)
                {
                    return default(int?);
                }

                var orderExternalData = JsonConvert.DeserializeObject<OrderExternalData>(json);
                return orderExternalData?.IdServer;
            }
            catch (Exception ex)
            {
                // A malformed JSON value is logged and treated like missing data, so building the
                // order still goes on.
                PluginContext.Log.Error("Error DeserializeObject.", ex);
                return default(int?);
            }
        }

        /// <summary>
        /// Each payment item becomes one SydafenPayment, in the order's payment order.
        /// </summary>
        private List<SydafenPayment> GetPayments(IReadOnlyList<IPaymentItem> payments)
        {
            var paymentsList = new List<SydafenPayment>();
            payments.ForEach(item =>
            {
                var sydafenPayment = new SydafenPayment(item);
                paymentsList.Add(sydafenPayment);
            });
            return new List<SydafenPayment>(paymentsList);
        }

        /// <summary>
        /// The order of checks matters. A stored paid status (by client or by admin) always wins. A
        /// stored order with an Id can only move from NotPaid to PaidByClient. A fresh order is
        /// paid only when it has payments and every one of them is Paid.
        /// </summary>
        private string GetPayStatus(IOrder order, SydafenOrder sydafenOrder = null)
        {
            var payments = order.Payments;
            if (sydafenOrder != null)
            {
                if (sydafenOrder?.PayStatus == SydafenPaymentStatus.PaidByClient.DisplayName() ||
                    sydafenOrder?.PayStatus == SydafenPaymentStatus.PaidByAdmin.DisplayName())
                {
                    return sydafenOrder.PayStatus;
                }
            }

            if (sydafenOrder != null && !string.IsNullOrEmpty(sydafenOrder.Id))
            {
                // The order is fetched again by its Id to get its current items. The payments
                // compared below are still those of the order passed in.
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                var resultSum = order.Items.OfType<IOrderProductItem>().Where(c => !c.Deleted).Select(c => c.ResultSum).Sum();
                var summ = payments.Select(c => c.Sum).Sum();
                // Example: non-deleted lines worth 300 and 200 give 500, and payments of 500 make
                // a stored NotPaid become PaidByClient. The summ != 0 test stops an order with no
                // lines and no payments (0 == 0) from counting as paid.
                if (summ != 0 && resultSum == summ && sydafenOrder.PayStatus == SydafenPaymentStatus.NotPaid.DisplayName())
                {
                    return SydafenPaymentStatus.PaidByClient.DisplayName();
                }

                return sydafenOrder.PayStatus;
            }

            // With no payments this falls through to NotPaid, because the Count check comes before
            // All.
            if (payments.Count > 0 && payments.All(p => p.Status == PaymentStatus.Paid))
            {
                return SydafenPaymentStatus.PaidByClient.DisplayName();
            }

            return SydafenPaymentStatus.NotPaid.DisplayName();
        }

        /// <summary>
        /// A stored payload always keeps its payment type, so the type is fixed by the first build.
        /// </summary>
        private string GetPaymentType(IReadOnlyList<IPaymentItem> payments, SydafenOrder sydafenOrder = null)
        {
            if (sydafenOrder != null)
            {
                return sydafenOrder.PaymentType;
            }

            // Any prepay payment makes the whole order Prepay, whatever the other payments are.
            if (payments.FirstOrDefault(p => p.IsPrepay) != null)
                return SydafenPaymentType.Prepay.DisplayName();

            // All is true on an empty list, so an order with no payments yields AfterPay, not
            // NoPay.
            if (!payments.All(p => (p.Status == PaymentStatus.Payout || p.Status == PaymentStatus.Paid)))
                return SydafenPaymentType.NoPay.DisplayName();

            return SydafenPaymentType.AfterPay.DisplayName();
        }

        private string GetSydafenOrderStatus(IOrder order, SydafenOrder sydafenOrder = null)
        {
            // With the stored payload null, both comparisons see a null status and fail. So this
            // returns early only when the stored status is Canceled or Finished, which keeps final
            // statuses from being reopened.
            if (sydafenOrder != null &&
                sydafenOrder?.Status == SydafenOrderStatus.Canceled.DisplayName() ||
                sydafenOrder?.Status == SydafenOrderStatus.Finished.DisplayName())
                return sydafenOrder.Status;

            // For a delivery order, Failed gives Canceled, and Complete or a closed order gives
            // Finished. Any other delivery state falls through to the printed-item check below.
            if (order is IDeliveryOrder deliveryOrder)
            {
                if (deliveryOrder == null || deliveryOrder.DeliveryStatus == DeliveryStatus.Failed)
                    return SydafenOrderStatus.Canceled.DisplayName();
                if (deliveryOrder.DeliveryStatus == DeliveryStatus.Complete || order.Status == OrderStatus.Closed)
                    return SydafenOrderStatus.Finished.DisplayName();
            }
            else if (order == null || order.Status == OrderStatus.Deleted)
            {
                return SydafenOrderStatus.Canceled.DisplayName();
            }
            else if (order.Status == OrderStatus.Closed)
                return SydafenOrderStatus.Finished.DisplayName();

            var items = new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>());
            // An order counts as Accepted once any product line has a print time. Deleted lines
            // are not filtered out here, unlike in GetItems.
            if (items.Count > 0 && items.Where(i => i.PrintTime.HasValue).Count() > 0)
                return SydafenOrderStatus.Accepted.DisplayName();

            return SydafenOrderStatus.Created.DisplayName();
        }

        /// <summary>
        /// Adds the sums of the first payment of the external bonus type and the first of the
        /// loyalty type. Example: 100 and 50 give 150, and a missing type adds 0. Further payments
        /// of the same type are not counted.
        /// </summary>
        private decimal GetBonuses(IOrder order)
        {
            return (order.Payments
                       ?.FirstOrDefault(p => p.Type.Id == SydafenPlugin.SydafenExternalBonusPayment.Id)?.Sum ?? 0) +
                   (order.Payments
                       ?.FirstOrDefault(p => p.Type.Id == SydafenPlugin.SydafenLoyaltyPayment.Id)?.Sum ?? 0);
        }

        /// <summary>
        /// Takes the sum of the first applied discount whose type matches the configured flexible
        /// discount id, or 0 if there is none.
        /// </summary>
        private decimal GetDiscounts(IOrder order)
        {
            return order.AppliedDiscounts
                       ?.FirstOrDefault(d => d.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId)
                       ?.DiscountSum ?? 0;
        }

        /// <summary>
        /// Example: payments of 300 and 200 give 500. An order with no payments, or whose payments
        /// sum to 0, reports the order's own ResultSum instead.
        /// </summary>
        private decimal GetResultSum(IOrder order)
        {
            var result = order.Payments
                ?.Select(p => p.Sum)
                ?.Sum() ?? 0;
            return result == 0 ? order.ResultSum : result;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SydafenOrder);
        }

        /// <summary>
        /// Compares field by field. Ids, table and server id compare with nulls treated as equal.
        /// PaymentType, PayStatus and Status call Equals on this instance's values, so these must
        /// be non-null. Lists go through SequenceEqual, so the element order counts, and elements
        /// use their own Equals.
        /// </summary>
        public bool Equals(SydafenOrder otherOrder)
        {
            if (otherOrder == null) return false;
            if (this == null) return false;

            return ((Id == null && otherOrder.Id == null) || (Id != null && Id.Equals(otherOrder.Id)))
                   && ((TableId == null && otherOrder.TableId == null) ||
                       (TableId != null && TableId.Equals(otherOrder.TableId)))
                   && (IdServer == null && otherOrder.IdServer == null ||
                       IdServer != null && IdServer.Equals(otherOrder.IdServer))
                   && PaymentType.Equals(otherOrder.PaymentType)
                   && PayStatus.Equals(otherOrder.PayStatus)
                   && Status.Equals(otherOrder.Status)
                   && (Customer == null && otherOrder.Customer == null || Customer == otherOrder.Customer ||
                       (Customer != null && Customer.Equals(otherOrder.Customer)))
                   && (SydafenAddress == null && otherOrder.SydafenAddress == null || (object) SydafenAddress == otherOrder.SydafenAddress ||
                       (SydafenAddress != null && SydafenAddress.Equals(otherOrder.SydafenAddress)))
                   && (Items == null && otherOrder.Items == null || Items == otherOrder.Items ||
                       (Items != null && Items.SequenceEqual(otherOrder.Items)))
                   && (Payments == null && otherOrder.Payments == null || Payments == otherOrder.Payments ||
                       (Payments != null && Payments.SequenceEqual(otherOrder.Payments)))
                   && (ExternalData == null && otherOrder.ExternalData == null || ExternalData == otherOrder.ExternalData ||
                       (ExternalData != null && ExternalData.SequenceEqual(otherOrder.ExternalData)))
                   && DiscountSum.Equals(otherOrder.DiscountSum)
                   && BonusSum.Equals(otherOrder.BonusSum)
                   && ResultSum.Equals(otherOrder.ResultSum);
        }
    }

    /// <summary>
    /// One product line of the payload: the line id, product id, amount and unit price, all as they
    /// stood on the order line.
    /// </summary>
    public class Item : IEquatable<Item>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal Amount { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        public Item()
        {
        }

        public Item(Item item)
        {
            Id = item.Id;
            ProductId = item.ProductId;
            Price = item.Price;
            Amount = item.Amount;
            Price = item.Price;
        }

        public Item(Guid? id, Guid productId, decimal amount, decimal price)
        {
            Id = id.ToString();
            ProductId = productId.ToString();
            Amount = amount;
            Price = price;
        }

        /// <summary>
        /// The Id is the order line's id and ProductId is the product's id, both as strings.
        /// </summary>
        public Item(IOrderProductItem orderProductItem)
        {
            Id = orderProductItem.Id.ToString();
            ProductId = orderProductItem.Product.Id.ToString();
            Amount = orderProductItem.Amount;
            Price = orderProductItem.Price;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Item);
        }

        /// <summary>
        /// All four fields must match. ProductId has Equals called on it directly, so it must be
        /// non-null on this instance.
        /// </summary>
        public bool Equals(Item other)
        {
            if (other == null) return false;

            return ((Id == null && other?.Id == null) || (Id != null && Id.Equals(other.Id))) &&
                   (Amount.Equals(other.Amount)) && (Price.Equals(other.Price)) && ProductId.Equals(other.ProductId);
        }
    }

    /// <summary>
    /// The card holder linked to an order. Id and Phone come from the client record and Name from
    /// the card's user, so all three stay null unless both lookups succeed.
    /// </summary>
    public class SydafenCustomer : IEquatable<SydafenCustomer>
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        public SydafenCustomer()
        {
        }

        /// <summary>
        /// Looks up the customer for a fresh order. A card number stored in the order's external
        /// data takes priority. A delivery order without external data is looked up by the first
        /// phone of its client. Any other order without external data gets a customer with all
        /// fields null.
        /// </summary>
        public SydafenCustomer(IOrder order)
        {
            OrderExternalData orderExternalData =
                OrderExternalData.JsonDeserializer(
                    PluginContext.Operations.TryGetOrderExternalDataByKey(order, SydafenPlugin.ExternalDataKey));
            SydafenClient sydafenClient = null;
            SydafenCardInfo cardInfo = null;
            if (orderExternalData == null)
            {
                if (order is IDeliveryOrder deliveryOrder)
                {
                    var phone = deliveryOrder.Client?.Phones?.FirstOrDefault()?.Value;
                    // No phone means no remote call. The client is then fetched only when the card
                    // found has a CardId, using the card's Number.
                    cardInfo = string.IsNullOrEmpty(phone) ? null : SydafenPlugin.ApiClient.GetUserCards(phone);
                    sydafenClient = string.IsNullOrEmpty(cardInfo?.CardId)
                        ? null
                        : SydafenPlugin.ApiClient.GetClient(cardInfo.Number);
                }
            }
            else
            {
                // The card info is only requested after the client lookup returns a record, so a
                // failed client lookup skips the second call.
                sydafenClient = string.IsNullOrEmpty(orderExternalData?.CardNumber)
                    ? null
                    : SydafenPlugin.ApiClient.GetClient(orderExternalData.CardNumber);
                cardInfo = sydafenClient == null
                    ? null
                    : SydafenPlugin.ApiClient.GetCardInfoByCardNumber(orderExternalData.CardNumber);
            }

            // Both records are needed because the fields come from each of them. When either
            // lookup failed, the fields stay null.
            if (cardInfo == null || sydafenClient == null)
                return;
            Id = sydafenClient.ClientId;
            Name = cardInfo.User.Fio;
            Phone = sydafenClient.Phone;
        }

        /// <summary>
        /// Falls back to the customer held by sydafenOrder when the lookup by card fails, so
        /// sydafenOrder must be non-null.
        /// </summary>
        public SydafenCustomer(IOrder order, SydafenOrder sydafenOrder)
        {
            OrderExternalData orderExternalData =
                OrderExternalData.JsonDeserializer(
                    PluginContext.Operations.TryGetOrderExternalDataByKey(order, SydafenPlugin.ExternalDataKey));
            // Unlike the single-argument constructor, this one has no phone fallback for delivery
            // orders. Only a card number in the external data is looked up.
            SydafenClient client = string.IsNullOrEmpty(orderExternalData?.CardNumber)
                ? null
                : SydafenPlugin.ApiClient.GetClient(orderExternalData.CardNumber);
            SydafenCardInfo cardInfo = client == null
                ? null
                : SydafenPlugin.ApiClient.GetCardInfoByCardNumber(orderExternalData.CardNumber);
            if (cardInfo != null && client != null)
            {
                Id = client.ClientId;
                Name = cardInfo.User.Fio;
                Phone = client.Phone;
            }
            else
            {
                Id = sydafenOrder.Customer?.Id ?? null;
                Name = sydafenOrder.Customer?.Name;
                Phone = sydafenOrder.Customer?.Phone;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SydafenCustomer);
        }

        /// <summary>
        /// Id is a nullable int, so two null Ids compare as equal. Name and Phone use
        /// string.Equals, which also treats two nulls as equal.
        /// </summary>
        public bool Equals(SydafenCustomer other)
        {
            if (other == null) return false;

            return Id.Equals(other.Id) && string.Equals(Name, other.Name) && string.Equals(Phone, other.Phone);
        }
    }
}
