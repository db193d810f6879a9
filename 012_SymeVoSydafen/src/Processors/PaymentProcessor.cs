/*
 * Handles the Sydafen loyalty payment type inside the front payment flow. When a cashier adds this
 * payment, OnPaymentAdded reads the guest's card number from the order's external data. It asks
 * Sydafen how many bonuses the order may spend and lowers the payment sum to that cap. It removes
 * the payment when there is no guest or any step throws. Returns only show a message, silent
 * payment is refused, and the remaining payment hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.Enums;
using SymeVo.Sydafen.Extensions;
using SymeVo.Sydafen.Properties;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Resto.Front.Api.Extensions;
using static System.String;

namespace SymeVo.Sydafen.Processors
{
    /// <summary>
    /// Derives from MarshalByRefObject, so calls from another application domain reach this
    /// instance through a proxy rather than a copy.
    /// </summary>
    public class PaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// The key and display name identify this payment system to the front.
        /// </summary>
        public string PaymentSystemKey => "Sydafen Payment API";
        public string PaymentSystemName => "Sydafen Payment";

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                PluginContext.Log.Info($"Try to pay by Sydafen payment order with number {order.Number}");
                // The card number is read from JSON deserialized from the order's external data
                // under the plugin key; missing data yields null.
                var cardNumber = OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey))?.CardNumber;
                // Credentials from the configured PIN are used for every payment-item change
                // inside the try block.
                var credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);
                // Without a card number, the payment item is deleted again, so the Sydafen payment
                // cannot stay on an order with no guest.
                if (IsNullOrEmpty(cardNumber))
                {
                    PluginContext.Log.Warn($"Guest Sydafen not found in order {order.Number} (id: {order.Id}). It is not possible to add the Sydafen payment type.");
                    viewManager.ShowErrorPopup("Гость в заказе не найден");

                    operationService.DeletePaymentItem(paymentItem, order, credentials);

                    return;
                }

                SydafenCardInfo cardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(cardNumber);

                // Only non-deleted product items are sent, together with the order's result sum.
                List<Product> productsList = order.Items
                    .OfType<IOrderProductItem>()
                    .Where(i => !i.Deleted)
                    .Select(x => new Product
                    {
                        Id = x.Product.Id.ToString(),
                        Title = x.Product.Name,
                        Count = x.Amount,
                        Cost = x.Cost
                    }).ToList();
                var paymentDiscount = new PaymentDiscount
                {
                    CardNumber = cardNumber,
                    Product = productsList,
                    Sum = order.ResultSum
                };

                // Only Bonus and BonusDiscount cards can pay with bonuses; other types return and
                // leave the payment item as entered. A null card info throws here and lands in the
                // catch, which removes the item.
                if (cardInfo.Type != SydafenBonusType.Bonus &&
                    cardInfo.Type != SydafenBonusType.BonusDiscount)
                {
                    return;
                }

                // The same request is sent with the card's own bonus type.
                var response = cardInfo.Type == SydafenBonusType.Bonus
                    ? SydafenPlugin.ApiClient.GetPaymentByCard(paymentDiscount, SydafenBonusType.Bonus)
                    : SydafenPlugin.ApiClient.GetPaymentByCard(paymentDiscount, SydafenBonusType.BonusDiscount);

                PluginContext.Log.Info(response != null
                    ? $"Get bonuses info about current client. Max bonuses to spent: {response.BonusesToSpent}"
                    : $"Guest not found or incorect card number. Response from Sydafen is null.");

                // Without a response, the payment item is left unchanged.
                if (response == null)
                {
                    return;
                }

                operationService.AddNotificationMessage(
                    $"Бонусы доступные к списанию для текущего заказа: {response.BonusesToSpent}",SydafenPlugin.Sender);

                // Caps the item sum at the allowed bonuses, and the third argument carries the cap
                // in both branches. Example: an item of 500 with 300 allowed becomes 300; an item
                // of 200 with 300 allowed stays 200.
                if (paymentItem.Sum > response.BonusesToSpent)
                {
                    operationService.ChangePaymentItemSum(response.BonusesToSpent, 0, response.BonusesToSpent,
                            paymentItem, order, credentials);
                }
                else
                {
                    operationService.ChangePaymentItemSum(paymentItem.Sum, 0, response.BonusesToSpent,
                        paymentItem, order, credentials);
                }
            }
            catch (Exception e)
            {
                viewManager.ShowErrorPopup("Ошибка, при попытке добавить тип оплаты. Проверьте подключение к интернету или обратитесь в техническую поддержку.");
                // Deletes the payment using a freshly read order and the plugin-wide credentials,
                // because the PIN credentials are declared only inside the try block.
                operationService.DeletePaymentItem(paymentItem, PluginContext.Operations.GetOrderById(order.Id), SydafenPlugin.Credentials);
            }
        }

        /// <summary>
        /// Shows an error only when there is no order id; with an order id it does nothing.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            if (!orderId.HasValue)
            {
                viewManager.ShowErrorPopup($"Return payment without order not supported!");
            }
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Only tells the cashier that the return happened on the front side and that Sydafen
            // points must be returned by hand; nothing is sent to Sydafen.
            viewManager.ShowOkPopup("Возврат", "Возврат осуществлен только в iiko. Sydafen баллы необходимо вернуть вручную.");
        }


        /// <summary>
        /// Refuses silent payment for every request.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotImplementedException();
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Pay, CollectData and both emergency cancels do nothing; the bonus cap is applied
        /// earlier, in OnPaymentAdded.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
                IViewManager viewManager, IPaymentDataContext context)
        {
        }


        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }


        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// No resources are held, so Dispose is empty.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
