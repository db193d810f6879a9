/*
 * Builds a JSON record of a front-end order with its live items, customer, address, payments,
 * statuses and sums, and compares two records field by field. There are three ways to build one:
 * from the order alone, from the order plus the previous record, or as a copy of a record. On the
 * update path, the server id, payment type, final statuses and external data come from the
 * previous record, while the items, payments and sums are read again from the order. The helpers
 * that set pay status and customer call the plugin's order operations and API client, so building
 * a record can make remote lookups.
 */
using SymeVo.Taldero.Models.Enums;
using SymeVo.Taldero.Models.Extensions;
using SymeVo.Taldero.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Taldero.Models.DTOs
{
    /// <summary>
    /// The three sums are public fields, not properties, and are still written to JSON through
    /// their attributes.
    /// </summary>
    public class FxOrder : IEquatable<FxOrder>
    {
        /// <summary>
        /// Сумма скидки по заказу.
        /// </summary>
        [JsonProperty("discountSum")]
        public decimal DiscountSum;
        /// <summary>
        /// Ообщая сумма бонусов списанных и начисленных.
        /// </summary>
        [JsonProperty("bonusSum")]
        public decimal BonusSum;
        /// <summary>
        /// Сумма к оплате.
        /// </summary>
        [JsonProperty("resultSum")]
        public decimal ResultSum;
        /// <summary>
        /// Holds the order's Guid as a string in every constructor that reads an order.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Read from the order's external data only on first load; on updates it is copied from the
        /// previous record.
        /// </summary>
        [JsonProperty("idServer")]
        public int? IdServer { get; set; }
        [JsonProperty("tableId")]
        public string TableId { get; set; }
        /// <summary>
        /// Left out of the JSON when null, which is the case for a non-delivery order on first
        /// load.
        /// </summary>
        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public FxAddress FxAddress { get; set; }
        [JsonProperty("customer", NullValueHandling = NullValueHandling.Ignore)]
        public FxCustomer Customer { get; set; }
        [JsonProperty("items")]
        public List<Item> Items { get; set; }
        [JsonProperty("paymentType")]
        public string PaymentType { get; set; }
        [JsonProperty("payStatus")]
        public string PayStatus { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("payments", NullValueHandling = NullValueHandling.Ignore)]
        public List<FxPayment> Payments { get; set; }
        [JsonProperty("externalData", NullValueHandling = NullValueHandling.Ignore)]
        public List<ExternalData> ExternalData { get; set; }

        /// <summary>
        /// Gives Json.NET a public parameterless constructor to fill the record from JSON.
        /// </summary>
        public FxOrder() { }

        // Первая загрузка
        public FxOrder(IOrder order)
        {
            Id = order.Id.ToString();
            Items = GetItems(order);
            // Uses the first table's number, or null when the order has no tables.
            TableId = order.Tables.FirstOrDefault()?.Number.ToString();
            IdServer = GetIdServer(order);
            FxAddress = order is IDeliveryOrder deliveryOrder ? new FxAddress(deliveryOrder) : null;

            // Получаем карту, по которой можно получить данные о клиенте
            Customer = new FxCustomer(order);
            PaymentType = GetPaymentType(order.Payments);
            PayStatus = GetPayStatus(order);
            Payments = GetPayments(order.Payments);
            Status = GetFxOrderStatus(order);
            // External data always starts as an empty list here.
            ExternalData = new List<ExternalData>();
            DiscountSum = GetDiscounts(order);
            BonusSum = GetBonuses(order);
            ResultSum = GetResultSum(order);
        }

        /// <summary>
        /// The previous record supplies the fallbacks: server id, payment type, final statuses, the
        /// address of a non-delivery order and the customer when the card lookup fails.
        /// </summary>
        public FxOrder(IOrder order, FxOrder fxOrder)
        {
            Id = order.Id.ToString();
            Items = GetItems(order, fxOrder);
            TableId = order.Tables.FirstOrDefault()?.Number.ToString();
            // The server id is not read again from external data; it only carries over from the
            // previous record.
            IdServer = fxOrder?.IdServer;
            // A non-delivery order keeps the previous record's address instead of dropping it.
            FxAddress = order is IDeliveryOrder deliveryOrder ? new FxAddress(deliveryOrder) : fxOrder?.FxAddress;
            // The card-lookup constructor runs on every update and keeps the earlier customer's
            // values when the lookup fails.
            Customer = new FxCustomer(order, fxOrder);
            PaymentType = GetPaymentType(order.Payments, fxOrder);
            PayStatus = GetPayStatus(order, fxOrder);
            Payments = GetPayments(order.Payments);
            Status = GetFxOrderStatus(order, fxOrder);
            // A new list is made, so adding to this record's external data leaves the previous
            // record's list unchanged, although the elements themselves are shared.
            ExternalData = fxOrder?.ExternalData == null ?
                new List<ExternalData>() : new List<ExternalData>(fxOrder.ExternalData);

            // The sums are always read again from the order, so changes in items, payments or
            // discounts reach the record.
            DiscountSum = GetDiscounts(order);
            BonusSum = GetBonuses(order);
            ResultSum = GetResultSum(order);
        }

        /// <summary>
        /// Lists get new instances but share their elements, and Customer and FxAddress are shared
        /// references, so changing a nested object affects both records.
        /// </summary>
        public FxOrder(FxOrder fxOrder)
        {
            Id = fxOrder.Id;
            Items = new List<Item>(fxOrder.Items);
            TableId = fxOrder.TableId;
            IdServer = fxOrder?.IdServer;
            FxAddress = fxOrder?.FxAddress;
            Customer = fxOrder.Customer;
            PaymentType = fxOrder.PaymentType;
            PayStatus = fxOrder.PayStatus;
            Payments = fxOrder?.Payments == null ? null : new List<FxPayment>(fxOrder.Payments);
            Status = fxOrder.Status;
            ExternalData = fxOrder?.ExternalData == null ?
                new List<ExternalData>() : new List<ExternalData>(fxOrder.ExternalData);

            DiscountSum = fxOrder != null ? fxOrder.DiscountSum : 0;
            BonusSum = fxOrder != null ? fxOrder.BonusSum : 0;
            ResultSum = fxOrder != null ? fxOrder.ResultSum : 0;
        }

        /// <summary>
        /// Keeps only non-deleted product items and skips other kinds of order item. When an order
        /// is deleted with no live items left, it returns the previous record's own Items list, not
        /// a copy. For example, an order deleted after its 3 items were removed keeps those 3 items
        /// instead of going empty.
        /// </summary>
        public static List<Item> GetItems(IOrder order, FxOrder fxOrder = null)
        {
            List<IOrderProductItem> orderItems = order.Items.OfType<IOrderProductItem>().ToList();
            // Восстанавливаем список наименований последнего успешного обновления,если заказ отменен и в нем больше нет предметов
            if (order.Status ==  OrderStatus.Deleted &&
                orderItems.Where(i => i.Deleted == false).Count() == 0 &&
                fxOrder != null &&
                fxOrder.Items.Count > 0)
                return fxOrder.Items;

            List<Item> items = new List<Item>();
            orderItems.Where(i => i.Deleted == false).ForEach(i => items.Add(new Item(i)));
            return new List<Item>(items);
        }

        /// <summary>
        /// Reads the external data stored under the card-number key and takes IdServer from it; a
        /// missing key gives null, and a deserialization error is logged and also gives null.
        /// </summary>
        private int? GetIdServer(IOrder order)
        {
            try
            {
                string orderDeserialize = order.TryGetOrderExternalDataByKey("Food-x card_number");
                return orderDeserialize == null ?
                    (int?)null : JsonConvert.DeserializeObject<OrderExternalData>(orderDeserialize)?.IdServer;
            }
            catch(Exception ex)
            {
                PluginContext.Log.Error("Error DeserializeObject.", ex);
                return null;
            }
        }

        /// <summary>
        /// Makes one FxPayment for each payment item, in the order's payment order.
        /// </summary>
        private List<FxPayment> GetPayments(IReadOnlyList<IPaymentItem> payments)
        {
            var paymentsList = new List<FxPayment>();
            payments.ForEach(item => paymentsList.Add(new FxPayment(item)));
            return new List<FxPayment>(paymentsList);
        }

        /// <summary>
        /// A previous PaidByClient or PaidByAdmin status is kept. Otherwise, when a previous record
        /// with an Id exists, NotPaid becomes PaidByClient only if the payments total is nonzero
        /// and equals the total of live item sums. For example, items of 500 and 250 paid by 750
        /// give PaidByClient, while 500 paid stays NotPaid. Without a previous record, the status
        /// is PaidByClient only when at least one payment exists and all are Paid.
        /// </summary>
        private string GetPayStatus(IOrder order, FxOrder fxOrder = null)
        {
            // The payments are taken from the order that was passed in, before the order variable
            // is replaced by a fresh fetch, so the payment total uses the original order and the
            // item total uses the fetched one.
            var payments = order.Payments;
            if (fxOrder != null)
            {
                if (fxOrder?.PayStatus == FxPaymentStatus.PaidByClient.DisplayName() ||
                    fxOrder?.PayStatus == FxPaymentStatus.PaidByAdmin.DisplayName())
                {
                    return fxOrder.PayStatus;
                }
            }

            if (fxOrder != null && !string.IsNullOrEmpty(fxOrder.Id))
            {
                order = PluginContext.Operations.TryGetOrderById(order.Id);
                var orderSum = order.Items.OfType<IOrderProductItem>().Where(c => c.Deleted == false).Select(c => c.ResultSum).Sum();
                var paymentsSum = payments.Select(c => c.Sum).Sum();
                if (paymentsSum != 0 && orderSum == paymentsSum && fxOrder.PayStatus == FxPaymentStatus.NotPaid.DisplayName())
                {
                    return FxPaymentStatus.PaidByClient.DisplayName();
                }
                return fxOrder.PayStatus;
            }
            return payments.Count > 0 && payments.All(p => p.Status == PaymentStatus.Paid) ?
                FxPaymentStatus.PaidByClient.DisplayName() : 
                FxPaymentStatus.NotPaid.DisplayName();
        }

        /// <summary>
        /// Any previous record's type wins. Otherwise a prepay payment gives Prepay, all payments
        /// in Wait or Paid give AfterPay, and anything else gives NoPay. An empty payment list
        /// passes the All check, so an order with no payments gives AfterPay.
        /// </summary>
        private string GetPaymentType(IReadOnlyList<IPaymentItem> payments, FxOrder fxOrder = null)
        {
            if (fxOrder != null)
            {
                return fxOrder.PaymentType;
            }
            else
            {
                if (payments.FirstOrDefault(p => p.IsPrepay) != null)
                {
                    return FxPaymentType.Prepay.DisplayName();
                }
                else if (payments.All(p => p.Status == PaymentStatus.Wait || p.Status == PaymentStatus.Paid))
                {
                    return FxPaymentType.AfterPay.DisplayName();
                }
                else
                {
                    return FxPaymentType.NoPay.DisplayName();
                }
            }
        }

        /// <summary>
        /// A previous Canceled or Finished status is kept. A cancelled delivery gives Canceled, and
        /// a closed delivery or closed order gives Finished. For a non-delivery order, Deleted
        /// gives Canceled and Closed gives Finished. Any other case falls through to the print
        /// check.
        /// </summary>
        private string GetFxOrderStatus(IOrder order, FxOrder fxOrder = null)
        {
            if (fxOrder != null && 
                fxOrder?.Status == FxOrderStatus.Canceled.DisplayName() || 
                fxOrder?.Status == FxOrderStatus.Finished.DisplayName())
            {
                return fxOrder.Status;
            }
            if (order is IDeliveryOrder deliveryOrder)
            {
                if (deliveryOrder == null || deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled)
                {
                    return FxOrderStatus.Canceled.DisplayName();
                }
                else if (deliveryOrder.DeliveryStatus == DeliveryStatus.Closed || order.Status == OrderStatus.Closed)
                {
                    return FxOrderStatus.Finished.DisplayName();
                }
            }
            else
            {
                if (order == null || order.Status == OrderStatus.Deleted)
                {
                    return FxOrderStatus.Canceled.DisplayName();
                }
                else if (order.Status == OrderStatus.Closed)
                {
                    return FxOrderStatus.Finished.DisplayName();
                }
            }
            // Deleted items are counted too, so one printed item, even a deleted one, makes the
            // status Accepted; otherwise it is Created.
            IReadOnlyList<IOrderProductItem> items = new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>());
            if (items.Count > 0)
            {
                if (items.Where(i => i.PrintTime != null).Count() > 0)
                {
                    return FxOrderStatus.Accepted.DisplayName();
                }
            }
            return FxOrderStatus.Created.DisplayName();
        }

        // Учитываются списанные и начисленные
        private decimal GetBonuses(IOrder order)
        {
            var payments = order.Payments;
            var sumPlus = payments?.FirstOrDefault(p => p.Type.Id == TalderoPlugin.FxExternalBonusPayment.Id)?.Sum ?? default;
            var sumMinus = payments?.FirstOrDefault(p => p.Type.Id == TalderoPlugin.FxLoyaltyPayment.Id)?.Sum ?? default;
            return sumPlus + sumMinus;
        }

        /// <summary>
        /// Сумма скидки, применяемая по умолчанию.
        /// </summary>
        /// <returns> Сумма скидки.</returns>
        private decimal GetDiscounts(IOrder order)
        {
            var discount = order.AppliedDiscounts?.FirstOrDefault(d => d.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId)?.DiscountSum;
            return discount ?? default;
        }

        // Если 0, то используем resultSum с заказа
        private decimal GetResultSum(IOrder order)
        {
            var resultSum = order.Payments?.Select(p => p.Sum)?.Sum() ?? default;
            if (resultSum != default)
                return resultSum;
            return order.ResultSum;
        }

        public override bool Equals(object obj) => Equals(obj as FxOrder);

        /// <summary>
        /// Compares Id, TableId, IdServer, the three status strings, customer, address, then Items,
        /// Payments and ExternalData element by element in order, then the three sums. Decimal
        /// Equals compares values, so 1.0 equals 1.00, but the same items listed in a different
        /// order make the records unequal.
        /// </summary>
        public bool Equals(FxOrder other)
        {
            if (other == null)
                return false;

            if (this.Id == null ? other?.Id == null : this.Id.Equals(other.Id))
                if (this.TableId == null ? other?.TableId == null : this.TableId.Equals(other.TableId))
                    if ((this?.IdServer == null ? other?.IdServer == null : this.IdServer.Equals(other.IdServer)) &&
                            PaymentType.Equals(other.PaymentType) && PayStatus.Equals(other.PayStatus) &&
                            Status.Equals(other.Status))
                        if(this.Customer == other.Customer || this.Customer != null && this.Customer.Equals(other.Customer))
                            if(this?.FxAddress == null ? other?.FxAddress == null : this.FxAddress == other.FxAddress || this.FxAddress != null && this.FxAddress.Equals(other.FxAddress))
                                if(Items == other.Items || Items != null && Items.SequenceEqual(other.Items))
                                    if(Payments == other.Payments || Payments != null && Payments.SequenceEqual(other.Payments))
                                        if(this?.ExternalData == other?.ExternalData || this?.ExternalData != null && this.ExternalData.SequenceEqual(other.ExternalData))
                                            if(this.DiscountSum.Equals(other.DiscountSum) && this.BonusSum.Equals(other.BonusSum) && this.ResultSum.Equals(other.ResultSum))
                                                return true;
            return false;
        }
    }

    /// <summary>
    /// One product line of an order, identified by its own Id and its product's Id.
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

        public Item () { }

        public Item(Item item)
        {
            Id = item.Id;
            ProductId = item.ProductId;
            Price = item.Price;
            Amount = item.Amount;
            Price = item.Price;
        }

        /// <summary>
        /// A null id becomes an empty string, because a Nullable Guid with no value gives "" from
        /// ToString.
        /// </summary>
        public Item (Guid? id, Guid productId, decimal amount, decimal price)
        {
            Id = id.ToString();
            ProductId = productId.ToString();
            Amount = amount;
            Price = price;
        }

        /// <summary>
        /// Copies the line's Id, product Id, amount and price, so a modifier or other non-product
        /// item never becomes an Item.
        /// </summary>
        public Item(IOrderProductItem orderProductItem) : this()
        {
            Id = orderProductItem.Id.ToString();
            ProductId = orderProductItem.Product.Id.ToString();
            Amount = orderProductItem.Amount;
            Price = orderProductItem.Price;
        }

        public override bool Equals(object obj) => Equals(obj as Item);

        /// <summary>
        /// All four fields must match. A null Id only equals another null Id.
        /// </summary>
        public bool Equals(Item other)
        {
            if (other == null)
                return false;

            if (this.Id == null ? other?.Id == null : this.Id.Equals(other.Id))
                if (this.Amount.Equals(other.Amount))
                    if (this.Price.Equals(other.Price))
                        if (this.ProductId.Equals(other.ProductId))
                            return true;

            return false;
        }


    }

    /// <summary>
    /// The loyalty client attached to an order; all three properties stay null when no client is
    /// found.
    /// </summary>
    public class FxCustomer : IEquatable<FxCustomer>
    {
        [JsonProperty("id")]
        public int? Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }

        public FxCustomer() { }

        // Для первой передачи в фудхолл
        public FxCustomer(IOrder order)
        {
            var orderData = OrderExternalData.JsonDeserializer(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Food-x card_number"));
            FxClient fxClient;
            FxCardInfo card;
            if (orderData == null)
            {
                if (order is IDeliveryOrder deliveryOrder)
                {
                    var phoneNumber = deliveryOrder.Client?.Phones?.FirstOrDefault()?.Value;
                    card = string.IsNullOrEmpty(phoneNumber) ? null :
                        TalderoPlugin.ApiClient.GetUserCards(phoneNumber);
                    fxClient = string.IsNullOrEmpty(card?.CardId) ? null :
                        TalderoPlugin.ApiClient.GetClient(card.Number);
                }
                else
                {
                    fxClient = null;
                    card = null;
                }
            }
            else
            {
                fxClient = string.IsNullOrEmpty(orderData?.CardNumber) ? null :
                    TalderoPlugin.ApiClient.GetClient(orderData.CardNumber);
                card = fxClient == null ? null : TalderoPlugin.ApiClient.GetCardInfoByCardNumber(orderData.CardNumber);
            }

            // Both the card and the client are needed; if either is missing, the customer keeps
            // null Id, Name and Phone.
            if (card == null || fxClient == null)
                return;

            Id = fxClient.ClientId;
            Name = card.User.Fio;
            Phone = fxClient.Phone;
        }

        // Для изменения карты в фудхолл
        public FxCustomer(IOrder order, FxOrder fxOrder)
        {
            var orderData = OrderExternalData.JsonDeserializer(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Food-x card_number"));
            FxClient fxClient = string.IsNullOrEmpty(orderData?.CardNumber) ? null :
                TalderoPlugin.ApiClient.GetClient(orderData.CardNumber);
            FxCardInfo card = fxClient == null ? null : TalderoPlugin.ApiClient.GetCardInfoByCardNumber(orderData.CardNumber);

            if (card == null || fxClient == null)
            {
                Id = fxOrder.Customer?.Id;
                Name = fxOrder.Customer?.Name;
                Phone = fxOrder.Customer?.Phone;
                return;
            }

            Id = fxClient.ClientId;
            Name = card.User.Fio;
            Phone = fxClient.Phone;
        }

        public override bool Equals(object obj) => Equals(obj as FxCustomer);
        /// <summary>
        /// Id is compared as a nullable int, so two null Ids are equal; Name and Phone match by
        /// exact string value, with null equal to null.
        /// </summary>
        public bool Equals(FxCustomer other)
        {
            if (other == null)
                return false;

            return Id.Equals(other.Id) && string.Equals(Name, other.Name) && string.Equals(Phone, other.Phone);
        }
    }
}
