/*
 * Watches order change events and forwards orders to Food-x, but only on the main cash desk. Each
 * change goes through TrySendUpdateByOrder, which pushes the order with its customer through
 * FxOrderHandler; the shared LastChanges map throttles this per order. The first time in a row
 * that an order is seen as Closed, the observer waits five seconds. It then builds a PaymentInfo
 * from the loyalty card in the order's external data, sends it by card type, and may also send the
 * order with an anonymous customer. Both static fields are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SymeVo.Taldero.Exceptions;
using SymeVo.Taldero.Models.DB;
using SymeVo.Taldero.Models.DTOs;
using SymeVo.Taldero.Models.Enums;
using SymeVo.Taldero.Models.Extensions;
using SymeVo.Taldero.Models.Handlers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Taldero.Models.Observers
{
    /// <summary>
    /// Класс - слушатель заказов, который отслеживает какие-либо изменения в заказе и вызывает отправку заказа на сервер, если был задан телефон гостя, указанного в заказе.
    /// </summary>
    public class OrderObserver : IObserver<EntityChangedEventArgs<IOrder>>
    {
        /// <summary>
        /// Holds only the most recent closed order that was handled, so repeat notifications for
        /// that order skip the closing steps; another order closing replaces it.
        /// </summary>
        private static Guid _processedClosedOrderId = Guid.Empty;
        /// <summary>
        /// Maps an order id to the time its last update was sent, so updates arriving within five
        /// seconds of it can be skipped.
        /// </summary>
        public static Dictionary<Guid, DateTime> LastChanges = new Dictionary<Guid, DateTime>();

        public void OnNext(EntityChangedEventArgs<IOrder> value)
        {
            try
            {
                var order = PluginContext.Operations.TryGetOrderById(value.Entity.Id);
                if (!TalderoPlugin.isMainCashDesk || order == null) return;

                var isClosedBill = order.Status == OrderStatus.Deleted || order.Status == OrderStatus.Closed;
                // An update is sent when the order has no entry, when its entry is at least five
                // seconds old, or when the order is closed or deleted. For example, with an entry
                // at 12:00:00 a change at 12:00:03 is skipped and one at 12:00:05 is sent.
                if (!LastChanges.ContainsKey(value.Entity.Id) || !LastChanges.TryGetValue(value.Entity.Id, out DateTime timeAdd) ||
                    timeAdd.AddSeconds(5) <= DateTime.Now || isClosedBill)
                {
                    TrySendUpdateByOrder(value.Entity);
                    // Remove comes before Add because Dictionary.Add throws on an existing key;
                    // together they refresh the timestamp.
                    LastChanges.Remove(value.Entity.Id);
                    LastChanges.Add(value.Entity.Id, DateTime.Now);
                }

                // If order was closed - send bonus update info
                if (order.Status != OrderStatus.Closed || _processedClosedOrderId == order.Id) return;
                _processedClosedOrderId = order.Id;
                Thread.Sleep(5000);
                PluginContext.Log.Info("Try get order info for food-x system");
                var paymentInfo = GetPaymentInfo(order);
                if (paymentInfo != null)
                    SendPaymentInfo(paymentInfo);

                var fxOrder = value.Entity.TryGetOrderExternalDataByKey("Food-x card_number");
                // && binds tighter than ||, so the anonymous order is sent when the order has no
                // card data, or when it is neither among the orders loaded from the API nor
                // recorded as closed locally. TrySendUpdateByOrder may already have recorded it as
                // closed earlier in this same call.
                if (fxOrder == null || FxOrderHandler.FxOrdersFromApi.FirstOrDefault(i => i?.Id == value.Entity.Id.ToString()) == null && !FxDbOrders.ContainsClosedOrder(order.Id))
                {
                    SendOrderWithoutTalderoGuest(value.Entity);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(nameof(OrderObserver), $"{e}");
            }
        }

        private void TrySendUpdateByOrder(IOrder entity)
        {
            try
            {
                var fxOrder = FxDbOrders.GetAll()?.FirstOrDefault(i => Guid.TryParse(i.Id, out Guid guid) && guid == entity.Id);
                var orderExternalData = OrderExternalData.JsonDeserializer(entity.TryGetOrderExternalDataByKey("Food-x card_number"));
                if (!string.IsNullOrEmpty(orderExternalData?.CardNumber))
                {
                    // A new FxOrder is built only when the order carries a card number, has no
                    // server id in its external data and has no locally stored order.
                    if (orderExternalData?.IdServer == null && fxOrder == null)
                    {
                        // Если по вебхуку нет заказа - добавляем
                        fxOrder = new FxOrder(entity);
                    }
                }

                if (fxOrder == null) return;
                // The stored customer is kept only if it has both a name and a non-blank phone;
                // otherwise one is built from the order.
                fxOrder.Customer = fxOrder?.Customer != null && !string.IsNullOrEmpty(fxOrder.Customer?.Name) && !string.IsNullOrWhiteSpace(fxOrder.Customer?.Phone)
                    ? fxOrder.Customer : new FxCustomer(entity);

                if (fxOrder.Customer == null || string.IsNullOrEmpty(fxOrder.Customer.Name) || string.IsNullOrWhiteSpace(fxOrder.Customer.Phone))
                    return;

                // A closed order is sent once: the first closed event records it, and later closed
                // events return here.
                if (FxDbOrders.ContainsClosedOrder(entity.Id) && entity.Status == OrderStatus.Closed) return;
                if (entity.Status == OrderStatus.Closed) FxDbOrders.AddOrUpdateClosedOrder(entity.Id);
                FxOrderHandler.SendUpdateByOrder(entity, new FxOrder(entity, fxOrder));
            }
            catch (NullReferenceException e)
            {
                // Only null-reference errors are caught here; other exceptions reach the catch in
                // OnNext.
                PluginContext.Log.Error("Error send update order.", e);
            }
        }

        /// <summary>
        /// Отправка заказа, который необходимо зарегистрировать в Фоуд-х, из-за отсутствия в нем телефона гостя.
        /// </summary>
        /// <param name="order"></param>
        private void SendOrderWithoutTalderoGuest(IOrder order)
        {
            // Send order even though guest wallet was not found and indecate that guest is Anonym.
            var orderWithAnonymGuest = new FxOrder(order)
            {
                Customer = new FxCustomer()
                {
                    Id = null,
                    Name = "Анонимный гость",
                    Phone = "79876543210"
                },
                FxAddress = null,
                Status = FxOrderStatus.Finished.DisplayName()
            };
            var fxOrderDTO = TalderoPlugin.ApiClient.SendUpdateByOrder(orderWithAnonymGuest);
            if (fxOrderDTO != null)
                PluginContext.Log.Info($"Order {order.Number} (without loyalty guest) sended to Food-x.");
            else
                PluginContext.Log.Error($"Error send order {order.Number} (without loyalty guest) to Food-x.");
        }

        /// <summary>
        /// Получение информации о закрытом заказе для отправки в Food-x.
        /// </summary>
        public PaymentInfo GetPaymentInfo(IOrder order)
        {
            var cardNumber = OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey("Food-x card_number"))?.CardNumber;
            // Orders without a card number in their external data produce no payment info.
            if (cardNumber == null) return null;
            // Bonuses used come from the first payment whose type is the plugin's loyalty payment
            // type, or are zero when there is none.
            var bonusPayment = order.Payments.FirstOrDefault(x => x.Type.Id == TalderoPlugin.FxLoyaltyPayment.Id);
            var products = order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).Select(x => new Product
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
                BonusesUsed = bonusPayment != null ? bonusPayment.Sum : decimal.Zero,
                Code = "",
                Products = products
            };
            PluginContext.Log.Info($"Make a payment info for order {order.Number}. Bonuses used: {paymentInfo.BonusesUsed}, Sum: {paymentInfo.Sum} ");
            return paymentInfo;
        }

        public void SendPaymentInfo(PaymentInfo paymentInfo)
        {
            var guestInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(paymentInfo.CardNumber);
            PluginContext.Log.Info("[OrderObserver] Try to send order info to food-x");
            // The card type decides which type string is passed to the API; a null result or any
            // other type sends nothing.
            switch (guestInfo?.Type)
            {
                case "BONUS":
                    TalderoPlugin.ApiClient.SendPaymentInfo(paymentInfo, "BONUS");
                    break;
                case "BONUS_DISCOUNT":
                    TalderoPlugin.ApiClient.SendPaymentInfo(paymentInfo, "BONUS_DISCOUNT");
                    break;
                case "DISCOUNT":
                    TalderoPlugin.ApiClient.SendPaymentInfo(paymentInfo, "DISCOUNT");
                    break;
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
