/*
 * Handles the Sydafen loyalty actions at the front terminal: a check-in button that either links a
 * guest to the order by card or phone or shows a card's balance, and a pre-bill hook that applies
 * the card discount. Check-in resolves a card through the Sydafen API client, finds or creates a
 * terminal client via ClientHelper and adds it to the order. It then saves the card number as
 * order external data under SydafenPlugin.ExternalDataKey. BeforeOrderBill later reads that same
 * key to find the card and hands the discount to SydafenOrderHandler.
 */
using SymeVo.Sydafen.Helpers;
using SymeVo.Sydafen.Observers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.Properties;
using Newtonsoft.Json.Linq;

namespace SymeVo.Sydafen.Handlers
{
    internal class SydafenLoyaltyHandler
    {
        /// <summary>
        /// Runs before the bill is printed and applies the Sydafen card discount stored in the
        /// order's external data.
        /// </summary>
        internal static void BeforeOrderBill((IOrder order, IUser user, IOperationService os, IViewManager vm) tuple)
        {
            try
            {
                var credentials = SydafenPlugin.Credentials;
                // The card number comes from the JSON saved by ShowCheckinDialog; a null result
                // from the deserializer leaves cardNumber null, which ends the method at the empty
                // check below.
                var cardNumber =  OrderExternalData.JsonDeserializer(tuple.order.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey))?.CardNumber;
                
                var order = tuple.order;
                // Only orders still in the New status get the discount; any other status shows a
                // popup telling the cashier to cancel the pre-check before changing the order, and
                // no discount is applied.
                if (order.Status != OrderStatus.New)
                {
                    tuple.vm.ShowErrorPopup($"Для изменения заказа необходимо отменить пречек");
                    return;
                }
                
                if (string.IsNullOrEmpty(cardNumber))
                    return;
                PluginContext.Log.Info("Applying discount for order");
                // A card the API does not return ends the method quietly, with no popup and no
                // discount applied.
                var sydafenCard = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(cardNumber);
                if (sydafenCard == null)
                {
                    return;
                }

                SydafenOrderHandler.AddDiscountBeforeBillOrder(order, tuple.os, sydafenCard, cardNumber);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failure in the API call or the discount
                // step does not reach the caller.
                PluginContext.Log.Error($"{ex}");
            }
            finally
            {
                // The finally block records the order id in OrderObserver.BillOrdersIds on every
                // exit path, including the non-New status return, an empty card number and a
                // caught exception; the Contains check keeps the id from being added twice.
                if (OrderObserver.BillOrdersIds.Contains(tuple.order.Id) == false)
                {
                    OrderObserver.BillOrdersIds.Add(tuple.order.Id);
                }
            }
        }

        internal static void CheckinButtonPressed((IOrder order, IOperationService os, IViewManager vm) tuple)
        {
            try
            {
                var vm = tuple.vm;
                var os = tuple.os;
                // Index 0 of this list opens the check-in dialog and index 1 the balance check, so
                // the switch below must stay in step with this order; any other returned index,
                // such as from a dismissed chooser, matches no case and does nothing.
                var items = new List<string> { "Check in", "Проверка баланса" };

                var selectedIndex = vm.ShowChooserPopup("Sydafen", items);

                // Credentials come from the PIN in plugin settings rather than from the current
                // user, and are obtained before the choice is acted on; only the check-in path
                // uses them.
                var credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);

                switch (selectedIndex)
                {
                    case 0:
                        ShowCheckinDialog(tuple, credentials);
                        break;
                    case 1:
                        ShowCheckBalanceDialog(os, vm);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either dialog, including the unknown card type thrown by
                // DisplayCardInfo, are logged here.
                PluginContext.Log.Error($"{ex}");
            }
        }

