/*
 * Implements the Front API payment processor for a bonus payment type tied to a Food-x loyalty
 * card. Only OnPaymentAdded does real work. It reads the card number from the order's external
 * data and asks the API for the card type. For BONUS or BONUS_DISCOUNT cards it then requests how
 * many bonuses the order may use and caps the payment item at that amount. Returns only show a
 * popup, silent payment is refused, and the remaining interface members do nothing.
 */
using System;
using System.Linq;
using SymeVo.Taldero.Exceptions;
using SymeVo.Taldero.Models.DTOs;
using SymeVo.Taldero.Models.Extensions;
using SymeVo.Sydafen.Models.DTOs;
using SymeVo.Taldero.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace SymeVo.Taldero.Models
{
    public class PaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        public string PaymentSystemKey => "Food-x Payment API";

        public string PaymentSystemName => "Food-x Payment";

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info($"Try to pay by food-x payment order with number {order.Number}");
                var cardNumber = OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey("Food-x card_number"))?.CardNumber;
                // Credentials from the PIN in settings are used for each change or deletion of the
                // payment item in the normal path; the catch path uses the plugin's stored
                // credentials instead.
                var cashierCredentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);

                // Without a card number the added payment item is removed again and the cashier
                // sees an error.
                if (string.IsNullOrEmpty(cardNumber))
                {
                    PluginContext.Log.Warn($"Guest Food-x not found in order {order.Number} (id: {order.Id}). It is not possible to add the Food-x payment type.");
                    viewManager.ShowErrorPopup("Гость в заказе не найден");
                    operationService.DeletePaymentItem(paymentItem, order, cashierCredentials);
                    return;
                }

                var foundGuestInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(cardNumber);
                var products = order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).Select(x => new Product()
                {
                    Id = x.Product.Id.ToString(),
                    Title = x.Product.Name,
                    Count = x.Amount,
                    Cost = x.Cost
                }).ToList();
                var paymentRequest = new PaymentDiscount
                {
                    CardNumber = cardNumber,
                    Product = products,
                    Sum = order.ResultSum
                };

                // Cards of any other type leave the payment item as added, with no limit applied.
                // A null card info result throws here and ends in the catch block, which deletes
                // the item.
                if (foundGuestInfo.Type != "BONUS" && foundGuestInfo.Type != "BONUS_DISCOUNT") return;
                var paymentResponse = foundGuestInfo.Type == "BONUS" ? TalderoPlugin.ApiClient.GetPaymentByCard(paymentRequest, "BONUS") : TalderoPlugin.ApiClient.GetPaymentByCard(paymentRequest, "BONUS_DISCOUNT");
                PluginContext.Log.Info(paymentResponse == null ? "Guest not found or incorect card number. Response from Food-x is null." : $"Get bonuses info about current client. Max bonuses to spent: {paymentResponse.BonusesToSpent}");

                // Message for user about bonuses for spent
                if (paymentResponse == null)
                {
                    // A null response is treated as an unknown guest or a wrong card, so the
                    // payment item is removed.
                    viewManager.ShowErrorPopup("Гость в заказе не найден");
                    operationService.DeletePaymentItem(paymentItem, order, cashierCredentials);
                    return;
                }
                operationService.AddNotificationMessage($"Бонусы доступные к списанию для текущего заказа: {paymentResponse.BonusesToSpent}", "Food-x Plugin");
                // The payment sum is capped at the bonuses available. For example, a 500 payment
                // with 300 bonuses to spend becomes 300, while a 200 payment stays 200.
                if (paymentItem.Sum > paymentResponse.BonusesToSpent)
                    operationService.ChangePaymentItemSum(paymentResponse.BonusesToSpent, 0m, paymentResponse.BonusesToSpent, paymentItem, order, cashierCredentials);
                else
                    operationService.ChangePaymentItemSum(paymentItem.Sum, 0m, paymentResponse.BonusesToSpent, paymentItem, order, cashierCredentials);
            }
            catch (Exception)
            {
                viewManager.ShowErrorPopup("Ошибка, при попытке добавить тип оплаты. Проверьте подключение к интернету или обратитесь в техническую поддержку.");
                // The order is fetched again by id, and the plugin's own credentials are used
                // because the failure may have happened before the PIN credentials were obtained.
                operationService.DeletePaymentItem(paymentItem, PluginContext.Operations.GetOrderById(order.Id), TalderoPlugin.Credentials);
            }
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // With an order id nothing happens; only a return without an order shows the error
            // popup.
            if (!orderId.HasValue)
                viewManager.ShowErrorPopup("Return payment without order not supported!");
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // The refund touches only the POS side; the cashier is told that Food-x points must be
            // returned by hand.
            viewManager.ShowOkPopup("Возврат", "Возврат осуществлен только в iiko. Food-x баллы необходимо вернуть вручную.");
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Returning false means this payment type is never paid silently.
            return false;
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
           
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        
        }

        public void Dispose()
        {
        }
    }
}
