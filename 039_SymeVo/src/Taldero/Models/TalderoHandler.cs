/*
 * Links the front end to a loyalty card service through two flows that share one order
 * external-data entry. Check-in takes a phone number or a scanned or swiped card, resolves the
 * card through TalderoPlugin.ApiClient, attaches a client from TalderoHelper to the order and
 * stores the card number under EXTERNALDATAKEY. BeforeOrderBill reads that number back, asks the
 * service for a discount on the order's product lines and adds it as a flexible-sum discount when
 * the totals differ. A balance check only shows card details as a notification, and both entry
 * points log exceptions rather than rethrow them.
 */
using SymeVo.Taldero.Models.DTOs;
using SymeVo.Taldero.Properties;
using SymeVo.Taldero.Repositories;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SymeVo.Taldero.Models {
    internal class TalderoHandler {
        /// <summary>
        /// ShowCheckinDialog writes the card number under this key and BeforeOrderBill reads it
        /// back, so changing the key hides numbers already stored on open orders.
        /// </summary>
        public const string EXTERNALDATAKEY = "Food-x card_number";
        /// <summary>
        /// The tuple holds the order, a user that is not used here, the operation service and the
        /// view manager, in that order. Credentials come from the configured PIN, not from the user
        /// item.
        /// </summary>
        internal static void BeforeOrderBill((IOrder, IUser, IOperationService, IViewManager) tuple) {
            try {
                var credentials = tuple.Item3.AuthenticateByPin(Settings.Default.IikoUserPin);
                var cardNumber = tuple.Item1.TryGetOrderExternalDataByKey(EXTERNALDATAKEY);
                var orderStub = tuple.Item1;
                // Only a New order is edited; any other status shows an error popup and returns
                // without touching the order.
                if (orderStub.Status != OrderStatus.New) {
                    tuple.Item4.ShowErrorPopup("Для изменения заказа необходимо отменить пречек");
                    return;
                }
                // An order with no stored card number, or whose card lookup returns null, passes
                // through unchanged.
                if (!string.IsNullOrEmpty(cardNumber)) {
                    PluginContext.Log.Info("Applying discount for order");
                    var cardInfo = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(cardNumber);
                    if (cardInfo != null) {
                        var editSession = tuple.Item3.CreateEditSession();
                        var discount = tuple.Item3.GetDiscountTypeById(Settings.Default.DiscountFlexibleSum);
                        // Any discount of the configured flexible-sum type already on the order is
                        // queued for deletion in this edit session. That session is submitted only
                        // together with the new discount below.
                        var existingDiscount = orderStub.Discounts.FirstOrDefault(x => x.DiscountType.Id == discount.Id);
                        if (existingDiscount != null) {
                            editSession.DeleteDiscount(existingDiscount, orderStub);
                        }
                        // The order is fetched again by id, and the items and FullSum are then
                        // taken from that copy.
                        orderStub = tuple.Item3.GetOrderById(orderStub.Id);
                        // OfType drops every non-product item, and deleted lines are skipped; each
                        // remaining line sends its item id, product name, amount and cost.
                        var products = orderStub.Items.OfType<IOrderProductItem>()
                            .Where(i => i.Deleted == false)
                            .Select(x => new Product {
                                Id = x.Id.ToString(),
                                Title = x.Product.Name,
                                Count = x.Amount,
                                Cost = x.Cost
                            })
                            .ToList();
                        var discountPayment = new PaymentDiscount {
                            CardNumber = cardNumber,
                            Sum = orderStub.FullSum,
                            Product = products
                        };
                        PaymentResponse response;
                        // Only DISCOUNT and BONUS_DISCOUNT cards get a discount request. BONUS,
                        // CHOP and any other type return here, and nothing is submitted.
                        if (cardInfo.Type == "DISCOUNT") {
                            response = TalderoPlugin.ApiClient.GetPaymentByCard(discountPayment, PayType.Discount);
                        } else if (cardInfo.Type == "BONUS_DISCOUNT") {
                            response = TalderoPlugin.ApiClient.GetPaymentByCard(discountPayment, PayType.BonusDiscount);
                        } else {
                            return;
                        }
                        PluginContext.Log.Info($"Get result sum from Food-x. Total sum: {response.TotalSum}. Discount is: {Math.Abs(response.DiscountSum)}, Бонусы для списания: {response.BonusesToSpent}");
                        // A discount is added only when the order's ResultSum differs from the
                        // service's TotalSum. For example, ResultSum 1000 with TotalSum 900 and
                        // DiscountSum -100 adds a flexible discount of 100, and a DiscountSum of
                        // 100 would give the same 100 through Math.Abs; equal sums leave the order
                        // as it is.
                        if (orderStub.ResultSum != response.TotalSum) {
                            PluginContext.Log.Info($"There is no discount now. Try to apply it");
                            editSession.AddFlexibleSumDiscount(Math.Abs(response.DiscountSum), discount, orderStub);
                            // Submitting with the PIN credentials applies the queued deletion and
                            // the new discount together. The order is then re-read so that the
                            // logged ResultSum and the notification reflect it.
                            tuple.Item3.SubmitChanges(credentials, editSession);
                            orderStub = tuple.Item3.GetOrderById(orderStub.Id);
                            PluginContext.Log.Info($"Sum was changed to {orderStub.ResultSum}");
                            // The message quotes the card's DiscountPercent, not the amount the
                            // service computed.
                            tuple.Item3.AddNotificationMessage(string.Format("На заказ {0} назначена скидка в размере {1}%", orderStub.Number, cardInfo.Loyalty.DiscountPercent), "Food-x Plugin", TimeSpan.FromSeconds(15));
                        }
                    }
                }
            } catch (Exception ex) {
                PluginContext.Log.Error($"{ex}");
            }
        }
        /// <summary>
        /// The chooser index picks the flow: 0 opens check-in and 1 opens the balance check. Any
        /// other result does nothing.
        /// </summary>
        internal static void CheckinButtonPressed((IOrder, IOperationService, IViewManager) tuple) {
            try {
                var viewManager = tuple.Item3;
                var operationService = tuple.Item2;
                var checkin = viewManager.ShowChooserPopup("Food-x", new List<string>() {
                "Check in",
                "Проверка баланса"
            });
                // These credentials are obtained before either branch runs, but only the check-in
                // flow uses them.
                var credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoUserPin);
                switch (checkin) {
                    case 0:
                        ShowCheckinDialog(tuple, credentials);
                        break;
                    case 1:
                        ShowCheckBalanceDialog(operationService, viewManager);
                        break;
                }
            } catch (Exception ex) {
                PluginContext.Log.Error($"{ex}");
            }
        }
        private static void ShowCheckinDialog((IOrder order, IOperationService operationService, IViewManager view) tuple, ICredentials credentials) {
            var viewManager = tuple.view;
            var operationService = tuple.operationService;
            var order = tuple.order;
            CardInfo card = null;
            Resto.Front.Api.Data.Brd.IClient client = null;
            var extendedInputDialogSettings = new ExtendedInputDialogSettings {
                EnablePhone = true,
                EnableBarcode = true,
                EnableCardSlider = true,
                TabTitlePhone = "Введите номер телефона",
                TabTitleBarcode = "Отсканируйте карту клиента"
            };
            var input = viewManager.ShowExtendedInputDialog("Food-x", "Введите номер телефона гостя или отсканируйте карту", extendedInputDialogSettings);
            // A swiped card is looked up by its track as a scanned one.
            if (input is CardInputDialogResult cardResult) input = new BarcodeInputDialogResult { Barcode = cardResult.Track2 };
            // A barcode needs both a client record and card info from the service. The client
            // record supplies the phone, and the card supplies the name and number for
            // GetOrCreateClient.
            if (input is BarcodeInputDialogResult barcodeResult && barcodeResult != null) {
                var clientFromTaldero = TalderoPlugin.ApiClient.GetClient(barcodeResult.Barcode);
                card = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(barcodeResult.Barcode);
                if (clientFromTaldero != null && card != null) {
                    Resto.Front.Api.Data.Brd.PhoneDto phone = new Resto.Front.Api.Data.Brd.PhoneDto {
                        PhoneValue = clientFromTaldero.Phone,
                        IsMain = true
                    };
                    client = TalderoHelper.GetOrCreateClient(card, phone, credentials);
                    // Guests are matched by name. An absent client is added; a present one is
                    // removed and added again, and the add uses the order as re-read after the
                    // removal.
                    if (order.Guests.FirstOrDefault(x => x.Name == client.Name) == null) {
                        operationService.AddClientToOrder(credentials, order, client);
                    } else {
                        operationService.RemoveOrderClient(credentials, order, client);
                        operationService.AddClientToOrder(credentials, operationService.GetOrderById(order.Id), client);
                    }
                    operationService.AddNotificationMessage($"Гость привязан {client.Name}",
                          "Food-x Plugin",
                          TimeSpan.FromSeconds(8.0));
                } else {
                    viewManager.ShowClosePopup("Food-x", "Карта не зарегистрирована в системе");
                }
            } else if (input is PhoneInputDialogResult phoneResult) {
                // A null card list shows the not-found popup; a non-null list, even an empty one,
                // goes to the chooser.
                var cardList = TalderoPlugin.ApiClient.GetUserCards(phoneResult.PhoneNumber);
                if (cardList != null) {
                    // Each entry shows the type and the last four characters of the number, so
                    // type BONUS with number 1234567890 becomes "BONUS  7890". A number shorter
                    // than four characters throws here.
                    var cardListStrings = cardList.Select(x => $"{x.Type}  {x.Number.Substring(x.Number.Length - 4)}").ToList();
                    var selectedCard = viewManager.ShowChooserPopup("Выберите карту", cardListStrings);
                    // -1 is treated as no choice. Otherwise the chosen summary is looked up again
                    // by its number to get full card info.
                    if (selectedCard != -1) {
                        card = cardList[selectedCard] != null ? TalderoPlugin.ApiClient.GetCardInfoByCardNumber(cardList[selectedCard].Number) : null;
                        if (card != null) {
                            Resto.Front.Api.Data.Brd.PhoneDto phone = new Resto.Front.Api.Data.Brd.PhoneDto {
                                PhoneValue = phoneResult.PhoneNumber,
                                IsMain = true
                            };
                            client = TalderoHelper.GetOrCreateClient(card, phone, credentials);
                            if (order.Guests.FirstOrDefault(x => x.Name == client.Name) == null) {
                                operationService.AddClientToOrder(credentials, order, client);
                            } else {
                                operationService.RemoveOrderClient(credentials, order, client);
                                operationService.AddClientToOrder(credentials, operationService.GetOrderById(order.Id), client);
                            }
                            operationService.AddNotificationMessage($"Гость привязан {client.Name}",
                                  "Food-x Plugin",
                                  TimeSpan.FromSeconds(8.0));
                        }
                    }
                } else {
                    viewManager.ShowClosePopup("Food-x", "Номер телефона не найден");
                }
            }
            // The order is re-read after any client changes. A non-null card then has its number
            // stored for BeforeOrderBill. The barcode branch sets card even when the client lookup
            // failed and the popup was shown, so the number is stored in that case too.
            order = operationService.GetOrderById(order.Id);
            if (card != null) {
                operationService.AddOrderExternalData(EXTERNALDATAKEY, card.Number, false, order, credentials);
            }
        }
        /// <summary>
        /// Only the barcode tab is offered, and details are shown only when both the card info and
        /// the client record are found.
        /// </summary>
        private static void ShowCheckBalanceDialog(IOperationService os, IViewManager vm) {
            var extendedInputDialogSettings = new ExtendedInputDialogSettings {
                EnableBarcode = true,
                TabTitleBarcode = "Отсканируйте карту клиента"
            };
            var input = vm.ShowExtendedInputDialog("Food-x", "Отсканируйте карту клиента", extendedInputDialogSettings);
            if (input is BarcodeInputDialogResult barcodeResult && barcodeResult != null) {
                var card = TalderoPlugin.ApiClient.GetCardInfoByCardNumber(barcodeResult.Barcode);
                var clientFromTaldero = TalderoPlugin.ApiClient.GetClient(barcodeResult.Barcode);
                if (card != null && clientFromTaldero != null) {
                    DisplayCardInfo(os, card);
                } else {
                    vm.ShowClosePopup("Food-x", "Карта не зарегистрирована в системе");
                }
            }
        }
        /// <summary>
        /// Builds one notification per card type. CHOP shows only the holder's name, DISCOUNT adds
        /// the discount percent, BONUS adds the bonus balance and cashback percent, and
        /// BONUS_DISCOUNT adds all three. An unknown type throws, and CheckinButtonPressed logs
        /// that exception.
        /// </summary>
        private static void DisplayCardInfo(IOperationService os, CardInfo cardInfo) {
            switch (cardInfo.Type) {
                case "CHOP":
                    os.AddNotificationMessage($"Food-x: {cardInfo.User.Fio}", "Food-x Plugin");
                    break;
                case "DISCOUNT":
                    os.AddNotificationMessage($"Food-x: {cardInfo.User.Fio}. " +
                        $"Процент скидки: {cardInfo.Loyalty.DiscountPercent}%.", "Food-x Plugin");
                    break;
                case "BONUS":
                    os.AddNotificationMessage($"Food-x: {cardInfo.User.Fio}. " +
                        $"Баланс бонусов: {cardInfo.Loyalty.Bonuses}. " +
                        $"Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%", "Food-x Plugin");
                    break;
                case "BONUS_DISCOUNT":
                    os.AddNotificationMessage($"Food-x: {cardInfo.User.Fio}. " +
                        $"Баланс бонусов: {cardInfo.Loyalty.Bonuses}. " +
                        $"Процент скидки: {cardInfo.Loyalty.DiscountPercent}%. " +
                        $"Процент кэшбека: {cardInfo.Loyalty.BonusPercent}%", "Food-x Plugin");
                    break;
                default:
                    throw new Exception("There is no such card type " + cardInfo.Type);
            }
        }
    }
}
