/*
 * Handles the loyalty side of an order: a button handler lets the cashier either check in a guest
 * or check a card balance, and a pre-bill hook applies a discount. Check-in takes a scanned
 * barcode, a swiped card track or a phone number and resolves it to card info through
 * SydafenPlugin.ApiClient. It then attaches a matching client to the order and stores the card as
 * JSON under the order external data key "Sydafen card_number". BeforeOrderBill later reads that
 * same key back and passes freshly fetched card info to
 * SydafenOrderHandler.AddDiscountBeforeBillOrder. Both entry points catch every exception and only
 * log it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using SymeVo.Sydafen.Models.DTOs;
using SymeVo.Sydafen.Properties;
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.Handlers
{
    class SydafenLoyaltyHandler
    {
        /// <summary>
        /// Runs before an order is billed; the tuple carries the order, user, operation service and
        /// view manager. Any exception is logged and swallowed, so none leaves this method.
        /// </summary>
        internal static void BeforeOrderBill((IOrder, IUser, IOperationService, IViewManager) tuple)
        {
            try
            {
                var _ = SydafenPlugin.Credentials;

                // Reads back the JSON written by ShowCheckinDialog; the ?. lets a null result fall
                // through to the empty check below.
                var orderExternalData = OrderExternalData.JsonDeserializer(tuple.Item1.TryGetOrderExternalDataByKey("Sydafen card_number"));
                var cardNumber = orderExternalData?.CardNumber;
                IOrder order = tuple.Item1;

                // Only New orders are processed; any other status shows an error popup and stops.
                // This check comes before the card check, so it fires even for orders without a
                // Sydafen card.
                if (order.Status != OrderStatus.New)
                {
                    tuple.Item4.ShowErrorPopup("Для изменения заказа необходимо отменить пречек");
                    return;
                }

                if (string.IsNullOrEmpty(cardNumber)) return;

                PluginContext.Log.Info("Applying discount for order");

                // Card data is fetched fresh from the API at bill time rather than taken from the
                // stored discount percent; a null result means no discount is applied and nothing
                // is shown.
                var userCardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(cardNumber);
                if (userCardInfo != null)
                {
                    SydafenOrderHandler.AddDiscountBeforeBillOrder(order, tuple.Item3, userCardInfo, cardNumber, false);
                }
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"{exception}");
            }
        }

        /// <summary>
        /// The chooser returns the index of the picked item, 0 for check-in and 1 for balance; any
        /// other value falls out of the switch and does nothing.
        /// </summary>
        internal static void CheckinButtonPressed((IOrder, IOperationService, IViewManager) tuple)
        {
            try
            {
                var viewManager = tuple.Item3;
                var operationService = tuple.Item2;

                var result = viewManager.ShowChooserPopup("Sydafen",
                                                            new List<string>{"Check in", "Проверка баланса"}, -1);

                // Credentials come from the PIN in Settings.Default.IikoUserPin and are obtained
                // before the switch, but only the check-in path uses them.
                var credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);

                switch (result)
                {
                    case 0:
                        {
                            ShowCheckinDialog(tuple, credentials);
                            break;
                        }
                    case 1:
                        {
                            ShowCheckBalanceDialog(operationService, viewManager);
                            break;
                        }
                }
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error($"{exception}");
            }
        }

        /// <summary>
        /// Resolves a guest from the dialog input, attaches them to the order, then records the
        /// card in the order's external data for BeforeOrderBill to read.
        /// </summary>
        private static void ShowCheckinDialog((IOrder, IOperationService, IViewManager) tuple, ICredentials credentials)
        {

            var extendedInputDialogSettings = new ExtendedInputDialogSettings()
            {
                EnablePhone = true,
                EnableBarcode = true,
                EnableCardSlider = true,
                TabTitlePhone = "Введите номер телефона",
                TabTitleBarcode = "Отсканируйте карту клиента"
            };
            var inputDialogResult = tuple.Item3.ShowExtendedInputDialog("Sydafen", "Введите номер телефона гостя или отсканируйте карту", extendedInputDialogSettings);

            // A card swipe is treated like a barcode by wrapping its Track2 in a
            // BarcodeInputDialogResult, so both go through the same lookup; any other result type,
            // or null, yields no card info.
            SydafenCardInfo cardInfo = inputDialogResult is BarcodeInputDialogResult barcodeInputDialogResult && barcodeInputDialogResult != null
                ? TryAddClientToOrderByCard(tuple, barcodeInputDialogResult, credentials)
                : inputDialogResult is CardInputDialogResult cardInputDialogResult
                    ? TryAddClientToOrderByCard(tuple, new BarcodeInputDialogResult { Barcode = cardInputDialogResult.Track2 }, credentials)
                : inputDialogResult is PhoneInputDialogResult phoneInputDialogResult
                    ? TryAddClientToOrderByPhone(tuple, phoneInputDialogResult, credentials)
                    : null;

            // The tuple is a value copy, so this only refreshes the local order after the client
            // changes, and the calls below work on the order in its current state; it runs even
            // when no card was found.
            tuple.Item1 = tuple.Item2.GetOrderById(tuple.Item1.Id);

            if (cardInfo == null) return;

            // IdServer comes from the first cached order whose Id equals this order's id as a
            // string, and is null when none matches; the discount percent is cast to decimal for
            // storage.
            var data = new OrderExternalData(SydafenOrderHandler.FxOrdersFromApi.FirstOrDefault(i => i?.Id == tuple.Item1.Id.ToString())?.IdServer,
                                             cardInfo?.Number,
                                             (decimal)cardInfo.Loyalty.DiscountPercent,
                                             false);

            var orderExternalData = JsonConvert.SerializeObject(data);
            // The key must match the one BeforeOrderBill reads, or the discount step will find no
            // card number.
            tuple.Item2.AddOrderExternalData("Sydafen card_number",
                                    orderExternalData,
                                     false, tuple.Item1, credentials);
        }

        /// <summary>
        /// The client and the card info are both looked up by the same barcode; if either is
        /// missing a popup is shown and null is returned, so ShowCheckinDialog stores nothing.
        /// </summary>
        private static SydafenCardInfo TryAddClientToOrderByCard((IOrder, IOperationService, IViewManager) tuple, BarcodeInputDialogResult barcodeInputDialogResult, ICredentials credentials)
        {
            SydafenClient client = SydafenPlugin.ApiClient.GetClient(barcodeInputDialogResult.Barcode);
            SydafenCardInfo cardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(barcodeInputDialogResult.Barcode);

            if (client == null || cardInfo == null)
            {
                tuple.Item3.ShowClosePopup("Sydafen", "Карта не зарегистрирована в системе");
                return null;
            }

            var phoneDto = new PhoneDto { PhoneValue = client.Phone, IsMain = true };

            var orderClient = SydafenClientHelper.GetOrCreateClient(cardInfo, phoneDto, credentials);

            // An existing guest is matched by name only; when one is found, the client is removed
            // first and then added again below.
            var clientItemInOrder = tuple.Item1.Guests.FirstOrDefault(x => x.Name == orderClient.Name);

            if (clientItemInOrder != null)
            {
                tuple.Item2.RemoveOrderClient(credentials, tuple.Item1, orderClient);
            }

            // The order is reloaded by id before adding, since the removal above may have changed
            // it.
            tuple.Item2.AddClientToOrder(credentials, tuple.Item2.GetOrderById(tuple.Item1.Id), orderClient);
            tuple.Item2.AddNotificationMessage("Гость привязан " + orderClient.Name, "Sydafen Plugin", TimeSpan.FromSeconds(8));

            return cardInfo;
        }

        /// <summary>
        /// The phone path takes two calls: GetUserCards finds a card by phone, then its Number is
        /// used to fetch full card info, and each miss shows its own popup and returns null. The
        /// rest mirrors TryAddClientToOrderByCard, but the phone typed in is used instead of the
        /// client's stored phone.
        /// </summary>
        private static SydafenCardInfo TryAddClientToOrderByPhone((IOrder, IOperationService, IViewManager) tuple, PhoneInputDialogResult phoneInputDialogResult, ICredentials credentials)
        {
            var cardInfo = SydafenPlugin.ApiClient.GetUserCards(phoneInputDialogResult.PhoneNumber);

            if (cardInfo == null)
            {
                tuple.Item3.ShowClosePopup("Sydafen", "Номер телефона не найден");
                return null;
            }

            cardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(cardInfo.Number);

            if (cardInfo == null)
            {
                tuple.Item3.ShowClosePopup("Sydafen", "Указанная карта не найдена");
                return null;
            }

            var phoneDto = new PhoneDto { PhoneValue = phoneInputDialogResult.PhoneNumber, IsMain = true };

            var orderClient = SydafenClientHelper.GetOrCreateClient(cardInfo, phoneDto, credentials);

            var clientItemInOrder = tuple.Item1.Guests.FirstOrDefault(x => x.Name == orderClient.Name);

            if (clientItemInOrder != null)
            {
                tuple.Item2.RemoveOrderClient(credentials, tuple.Item1, orderClient);
            }

            tuple.Item2.AddClientToOrder(credentials, tuple.Item2.GetOrderById(tuple.Item1.Id), orderClient);
            tuple.Item2.AddNotificationMessage("Гость привязан " + orderClient.Name, "Sydafen Plugin", TimeSpan.FromSeconds(8));

            return cardInfo;
        }

        /// <summary>
        /// The balance check accepts only a barcode; any other result, or null, does nothing.
        /// </summary>
        private static void ShowCheckBalanceDialog(IOperationService os, IViewManager vm)
        {
            var extendedInputDialogSettings = new ExtendedInputDialogSettings()
            {
                EnableBarcode = true,
                TabTitleBarcode = "Отсканируйте карту клиента"
            };

            var inputDialogResult = vm.ShowExtendedInputDialog("Sydafen", "Отсканируйте карту клиента", extendedInputDialogSettings);

            if (inputDialogResult is BarcodeInputDialogResult barcodeInputDialogResult && inputDialogResult != null)
            {
                var cardInfo = SydafenPlugin.ApiClient.GetCardInfoByCardNumber(barcodeInputDialogResult.Barcode);
                var client = SydafenPlugin.ApiClient.GetClient(barcodeInputDialogResult.Barcode);

                // Both the card and its client must exist, the same rule the barcode check-in
                // uses, before anything is shown.
                if (cardInfo == null || client == null)
                {
                    vm.ShowClosePopup("Sydafen", "Карта не зарегистрирована в системе");
                    return;
                }

                DisplayCardInfo(os, cardInfo);
            }
        }

        /// <summary>
        /// Builds the notification text from the card type: CHOP shows only the name, DISCOUNT adds
        /// the discount percent, BONUS adds the bonus balance and cashback percent, and
        /// BONUS_DISCOUNT adds all three.
        /// </summary>
        private static void DisplayCardInfo(IOperationService os, SydafenCardInfo cardInfo)
        {
            switch (cardInfo.Type)
            {
                case "CHOP":
                    {
                        os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}", "Sydafen Plugin");
                        break;
                    }
                case "DISCOUNT":
                    {
                        os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}. Процент скидки: {cardInfo.Loyalty.DiscountPercent}%.", "Sydafen Plugin");
                        break;
                    }
                case "BONUS":
                    {
                        os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}. " +
                                $"Баланс бонусов: {cardInfo.Loyalty.Bonuses}. " +
					    		$"Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%", "Sydafen Plugin"); ;
                        break;
                    }
                case "BONUS_DISCOUNT":
                    {
                        os.AddNotificationMessage($"Sydafen: {cardInfo.User.Fio}. " +
                                                  $"Баланс бонусов: {cardInfo.Loyalty.Bonuses}. " +
                                                  $"Процент скидки: {cardInfo.Loyalty.DiscountPercent}%. " +
						    					  $"Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%", "Sydafen Plugin"); ;
                        break;
                    }
                default:
                    {
                        // An unknown type throws; the exception passes through
                        // ShowCheckBalanceDialog to the catch in CheckinButtonPressed, where it is
                        // only logged.
                        throw new Exception($"There is no such card type {cardInfo.Type}");
                    }
            }
        }
    }
}
