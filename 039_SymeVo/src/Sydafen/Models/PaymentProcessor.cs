/*
 * Payment processor for the Sydafen payment type, in which only adding a payment does real work.
 * When a payment is added, it checks that the order carries a Sydafen card. For bonus-type cards
 * it asks Sydafen how many bonuses can be spent on the order's products and caps the payment item
 * at that limit. Any failure shows an error and removes the payment item again. Refunds only show
 * a popup, silent payment is refused, and the remaining members do nothing.
 */
using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

using SymeVo.Sydafen.Models.DTOs;
using SymeVo.Sydafen.Properties;
using SymeVo.Sydafen.Models.DB;

namespace SymeVo.Sydafen.Models
{
    public class PaymentProcessor : MarshalByRefObject, IPaymentProcessor, IDisposable
    {
        public string PaymentSystemKey => "Sydafen Payment API";

        public string PaymentSystemName => "Sydafen Payment";

        #region IPaymentProcessor methods

        /// <summary>
        /// Runs when a cashier adds a Sydafen payment to an order; it either caps the item sum at
        /// the bonus limit, removes the item, or leaves it as entered.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info($"Try to pay by Sydafen payment order with number {order.Number}");

                var orderExtData = order.TryGetOrderExternalDataByKey("Sydafen card_number");

                var cardNumber = OrderExternalData.JsonDeserializer(orderExtData)?.CardNumber;

                // The operations below run with the credentials of the configured PIN, not the
                // cashier's.
                var creds = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);

                // No guest card on the order: the payment item just added is removed again so the
                // order never keeps a Sydafen payment without a guest.
                if (string.IsNullOrEmpty(cardNumber))
                {
                    PluginContext.Log.Warn($"Guest Sydafen not found in order {order.Number} (id: {order.Id}). It is not possible to add the Sydafen payment type.");
                    viewManager.ShowErrorPopup("Гость в заказе не найден");
                    operationService.DeletePaymentItem(paymentItem, order, creds);
                    return;
                }

                // ***** Payment by Sydafen system ***** //
                var cardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(cardNumber);

                // Non-deleted product items of the order, sent to Sydafen to work out the
                // spendable bonuses.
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

                var requestPayment = new PaymentDiscount
                {
                    CardNumber = cardNumber,
                    Product = listOfProducts,
                    Sum = order.ResultSum
                };

                // DISCOUNT and any other card type skip this block and leave the payment item
                // unchanged; a null cardInfo throws here and lands in the catch.
                if (cardInfo.Type == "BONUS" || cardInfo.Type == "BONUS_DISCOUNT")
                {
                    var response =
                        cardInfo.Type == "BONUS"
                            ? SydafenPlugin.ApiClient.GetPaymentByCard(requestPayment, "BONUS")
                            : SydafenPlugin.ApiClient.GetPaymentByCard(requestPayment, "BONUS_DISCOUNT");

                    PluginContext.Log.Info(response == null ? $"Guest not found or incorect card number. Response from Sydafen is null." : $"Get bonuses info about current client. Max bonuses to spent: {response.BonusesToSpent}");

                    // A null response leaves the payment item as entered, after the log line at
                    // 307.
                    if (response == null)
                        return;

                    operationService.AddNotificationMessage($"Бонусы доступные к списанию для текущего заказа: {response.BonusesToSpent}", "Sydafen Plugin", null);

                    // Caps the payment at the spendable bonuses: an entered 500 with a limit of
                    // 300 becomes 300, while an entered 200 stays 200. Both branches pass the
                    // limit as the third argument.
                    if (paymentItem.Sum > response.BonusesToSpent)
                    {
                        operationService.ChangePaymentItemSum(response.BonusesToSpent, 0m, response.BonusesToSpent, paymentItem, order, creds);
                    }
                    else
                    {
                        operationService.ChangePaymentItemSum(paymentItem.Sum, 0m, response.BonusesToSpent, paymentItem, order, creds);
                    }
                }
            }
            catch (Exception ex)
            {
                viewManager.ShowErrorPopup("Ошибка, при попытке добавить тип оплаты." +
                                           " Проверьте подключение к интернету или обратитесь в техническую поддержку.");
                // Re-reads the order by id and deletes with SydafenPlugin.Credentials, because the
                // PIN credentials are declared inside the try block and cannot be used here.
                operationService.DeletePaymentItem(paymentItem, PluginContext.Operations.GetOrderById(order.Id), SydafenPlugin.Credentials);
            }
        }

        /// <summary>
        /// Shows an error only when there is no order id; with an order id the call does nothing.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            if (!orderId.HasValue)
            {
                viewManager.ShowErrorPopup("Return payment without order not supported!");
            }
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Only informs the cashier; no Sydafen request is made, so bonuses are returned by
            // hand.
            viewManager.ShowOkPopup("Возврат", "Возврат осуществлен только в iiko. Sydafen баллы необходимо вернуть вручную.");
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Always false, so silent payment is refused for every sum and order.
            return false;
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Returns false and changes nothing.
            return false;
        }

        /// <summary>
        /// Pay, PaySilently, CollectData and both emergency cancels have empty bodies, so these
        /// calls finish without any Sydafen request.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        #endregion

        public void Dispose()
        {

        }
    }
}
