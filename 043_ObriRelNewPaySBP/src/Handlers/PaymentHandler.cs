/*
 * Payment-side logic for the SBP flow. It computes the amount still to pay, polls the payment
 * state until it is paid or times out, and sends refunds or cancellations through ApiClient using
 * the sale token saved in the order's custom data. Two static lists remember the order ids already
 * refunded or cancelled in this process, so repeated events for an order or its storno send each
 * kind of request once. Ids are added only after the API call returns, so a failed call leaves the
 * order eligible for another attempt.
 */
namespace ObriRel.NewPaySBP.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ObriRel.NewPaySBP.CustomData;
    using ObriRel.NewPaySBP.DTOs;
    using ObriRel.NewPaySBP.Exceptions;
    using ObriRel.NewPaySBP.Properties;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.Extensions;

    internal class PaymentHandler
    {
        /// <summary>
        /// Order ids for which a refund was sent; this list is static and held only in memory, so
        /// it starts empty with each process.
        /// </summary>
        public static List<Guid> RefundedOrders = new List<Guid>();

        /// <summary>
        /// Same as RefundedOrders, but for cancellations.
        /// </summary>
        public static List<Guid> CanceledOrders = new List<Guid>();

        /// <summary>
        /// Получить итоговую сумму заказа.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <returns>Системная сумма заказа.</returns>
        internal static decimal GetOrderResultSum(IOrder order)
        {
            // Remaining amount: a ResultSum of 1500 with existing payments of 1000 gives 500; with
            // no payments the result equals ResultSum.
            return order.ResultSum - order.Payments.Sum(x => x.Sum);
        }

        internal static decimal CheckState(string saleToken, ApiClient newPayApiClient)
        {
            // Start time for the deadline. The loop runs while the current time is no more than
            // QrExpiryTime minutes past it, and the check comes after each pass, so at least one
            // status request is made.
            var now = DateTime.Now;

            do
            {
                try
                {
                    var paymentState = newPayApiClient.GetState(saleToken);
                    switch (paymentState.Status)
                    {
                        case PaymentStatusTypes.NotPaid:
                            // Not paid yet, so wait 10 seconds before the next poll; with
                            // QrExpiryTime 5 that allows about 30 polls before the timeout.
                            System.Threading.Thread.Sleep(1000 * 10);
                            break;
                        case PaymentStatusTypes.Paid:
                            // Returns the cost reported by the service, not the amount that was
                            // requested.
                            return paymentState.Cost;
                        default:
                            // Reached only for a numeric status outside the two named values.
                            throw new StateException($@"Operation unprocessed status '{paymentState.Status}'.");
                    }
                }
                catch (Exception e) when (e is TokenException || e is UrlException || e is StateException)
                {
                    // ловим более конкретный exception и перевыбрасываем его из метода
                    throw;
                }
                catch (Exception e) // ловим все остальные с точки зрения бекэнда не критические exceptions
                {
                    // Other errors are logged, and the loop polls again immediately, without the
                    // 10-second wait.
                    PluginContext.Log.Error($"{e}");
                }
            } while (DateTime.Now <= now.AddMinutes(Settings.Default.QrExpiryTime));

            // The deadline has passed, with every poll either unpaid or failed.
            throw new TimeoutExceededException(@"Response timeout exceeded.");
        }

        /// <summary>
        /// Отменить оплату
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="newPayApiClient">Клиент для взаимодействия с NewPayAPi</param>
        public static void ReturnPayment(IOrder order, string source, ApiClient newPayApiClient)
        {
            // Возврат оплаты уже произошел по этому заказу?
            if (RefundedOrders.Contains(order.Id)
                || (order.StornedOrderId.HasValue && RefundedOrders.Contains(order.StornedOrderId.Value)))
            {
                // This order, or the order it storned, was already refunded, so do nothing.
                return;
            }

            PluginContext.Log.Info($"{nameof(ReturnPayment)} [{source}] for order #{order.Number}({order.Id})");

            // No stored QR means there is no sale token, so nothing is sent and the id is not
            // recorded.
            if (!CustomDataDb.TryGet(order.Id, out CustomDataOrder custDataOrder) || string.IsNullOrEmpty(custDataOrder.QrInfo))
            {
                return;
            }

            var qrInfo = JsonConvert.DeserializeObject<QrResponse>(custDataOrder.QrInfo);

            // вернуть сумму, в случае полного удаления заказа
            PluginContext.Log.Info($"Send {nameof(ReturnPayment)} [{source}]");
            // Sends the token and the QR payload; an exception here propagates before the id is
            // recorded.
            newPayApiClient.ReturnPayment(qrInfo.SaleToken, qrInfo.QrSBP);
            RefundedOrders.Add(order.Id);
        }

        public static void RemoveExternalPaymentItem(IOrder order)
        {
            // Only items whose payment type id matches NewPaySBPPlugin.PaymentType are selected.
            // The sequence comes from the order passed in, even though order is reassigned inside
            // the loop.
            foreach (IPaymentItem paymentItem in order.Payments.Where(x => NewPaySBPPlugin.PaymentType.Id == x.Type.Id))
            {
                try
                {
                    // The order is re-read before each deletion, so the call sees its current
                    // state after earlier deletions.
                    order = PluginContext.Operations.GetOrderById(order.Id);
                    PluginContext.Operations.DeleteExternalPaymentItem(paymentItem, order, NewPaySBPPlugin.Credentials);
                }
                catch (EntityAlreadyInUseException e)
                {
                    // An item that is in use (either exception type) is logged and skipped, and
                    // the loop moves on.
                    PluginContext.Log.Error($"Payment item {paymentItem.Id} was not deleted from order #{order.Number}({order.Id}): {e}");
                }
                catch (EntityUsingException e)
                {
                    PluginContext.Log.Error($"Payment item {paymentItem.Id} was not deleted from order #{order.Number}({order.Id}): {e}");
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Обработка детекта отмены платежа -> оменяем оплату SBP через NewPayApi и удаляем тип платежа 'NEWPAY_SBP'
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="newPayApiClient">Клиент для взаимодействия с NewPayAPi</param>
        /// <exception cref="Exception">Ошибки взаимодействия с классами рестокинга, а также с NewPAy API</exception>
        public static void CancelPayment(IOrder order, string source, ApiClient newPayApiClient)
        {
            // Возврат оплаты уже произошел по этому заказу?
            if (CanceledOrders.Contains(order.Id)
                || (order.StornedOrderId.HasValue && CanceledOrders.Contains(order.StornedOrderId.Value)))
            {
                return;
            }

            PluginContext.Log.Info($"{nameof(CancelPayment)} [{source}] for order #{order.Number}({order.Id})");

            if (!CustomDataDb.TryGet(order.Id, out CustomDataOrder custDataOrder) || string.IsNullOrEmpty(custDataOrder.QrInfo))
            {
                return;
            }

            var qrInfo = JsonConvert.DeserializeObject<QrResponse>(custDataOrder.QrInfo);

            // отмена операции
            PluginContext.Log.Info($"Send {nameof(CancelPayment)} [{source}]");
            newPayApiClient.CancelPayment(qrInfo.SaleToken);
            CanceledOrders.Add(order.Id);

            // Payment items are removed only after the cancel request returns and the id has been
            // recorded.
            RemoveExternalPaymentItem(order);
        }
    }
}
