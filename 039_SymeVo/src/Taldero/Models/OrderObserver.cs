/*
 * Reports a closed order's card payment to a remote service, but only on the main cash desk and
 * only once per order id. OnNext re-reads the order and filters it. GetPaymentInfo builds the
 * payload from the order's external data, payments and items. SendPaymentInfo looks up the card
 * type to choose the remote path. Every exception along that path ends in OnNext's catch, so
 * OnNext itself does not throw.
 */
using SymeVo.Taldero.Exceptions;
using SymeVo.Taldero.Models.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace SymeVo.Taldero.Models
{
    public class OrderObserver : IObserver<EntityChangedEventArgs<IOrder>>
    {
        /// <summary>
        /// Static and holding every reported closed order id, so repeats of any closed order are
        /// suppressed.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, byte> _processedClosedOrderIds = new ConcurrentDictionary<Guid, byte>();
        public void OnNext(EntityChangedEventArgs<IOrder> value)
        {
            try
            {
                // Only the event entity's id is used; the order is fetched again so the status
                // check sees its current state, and a null result skips it.
                var currentOrder = PluginContext.Operations.TryGetOrderById(value.Entity.Id);
                if (currentOrder?.Status == OrderStatus.Closed)
                {
                    // TryAdd tests and records the id in one atomic step, so only one of two
                    // concurrent notifications for the same closed order gets through. The id is
                    // recorded before any send, so a failed send is not retried by a later
                    // notification.
                    if (TalderoPlugin.isMainCashDesk && _processedClosedOrderIds.TryAdd(currentOrder.Id, 0))
                    {

                        // Blocks the notifying thread for five seconds before payments and items
                        // are read.
                        Thread.Sleep(5000);
                        PluginContext.Log.Info("Try get order info for food-x system");
                        var paymentInfo = GetPaymentInfo(currentOrder);
                        if(paymentInfo != null)
                        {
                            SendPaymentInfo(paymentInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle("OrderObserver", $"{e}");
            }
        }

        public PaymentInfo GetPaymentInfo(IOrder order)
        {
            // Without this external-data key the method returns null and OnNext sends nothing.
            var talderoCardNumber = order.TryGetOrderExternalDataByKey("Food-x card_number");
            if (talderoCardNumber != null)
            {
                // Uses the first payment of the plugin's payment type; e.g. a 1000 order with 200
                // paid that way gives Sum 1000 and BonusesUsed 200, and with no such payment
                // BonusesUsed is 0.
                var talderoPaymentItem = order.Payments.FirstOrDefault(x => x.Type.Id == TalderoPlugin._talderoPaymentType.Id);
                // Only non-deleted product items become products; other item kinds are dropped by
                // OfType.
                var paymentInfo = new PaymentInfo
                {
                    CardNumber = talderoCardNumber,
                    Sum = order.ResultSum,
                    BonusesUsed = talderoPaymentItem != null ? talderoPaymentItem.Sum : decimal.Zero,
                    Code = "",
                    Products = order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).Select(x => new Product
                    {
                        Id = x.Product.Id.ToString(),
                        Title = x.Product.Name,
                        Count = x.Amount,
                        Cost = x.Cost
                    }).ToList()
                };

                PluginContext.Log.Info($"Make a payment info for order {order.Number}. Bonuses used: {paymentInfo.BonusesUsed}, Sum: {paymentInfo.Sum} ");

                return paymentInfo;
            }

            return null;
        }

        public void SendPaymentInfo(PaymentInfo paymentInfo)
        {
            var cardInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(paymentInfo.CardNumber);
            PluginContext.Log.Info($"[OrderObserver] Try to send order info to food-x");
            // The card type string chooses the remote path, and any type not listed sends nothing.
            // A null card info throws here and ends in OnNext's catch.
            switch (cardInfo.Type)
            {
                case ("BONUS"):
                    TalderoPlugin.ApiClient.SendPaymentInfo(paymentInfo, "bonus/pay");
                    break;
                case ("BONUS_DISCOUNT"):
                    TalderoPlugin.ApiClient.SendPaymentInfo(paymentInfo, "bonus_discount/pay");
                    break;
                case ("DISCOUNT"):
                    TalderoPlugin.ApiClient.SendPaymentInfo(paymentInfo, "discount/pay");
                    break;
                default:
                    return;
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
