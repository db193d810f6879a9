/*
 * Watches order change events on the main cash desk and mirrors orders to Sydafen. OnNext re-reads
 * the order and drops one event for ids queued in either of the two static skip lists. It then
 * attempts an order update at most once per five seconds per order, unless the order is closed or
 * deleted. When an order first reaches Closed, it also sends loyalty payment info for orders
 * carrying a card number. It sends an anonymous-guest order when the order is not linked to
 * Sydafen or not known to it. All throttling and skip state lives in static collections shared by
 * every instance.
 */
using SymeVo.Sydafen.DB;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.Enums;
using SymeVo.Sydafen.Exceptions;
using SymeVo.Sydafen.Extensions;
using SymeVo.Sydafen.Handlers;
using SymeVo.Sydafen.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using static SymeVo.Sydafen.Handlers.SydafenOrderHandler;

namespace SymeVo.Sydafen.Observers
{
    /// <summary>
    /// All handling happens in OnNext on the thread that delivers the event, including the
    /// five-second wait for closed orders.
    /// </summary>
    public class OrderObserver : IObserver<EntityChangedEventArgs<IOrder>>
    {
        /// <summary>
        /// Closed orders already handled, so each closed order is handled only once.
        /// </summary>
        private static readonly HashSet<Guid> _processedClosedOrderIds = new HashSet<Guid>();
		
		/// <summary>
		/// Time of the last update attempt per order id; the entry is replaced after each attempt
		/// and drives the five-second throttle in OnNext.
		/// </summary>
		public static Dictionary<Guid, DateTime> LastChanges { get; set; } = new Dictionary<Guid, DateTime>();
		/// <summary>
		/// Order ids whose next change event is dropped once: OnNext removes the id and returns, so
		/// one queued id suppresses exactly one event.
		/// </summary>
		public static List<Guid> CanceledBillOrdersIds { get; set; } = new List<Guid>();
		/// <summary>
		/// Order ids whose next change event is dropped while the order has no bill time; the id is
		/// removed on that event and stays queued while the order has a bill time.
		/// </summary>
		public static List<Guid> BillOrdersIds { get; set; } = new List<Guid>();
		
        public void OnNext(EntityChangedEventArgs<IOrder> value)
        {
            try
            {
                // The order is re-read by id rather than taken from the event; a null result ends
                // handling, as does any terminal that is not the main cash desk.
                var order = PluginContext.Operations.TryGetOrderById(value.Entity.Id);
                if (!SydafenPlugin.isMainCashDesk || order == null)
                {
                    return;
                }
				
				if (CanceledBillOrdersIds.Contains(order.Id))
				{
					CanceledBillOrdersIds.Remove(order.Id);
					return;
				}
				if (!order.BillTime.HasValue && BillOrdersIds.Contains(order.Id))
				{
					BillOrdersIds.Remove(order.Id);
					return;
				}
				

				// Closed and deleted orders bypass the throttle, so every change to them triggers
				// an update attempt.
				bool isClosedOrDeleted = order.Status == OrderStatus.Deleted || order.Status == OrderStatus.Closed;

                // Attempt an update when the order has no recorded time or the last attempt is at
                // least five seconds old. Example: attempt at t=0 s, a change at t=3 s is skipped,
                // a change at t=6 s attempts again.
                if ((!LastChanges.Keys.Contains(value.Entity.Id) ||
				    !LastChanges.TryGetValue(value.Entity.Id, out var dt) ||
				    dt.AddSeconds(5) <= DateTime.Now) || isClosedOrDeleted)
				{
					// Passes the event's entity, not the re-read order.
					TrySendUpdateByOrder(value.Entity);
					
					// Remove comes before Add because Dictionary.Add throws on an existing key;
					// the stored time is the attempt time, so the window counts from the last
					// attempt rather than the last change.
					LastChanges.Remove(value.Entity.Id);
					LastChanges.Add(value.Entity.Id, DateTime.Now);
				}

				// HashSet.Add returns false for an id already present, so this block runs once per
				// closed order for the life of the process, even though closed orders keep
				// bypassing the throttle above.
				if (order.Status == OrderStatus.Closed && _processedClosedOrderIds.Add(order.Id))
                {
                    // Blocks the thread handling this event for five seconds before payment info
                    // is built.
                    Thread.Sleep(5000);
                    PluginContext.Log.Info("Try get order info for Sydafen system");
                    // Null when the order carries no card number, so orders without a loyalty
                    // guest send no payment info.
                    var paymentInfo = GetPaymentInfo(order);
                    if (paymentInfo != null)
                    {
                        SendPaymentInfo(paymentInfo);
                    }

                    // && binds tighter than ||: the anonymous order is sent when the order has no
                    // Sydafen external data, or when it is neither among the orders received from
                    // the API nor recorded as closed in the local store.
                    if (value.Entity.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey) == null 
                        || SydafenOrdersFromApi
                            .FirstOrDefault(i => i?.Id == value.Entity.Id.ToString()) == null
                            && !SydafenDbOrders.ContainsClosedOrder(order.Id))
                    {
                        SendOrderWithoutSydafenGuest(value.Entity);
                    }
                }

                
            }
            catch (Exception e)
            {
                // Any exception, including those from the sends above, is handed to
                // ExceptionHandler with its full text, and the event is dropped.
                ExceptionHandler.Handle(nameof(OrderObserver), $"{e}");
            }
        }

