/*
 * Handles the Food-x loyalty actions on an order: a button that lets staff bind a guest by card or
 * phone or view a card's balance, and a hook that applies a card discount before the bill. The
 * check-in path looks up the card through TalderoPlugin.ApiClient and attaches a client via
 * FxClientHelper. It then writes the card number and discount percent into the order's external
 * data under the key "Food-x card_number". BeforeOrderBill later reads that same key to decide
 * whether to call FxOrderHandler.AddDiscountBeforeBillOrder, so check-in must have run on an order
 * for a discount to be applied. Exceptions from either entry point are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.Taldero.Models.DTOs;
using SymeVo.Taldero.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Taldero.Models.Handlers
{
    internal class FxLoyaltyHandler
    {
        /// <summary>
        /// Runs before the bill. It decodes the external data stored by check-in and stops with an
        /// error popup unless the order is still New, so a discount is only added while no precheck
        /// exists. An order with no stored card number, or whose card the API no longer returns, is
        /// left untouched.
        /// </summary>
        internal static void BeforeOrderBill((IOrder order, IUser user, IOperationService operationService, IViewManager viewManager) tuple)
        {
            try
            {
                var fullCredentials = TalderoPlugin.Credentials;
                // Reads the JSON written by ShowCheckinDialog; the ?. below lets a null result
                // give a null card number, which the empty check then treats as no card.
                var externalData = OrderExternalData
                    .JsonDeserializer(OperationArgumentExtensions.TryGetOrderExternalDataByKey(tuple.order,
                        "Food-x card_number"));
                var cardNumber = externalData?.CardNumber;
                var order = tuple.order;
                // The status check comes before the card check, so an order without a Food-x card
                // also gets the popup when it is not New.
                if (order.Status != OrderStatus.New)
                {
                    tuple.viewManager.ShowErrorPopup("Для изменения заказа необходимо отменить пречек");
                    return;
                }

                if (string.IsNullOrEmpty(cardNumber))
                {
                    return;
                }

                PluginContext.Log.Info("Applying discount for order");
                var cardInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(cardNumber);
                if (cardInfo == null)
                {
                    return;
                }

                FxOrderHandler.AddDiscountBeforeBillOrder(order, tuple.operationService, cardInfo, cardNumber);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }
        
        /// <summary>
        /// Shows a two-item chooser: index 0 opens check-in, index 1 the balance check, and any
        /// other result does nothing. Credentials come from the PIN in Settings.Default.IikoUserPin
        /// and are used for the client and external-data changes made during check-in. An unknown
        /// card type thrown from DisplayCardInfo ends up in this catch and is only logged.
        /// </summary>
        internal static void CheckinButtonPressed((IOrder, IOperationService, IViewManager) tuple)
        {
            try
            {
                var viewManager = tuple.Item3;
                var operationService = tuple.Item2;
                var dialogResult = viewManager.ShowChooserPopup("Food-x", new List<string> { "Check in", "Проверка баланса" });
                var credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);
                switch (dialogResult)
                {
                    case 0: //вызвать диалог для регистрации
                        ShowCheckinDialog(tuple, credentials);
                        break;
                    case 1:
                        ShowCheckBalanceDialog(operationService, viewManager);
                        break;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Accepts a phone number, a scanned barcode or a card swipe. A swipe is wrapped as a
        /// barcode result carrying its Track2, so both go through the same card lookup. Any other
        /// dialog result leaves cardInfo null, and nothing is stored.
        /// </summary>
        private static void ShowCheckinDialog((IOrder Order, IOperationService OperationService, IViewManager viewManager) tuple, ICredentials credentials)
        {
            var settings = new ExtendedInputDialogSettings
            {
                EnablePhone = true,
                EnableBarcode = true,
                EnableCardSlider = true,
                TabTitlePhone = "Введите номер телефона",
                TabTitleBarcode = "Отсканируйте карту клиента"
            };

            var result = tuple.viewManager.ShowExtendedInputDialog(
                "Food-x",
                "Введите номер телефона гостя или отсканируйте карту",
                settings);

            FxCardInfo cardInfo = null;

            if (result is BarcodeInputDialogResult barcodeInputResult)
            {
                cardInfo = TryAddClientToOrderByCard(tuple, barcodeInputResult, credentials);
            }
            else if (result is CardInputDialogResult cardInputResult)
            {
                cardInfo = TryAddClientToOrderByCard(tuple, new BarcodeInputDialogResult { Barcode = cardInputResult.Track2 }, credentials);
            }
            else if (result is PhoneInputDialogResult phoneNumberInputResult)
            {
                cardInfo = TryAddClientToOrderByPhone(tuple, phoneNumberInputResult, credentials);
            }
            // Reloads the order after the client change, so the id lookup and AddOrderExternalData
            // below work on its current state rather than on the order passed in.
            tuple.Order = tuple.OperationService.GetOrderById(tuple.Order.Id);

            if (cardInfo == null)
            {
                return;
            }
            // Matches the cached API order on the string form of the order id; with no match, a
            // null server id is stored.
            var fxOrder = FxOrderHandler.FxOrdersFromApi.FirstOrDefault(
                i => i?.Id == tuple.Order.Id.ToString());
            // For a card with a 10% discount, this stores the matched server id, the card number
            // and 10 as JSON; BeforeOrderBill reads the number back from it.
            var orderExternalData = new OrderExternalData(
                fxOrder?.IdServer,
                cardInfo?.Number,
                cardInfo.Loyalty.DiscountPercent);
            var orderData = JsonConvert.SerializeObject(orderExternalData);
            tuple.OperationService.AddOrderExternalData("Food-x card_number", orderData, false, tuple.Order, credentials);
        }

        /// <summary>
        /// Needs both the client record and the card info for the scanned code. If either lookup
        /// returns null, a "card not registered" popup is shown and null is returned. The phone
        /// from the API client becomes the main phone of the local client.
        /// </summary>
        private static FxCardInfo TryAddClientToOrderByCard((IOrder, IOperationService, IViewManager) tuple, BarcodeInputDialogResult barcodeInputResult, ICredentials credentials)
        {
            var (order, operationService, viewManager) = tuple;
            var fxClient = TalderoPlugin.ApiClient.GetClient(barcodeInputResult.Barcode);
            var cardInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(barcodeInputResult.Barcode);
            if (fxClient == null || cardInfo == null)
            {
                viewManager.ShowClosePopup("Food-x", "Карта не зарегистрирована в системе");
                return null;
            }

            var phone = new PhoneDto
            {
                PhoneValue = fxClient.Phone,
                IsMain = true
            };
            var client = FxClientHelper.GetOrCreateClient(cardInfo, phone, credentials);
            // If a guest with the client's name is already on the order, that client is removed
            // first and the order re-fetched, so the add below works on the state after removal.
            if (order.Guests.FirstOrDefault(x => x.Name == client.Name) != null)
            {
                operationService.RemoveOrderClient(credentials, order, client);
                order = operationService.GetOrderById(order.Id);
            }

            operationService.AddClientToOrder(credentials, order, client);
            operationService.AddNotificationMessage("Гость привязан " +
                                                    client.Name, "Food-x Plugin",
                TimeSpan.FromSeconds(8));
            return cardInfo;
        }

        /// <summary>
        /// The phone lookup has two steps: GetUserCards finds a card for the phone, then its Number
        /// fetches the full card info, and each miss shows its own popup. The entered phone, not
        /// one from the API, becomes the client's main phone.
        /// </summary>
        private static FxCardInfo TryAddClientToOrderByPhone((IOrder, IOperationService, IViewManager) tuple, PhoneInputDialogResult phoneInputDialogResult, ICredentials credentials)
        {
            var (order, operationService, viewManager) = tuple;
            var cardInfo = TalderoPlugin.ApiClient.GetUserCards(phoneInputDialogResult.PhoneNumber);
            if (cardInfo == null)
            {
                viewManager.ShowClosePopup("Food-x", "Номер телефона не найден");
                return null;
            }

            cardInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(cardInfo.Number);
            if (cardInfo == null)
            {
                viewManager.ShowClosePopup("Food-x", "Указанная карта не найдена");
                return null;
            }

            var phone = new PhoneDto
            {
                PhoneValue = phoneInputDialogResult.PhoneNumber,
                IsMain = true
            };
            var client = FxClientHelper.GetOrCreateClient(cardInfo, phone, credentials);
            if (order.Guests.FirstOrDefault(x => x.Name == client.Name) != null)
            {
                operationService.RemoveOrderClient(credentials, order, client);
                order = operationService.GetOrderById(order.Id);
            }

            operationService.AddClientToOrder(credentials, order, client);
            operationService.AddNotificationMessage("Гость привязан " +
                                                    client.Name,
                "Food-x Plugin", TimeSpan.FromSeconds(8));
            return cardInfo;
        }

        /// <summary>
        /// The balance check accepts only a barcode; both the card info and the client must be
        /// found before DisplayCardInfo shows a notification.
        /// </summary>
        private static void ShowCheckBalanceDialog(IOperationService os, IViewManager vm)
        {
            var settings = new ExtendedInputDialogSettings
            {
                EnableBarcode = true,
                TabTitleBarcode = "Отсканируйте карту клиента"
            };

            var dialogResult = vm.ShowExtendedInputDialog(
                "Food-x", "Отсканируйте карту клиента",
                settings);

            if (dialogResult is BarcodeInputDialogResult barcodeInputResult && dialogResult != null)
            {
                var cardInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(barcodeInputResult.Barcode);
                var fxClient = TalderoPlugin.ApiClient.GetClient(barcodeInputResult.Barcode);
                if (cardInfo == null || fxClient == null)
                {
                    vm.ShowClosePopup("Food-x", "Карта не зарегистрирована в системе");
                    return;
                }

                DisplayCardInfo(os, cardInfo);
            }
        }

        /// <summary>
        /// Builds the notification from the card Type. CHOP shows only the holder, DISCOUNT adds
        /// the discount percent, BONUS adds the bonus balance and cashback percent, and
        /// BONUS_DISCOUNT shows all three. Any other type throws, and CheckinButtonPressed logs it.
        /// </summary>
        private static void DisplayCardInfo(IOperationService os, FxCardInfo cardInfo)
        {
            switch (cardInfo.Type)
            {
                case "CHOP":
                    os.AddNotificationMessage($"Food-x: {cardInfo.User.Fio}", "Food-x Plugin");
                    break;
                case "DISCOUNT":
                    os.AddNotificationMessage(
                        $"Food-x: {cardInfo.User.Fio}. Процент скидки: {cardInfo.Loyalty.DiscountPercent}%.",
                        "Food-x Plugin");
                    break;
                case "BONUS":
                    os.AddNotificationMessage(
                        $"Food-x: {cardInfo.User.Fio}. Баланс бонусов: {cardInfo.Loyalty.Bonuses}. Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%",
                        "Food-x Plugin");
                    break;
                case "BONUS_DISCOUNT":
                    os.AddNotificationMessage(
                        $"Food-x: {cardInfo.User.Fio}. Баланс бонусов: {cardInfo.Loyalty.Bonuses}. Процент скидки: {cardInfo.Loyalty.DiscountPercent}%. Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%",
                        "Food-x Plugin");
                    break;
                default:
                    throw new Exception($"There is no such card type {cardInfo.Type}");
            }
        }
    }
}