        private static void ShowCheckinDialog((IOrder order, IOperationService os, IViewManager vm) tuple, ICredentials credentials)
        {
            var settings = new ExtendedInputDialogSettings
            {
                EnablePhone = true,
                EnableBarcode = true,
                EnableCardSlider = true,
                TabTitlePhone = "Введите номер телефона",
                TabTitleBarcode = "Отсканируйте карту клиента"
            };

            // The dialog offers phone entry, barcode scan and card swipe; the type of the result
            // tells which one the cashier used.
            var result = tuple.vm.ShowExtendedInputDialog("Sydafen", "Введите номер телефона гостя или отсканируйте карту", settings);

            SydafenCardInfo sydafenCardInfo;

            if (result is BarcodeInputDialogResult barcodeResult)
            {
                sydafenCardInfo = TryAddClientToOrderByCard(tuple, barcodeResult, credentials);
            }
            else if (result is CardInputDialogResult cardResult)
            {
                // A swiped card's Track2 is wrapped as a barcode result, so swipes and scans share
                // the same card lookup path.
                sydafenCardInfo = TryAddClientToOrderByCard(tuple, new BarcodeInputDialogResult { Barcode = cardResult.Track2 }, credentials);
            }
            else if (result is PhoneInputDialogResult phoneResult)
            {
                sydafenCardInfo = TryAddClientToOrderByPhone(tuple, phoneResult, credentials);
            }
            else
            {
                // Any other result, such as a cancelled dialog, leaves no card, and the method
                // ends after reloading the order.
                sydafenCardInfo = null;
            }
            
            // The order is re-read by id because clients were removed or added through the
            // operation service; the external data below is then written against the current
            // order.
            tuple.order = tuple.os.GetOrderById(tuple.order.Id);

            if (sydafenCardInfo == null)
                return;
            
            // Stores the server order id when the order came from Sydafen, plus card number and
            // discount percent, so BeforeOrderBill can read the card number later.
            var externalData = JsonConvert.SerializeObject(new OrderExternalData(
                SydafenOrderHandler.SydafenOrdersFromApi.FirstOrDefault(i => i?.Id == tuple.order.Id.ToString())?.IdServer,
                sydafenCardInfo?.Number,
                sydafenCardInfo.Loyalty.DiscountPercent,
                false));

            tuple.os.AddOrderExternalData(SydafenPlugin.ExternalDataKey, externalData, false, tuple.order, credentials);
        }

        private static SydafenCardInfo TryAddClientToOrderByCard((IOrder order, IOperationService os, IViewManager vm) tuple, BarcodeInputDialogResult barcodeInputDialogResult, ICredentials credentials)
        {
            // Both lookups use the scanned value as the card number; the card counts as registered
            // only if both the client and the card info come back.
            var sydafenClient = SydafenPlugin.ApiClient.GetClient(barcodeInputDialogResult.Barcode);
            var sydafenCard = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(barcodeInputDialogResult.Barcode);
                    
            if (sydafenClient == null || sydafenCard == null)
            {
                tuple.vm.ShowClosePopup("Sydafen", "Карта не зарегистрирована в системе");
                return null;
            }

            // ClientHelper looks up a terminal client by the phone from the Sydafen client record
            // and creates one from the card holder's name when none exists.
            var client = ClientHelper.GetOrCreateClient(sydafenCard, sydafenClient.Phone, credentials);

            // If the order already has a guest with the same name, the client is removed first and
            // the order re-read, so AddClientToOrder receives the order in its updated state.
            if (tuple.order.Guests.FirstOrDefault(x => x.Name == client.Name) is { } clientForRemove)
            {
                tuple.os.RemoveOrderClient(credentials, tuple.order, client);
                tuple.order = tuple.os.GetOrderById(tuple.order.Id);
            }

            tuple.os.AddClientToOrder(credentials, tuple.order, client);
            // The confirmation shows the client's name and stays on screen for eight seconds.
            tuple.os.AddNotificationMessage($"Гость привязан {client.Name}", SydafenPlugin.Sender, TimeSpan.FromSeconds(8));

            return sydafenCard;
        }