        /// <summary>
        /// Попытка отправка обновляющего запроса по счету
        /// </summary>
        /// <param name="order">Заказ</param>
        private void TrySendUpdateByOrder(IOrder order)
        {
            try
            {
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start TrySendUpdateByOrder");
                }
                
				// Finds the stored Sydafen order whose string Id parses to this order's Guid;
				// stored ids that don't parse never match.
				var orderFromJson =
                    SydafenDbOrders.GetAllSydafenOrders()
                        ?.FirstOrDefault(i => Guid.TryParse(i.Id, out var guid) && guid == order.Id);

                var orderExternalData =
                    OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey));

                // With a card number but no server id and no stored order, a new Sydafen order is
                // built from the live order instead.
                if (!string.IsNullOrEmpty(orderExternalData?.CardNumber))
                {
                    if (orderExternalData?.IdServer == null && orderFromJson == null)
                    {
                        orderFromJson = new SydafenOrder(order);
                    }
                }

                if (orderFromJson == null)
                {
                    return;
                }

                // Keeps the stored customer only when it has a name and a non-blank phone;
                // otherwise it is rebuilt from the order, and the method gives up below if that is
                // incomplete too.
                orderFromJson.Customer = orderFromJson?.Customer != null &&
                                         !string.IsNullOrEmpty(orderFromJson.Customer?.Name) &&
                                         !string.IsNullOrWhiteSpace(orderFromJson.Customer?.Phone)
                    ? orderFromJson.Customer
                    : new SydafenCustomer(order);

                if (orderFromJson.Customer == null ||
                    string.IsNullOrEmpty(orderFromJson.Customer.Name) ||
                    string.IsNullOrWhiteSpace(orderFromJson.Customer.Phone))
                {
                    return;
                }

                // A closed order is sent once: the first closed attempt records the id before
                // sending, and later closed events stop here.
                if (SydafenDbOrders.ContainsClosedOrder(order.Id) && order.Status == OrderStatus.Closed)
                {
                    return;
                }

                if (order.Status == OrderStatus.Closed)
                {
                    SydafenDbOrders.AddOrUpdateClosedOrder(order.Id);
                }

                // SendUpdateByOrder comes from the static import of SydafenOrderHandler; the
                // payload is built from both the live order and the stored one.
                SendUpdateByOrder(order, new SydafenOrder(order, orderFromJson));

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Stop TrySendUpdateByOrder");
                }
            }
            catch (NullReferenceException ex)
            {
                // Only NullReferenceException is caught here; any other exception reaches the
                // handler in OnNext.
                PluginContext.Log.Error("Error send update order.", ex);
            }
        }

        /// <summary>
        /// Отправка заказа, без гостя Sydafen
        /// </summary>
        /// <param name="order">Заказ</param>
        private void SendOrderWithoutSydafenGuest(IOrder order)
        {
            // Builds a finished order with a fixed anonymous customer and no address, so the sale
            // reaches Sydafen without a loyalty guest.
            var sydafenOrder = new SydafenOrder(order)
            {
                Customer = new SydafenCustomer
                {
                    Id = null,
                    Name = "Анонимный гость",
                    Phone = "79876543210",
                },
                SydafenAddress = null,
                Status = SydafenOrderStatus.Finished.DisplayName()
            };

            // A null result is only logged as an error; there is no retry.
            sydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(sydafenOrder);
            if (sydafenOrder != null)
            {
                PluginContext.Log.Info($"Order {order.Number} (without loyalty guest) sended to Sydafen.");
            }
            else
            {
                PluginContext.Log.Error($"Error send order {order.Number} (without loyalty guest) to Sydafen.");
            }
        }

        /// <summary>
        /// Создание объекта об информации по оплате 
        /// </summary>
        /// <param name="order">Заказ</param>
        public PaymentInfo GetPaymentInfo(IOrder order)
        {
            var cardNumber = OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey))?.CardNumber;
            if (cardNumber == null)
            {
                return null;
            }
            // Only the first payment of the Sydafen loyalty payment type counts as bonuses used;
            // with no such payment, BonusesUsed is 0.
            var sydafenPayment = order.Payments
                .FirstOrDefault(x => x.Type.Id == SydafenPlugin.SydafenLoyaltyPayment.Id);

            // Only non-deleted product items are listed; other item kinds are dropped by OfType.
            var productsList = order.Items
                .OfType<IOrderProductItem>()
                .Where(i => !i.Deleted)
                .Select(x => new Product
                {
                    Id = x.Product.Id.ToString(),
                    Title = x.Product.Name,
                    Count = x.Amount,
                    Cost = x.Cost
                }).ToList();
            var paymentInfo = new PaymentInfo
            {
                CardNumber = cardNumber,
                Sum = order.ResultSum,
                BonusesUsed = sydafenPayment != null ? sydafenPayment.Sum : 0,
				Code = "",
                Products = productsList
            };
            PluginContext.Log.Info($"Make a payment info for order {order.Number}. Bonuses used: {paymentInfo.BonusesUsed}, Sum: {paymentInfo.Sum} ");
            return paymentInfo;
        }

        /// <summary>
        /// Отправляет информацию по платежу
        /// </summary>
        /// <param name="paymentInfo">Информация по оплате</param>
        public void SendPaymentInfo(PaymentInfo paymentInfo)
        {
            // The card's bonus type picks the endpoint; a null card info or any other type sends
            // nothing.
            var cardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(paymentInfo.CardNumber);
            PluginContext.Log.Info("[OrderObserver] Try to send order info to Sydafen");
            switch (cardInfo?.Type)
            {
                case SydafenBonusType.Bonus:
                    SydafenPlugin.ApiClient.SendPaymentInfo(paymentInfo, SydafenBonusType.Bonus);
                    break;
                case SydafenBonusType.BonusDiscount:
                    SydafenPlugin.ApiClient.SendPaymentInfo(paymentInfo, SydafenBonusType.BonusDiscount);
                    break;
                case SydafenBonusType.Discount:
                    SydafenPlugin.ApiClient.SendPaymentInfo(paymentInfo, SydafenBonusType.Discount);
                    break;
                default:
                    return;
            }
        }

        public void OnCompleted()
        {
            throw new NotImplementedException();
        }

        public void OnError(Exception error)
        {
            throw new NotImplementedException();
        }
    }
}
