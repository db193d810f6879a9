/*
 * Reacts to order change notifications on the main cash desk and pushes order updates to Sydafen,
 * at most one every five seconds per order, except that closed or deleted-empty orders always go
 * through. The first time an order is seen as Closed, it waits five seconds and sends the guest's
 * bonus and product data according to the card type. If no loyalty guest applies, it also sends
 * the order under a fixed anonymous customer. LastChanges holds the last send time per order, and
 * two static fields stop closed orders being handled twice; all of them are shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SymeVo.Sydafen.Exceptions;
using SymeVo.Sydafen.Models.DB;
using SymeVo.Sydafen.Models.DTOs;
using SymeVo.Sydafen.Models.Enums;
using SymeVo.Sydafen.Models.Extensions;
using SymeVo.Sydafen.Models.Handlers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.Models.Observers
{
    public class OrderObserver : IObserver<EntityChangedEventArgs<IOrder>>
    {
        /// <summary>
        /// Id of the most recent closed order handled here; a quick check that runs before the set
        /// lookup at 55.
        /// </summary>
        private static Guid _processedClosedOrderId = Guid.Empty;

        /// <summary>
        /// All closed orders already handled, so a later Closed event for any of them is ignored.
        /// </summary>
        private static readonly HashSet<Guid> _processedClosedOrderIds = new HashSet<Guid>();

        /// <summary>
        /// Time of the last update sent for each order id; OnNext reads it to throttle updates.
        /// </summary>
        public static Dictionary<Guid, DateTime> LastChanges = new Dictionary<Guid, DateTime>();

        public void OnNext(EntityChangedEventArgs<IOrder> value)
        {
            try
            {
                // Re-reads the order by id rather than using the event's entity; a null result, or
                // a desk that is not the main cash desk, stops all handling.
                var order = PluginContext.Operations.TryGetOrderById(value.Entity.Id);

                if (!SydafenPlugin.isMainCashDesk || order == null)
                    return;

                // Closed and deleted-empty orders skip the five second throttle so their final
                // state is always sent.
                bool otherMainCashDesk = order.Status == OrderStatus.DeletedEmpty || order.Status == OrderStatus.Closed;

                // Sends when there is no earlier send time or it is at least five seconds old:
                // after a send at t=0 s, a change at t=3 s is skipped and one at t=5 s is sent.
                if (!LastChanges.Keys.Contains(value.Entity.Id) ||
                    (!LastChanges.TryGetValue(value.Entity.Id, out DateTime date) ||
                     date.AddSeconds(5) <= DateTime.Now) || otherMainCashDesk)
                {
                    //Запоминаем время последнего изменения заказа        
                    TrySendUpdateByOrder(value.Entity);
                    // Remove then Add replaces the timestamp, since Add throws on a key that is
                    // already present.
                    LastChanges.Remove(value.Entity.Id);
                    LastChanges.Add(value.Entity.Id, DateTime.Now);
                }

                // Everything below runs once per closed order; other statuses stop here.
                if (order.Status != OrderStatus.Closed || _processedClosedOrderId == order.Id)
                    return;

                lock (_processedClosedOrderIds)
                {
                    // HashSet.Add returns false for an id already present, so a second Closed
                    // event for the same order returns here; the lock stops two concurrent events
                    // from both passing.
                    if (!_processedClosedOrderIds.Add(order.Id))
                        return;
                }

                // Подавление повторной обработки заказа
                _processedClosedOrderId = order.Id;

                // Blocks the calling thread for five seconds before the payment data is read.
                Thread.Sleep(5000);

                #region Отправка информации о бонусах в Sydafen

                PluginContext.Log.Info("Try get order info for Sydafen system");
                // Null when the order has no Sydafen card number; then no payment info is sent.
                var paymentInfo = GetPaymentInfo(order);

                if (paymentInfo != null)
                    SendPaymentInfo(paymentInfo);

                #endregion

                #region Отправка заказа, если гость Sydafen не указан

                // && binds tighter than ||, so the order is sent when it has no card data at all,
                // or when it is neither among FxOrdersFromApi nor recorded as closed in the
                // database.
                if (value.Entity.TryGetOrderExternalDataByKey("Sydafen card_number") == null
                    || SydafenOrderHandler.FxOrdersFromApi.FirstOrDefault(i => i?.Id == value.Entity.Id.ToString()) == null
                    && !SydafenDbOrders.ContainsClosedOrder(order.Id))
                {
                    SendOrderWithoutSydafenGuest(value.Entity);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Every exception is passed to ExceptionHandler, so a failure in one notification
                // does not reach the caller.
                ExceptionHandler.Handle("OrderObserver", $"{ex}");
            }
        }

        #region Методы
        /// <summary>
        /// Builds and sends a Sydafen update for the order, reusing the stored SydafenOrder when
        /// one exists; OnNext calls it for every change that passes the throttle.
        /// </summary>
        private void TrySendUpdateByOrder(IOrder entity)
        {
            try
            {
                // Stored ids are strings, and an entry whose id does not parse as a Guid never
                // matches.
                var item = SydafenDbOrders.GetAll()?.FirstOrDefault(i => Guid.TryParse(i.Id, out Guid result) && result == entity.Id);

                var orderExtData = OrderExternalData
                    .JsonDeserializer(entity
                        .TryGetOrderExternalDataByKey("Sydafen card_number"));
                
                if (!string.IsNullOrEmpty(orderExtData?.CardNumber))
                {
                    // A new SydafenOrder is built only for an order that has a card but neither a
                    // server id nor a stored record.
                    if (orderExtData?.IdServer == null && item == null)
                    {
                        item = new SydafenOrder(entity);
                    }                
                }

                if (item == null)
                    return;

                // если гость не указан пробуем подобрать его в базе iiko
                item.Customer = item?.Customer != null && !string.IsNullOrEmpty(item.Customer?.Name) && !string.IsNullOrWhiteSpace(item.Customer?.Phone)
                    ? item.Customer
                    : new FxCustomer(entity);

                // An order whose customer still lacks a name or a non-blank phone is not sent.
                if (item.Customer == null || string.IsNullOrEmpty(item.Customer.Name) || string.IsNullOrWhiteSpace(item.Customer.Phone))
                    return;

                // A closed order is sent once: the first call records it at 125, and later calls
                // return here.
                if (SydafenDbOrders.ContainsClosedOrder(entity.Id) && entity.Status == OrderStatus.Closed)
                    return;

                if (entity.Status == OrderStatus.Closed)
                    SydafenDbOrders.AddOrUpdateClosedOrder(entity.Id);

                SydafenOrderHandler.SendUpdateByOrder(entity,
                    new SydafenOrder(entity, item));
            }
            catch (NullReferenceException ex)
            {
                PluginContext.Log.Error("Error send update order.", ex);
            }
        }

        /// <summary>
        /// Sends the order as finished with a fixed anonymous customer and no address; the result
        /// is only logged.
        /// </summary>
        private void SendOrderWithoutSydafenGuest(IOrder order)
        {
            var newSydafenOrder = new SydafenOrder(order)
            {
                Customer = new FxCustomer()
                {
                    Id = null,
                    Name = "Анонимный гость",
                    Phone = "79876543210"
                },
                FxAddress = null,
                Status = SydafenOrderStatus.Finished.DisplayName()
            };

            newSydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newSydafenOrder);

            if (newSydafenOrder != null)
            {
                PluginContext.Log.Info($"Order {order.Number} (without loyalty guest) sended to Sydafen.");
            }
            else
            {
                PluginContext.Log.Error($"Error send order {order.Number} (without loyalty guest) to Sydafen.");
            }
        }

        /// <summary>
        /// Assembles bonus data for an order that has a card, and returns null when the order has
        /// no card number.
        /// </summary>
        public PaymentInfo GetPaymentInfo(IOrder order)
        {
            var cardNumber = OrderExternalData.JsonDeserializer(order
                .TryGetOrderExternalDataByKey("Sydafen card_number"))?.CardNumber;

            if (cardNumber == null)
                return null;

            // ReSharper disable once PossibleNullReferenceException
            var loyaltyPayment =
                order
                    .Payments.FirstOrDefault(x => x.Type.Id == SydafenPlugin.FxLoyaltyPayment.Id);

            // Only non-deleted product items are included; other item kinds are dropped by OfType.
            var listOfProducts = order.Items
                .OfType<IOrderProductItem>()
                .Where(i => !i.Deleted)
                .Select(x => new Product
                {
                    Id = x.Product.Id.ToString(),
                    Title = x.Product.Name,
                    Count = x.Amount,
                    Cost = x.Cost
                }).ToList();

            // BonusesUsed is the sum of the first loyalty-type payment, or 0 when the order has
            // none.
            var paymentInfo = new PaymentInfo()
            {
                CardNumber = cardNumber,
                Sum = order.ResultSum,
                BonusesUsed = loyaltyPayment?.Sum ?? 0,
                Code = "",
                Products = listOfProducts
            };

            PluginContext.Log.Info(
                $"Make a payment info for order {order.Number}. Bonuses used: {paymentInfo.BonusesUsed}, Sum: {paymentInfo.Sum} ");
            return paymentInfo;
        }

        /// <summary>
        /// Looks up the card type and sends the payment info with that type; a null card info or
        /// any other type sends nothing.
        /// </summary>
        public void SendPaymentInfo(PaymentInfo paymentInfo)
        {
            var cardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(paymentInfo.CardNumber);

            PluginContext.Log.Info("[OrderObserver] Try to send order info to Sydafen");

            switch (cardInfo?.Type)
            {
                case "BONUS":
                    SydafenPlugin.ApiClient.SendPaymentInfo(paymentInfo, "BONUS");
                    break;
                case "BONUS_DISCOUNT":
                    SydafenPlugin.ApiClient.SendPaymentInfo(paymentInfo, "BONUS_DISCOUNT");
                    break;
                case "DISCOUNT":
                    SydafenPlugin.ApiClient.SendPaymentInfo(paymentInfo, "DISCOUNT");
                    break;
            }
        }

        #endregion

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