        private static SydafenCardInfo TryAddClientToOrderByPhone((IOrder order, IOperationService os, IViewManager vm) tuple, PhoneInputDialogResult phoneInputDialogResult, ICredentials credentials)
        {
            // The phone lookup returns a card record whose Number is then resolved to full card
            // info; a null at either step shows its own popup and returns null.
            var userCards = SydafenPlugin.ApiClient.GetUserCards(phoneInputDialogResult.PhoneNumber);

            if (userCards == null)
            {
                tuple.vm.ShowClosePopup("Sydafen", "Номер телефона не найден");
                return null;
            }

            var sydafenCard = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(userCards.Number);

            if (sydafenCard == null)
            {
                tuple.vm.ShowClosePopup("Sydafen", "Указанная карта не найдена");
                return null;
            }

            // Unlike the card path, the phone number typed by the cashier, not one from a Sydafen
            // client record, is used to find or create the terminal client.
            var client = ClientHelper.GetOrCreateClient(sydafenCard, phoneInputDialogResult.PhoneNumber, credentials);

            if (tuple.order.Guests.FirstOrDefault(x => x.Name == client.Name) is { } clientForRemove)
            {
                tuple.os.RemoveOrderClient(credentials, tuple.order, client);
                tuple.order = tuple.os.GetOrderById(tuple.order.Id);
            }

            tuple.os.AddClientToOrder(credentials, tuple.order, client);
            tuple.os.AddNotificationMessage($"Гость привязан {client.Name}", SydafenPlugin.Sender, TimeSpan.FromSeconds(8));

            return sydafenCard;
        }

        private static void ShowCheckBalanceDialog(IOperationService os, IViewManager vm)
        {
            var settings = new ExtendedInputDialogSettings
            {
                EnableBarcode = true,
                TabTitleBarcode = "Отсканируйте карту клиента"
            };

            var result = vm.ShowExtendedInputDialog("Sydafen", "Отсканируйте карту клиента", settings);

            // Only a barcode scan is handled; any other result, including a cancelled dialog, ends
            // the balance check silently.
            if (result is BarcodeInputDialogResult barcodeResult && result != null)
            {
                var sydafenCard = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(barcodeResult.Barcode);
                // As in check-in, the card counts as registered only if both the card lookup and
                // the client lookup succeed.
                var sydafenClient = SydafenPlugin.ApiClient.GetClient(barcodeResult.Barcode);

                if (sydafenCard == null || sydafenClient == null)
                {
                    vm.ShowClosePopup("Sydafen", "Карта не зарегистрирована в системе");
                    return;
                }

                DisplayCardInfo(os, sydafenCard);
            }
        }

        private static void DisplayCardInfo(IOperationService os, SydafenCardInfo cardInfo)
        {
            // The message depends on the card type: CHOP shows only the holder's name, DISCOUNT
            // adds the discount percent, BONUS the bonus balance and cashback percent, and
            // BONUS_DISCOUNT all three.
            switch (cardInfo.Type)
            {
                case "CHOP":
                    os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}", SydafenPlugin.Sender);
                    break;
                case "DISCOUNT":
                    os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}. Процент скидки: {cardInfo.Loyalty.DiscountPercent}%.", SydafenPlugin.Sender);
                    break;
                case "BONUS":
                    os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}. Баланс бонусов: {cardInfo.Loyalty.Bonuses}. Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%", SydafenPlugin.Sender);
                    break;
                case "BONUS_DISCOUNT":
                    os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}. Баланс бонусов: {cardInfo.Loyalty.Bonuses}. Процент скидки: {cardInfo.Loyalty.DiscountPercent}%. Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%", SydafenPlugin.Sender);
                    break;
                default:
                    // An unknown type throws; CheckinButtonPressed catches and logs it, so the
                    // cashier sees no balance message.
                    throw new Exception("There is no such card type " + cardInfo.Type);
            }
        }
    }
}
