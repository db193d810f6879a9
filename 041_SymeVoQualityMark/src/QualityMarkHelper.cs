/*
 * Binds a Quality Mark guest to an order and removes it again. CheckQR classifies a scanned value,
 * card details come from the Quality Mark API or, when offline or the API call fails, from the
 * plugin card cache, and Checkin then attaches the client, the discount mapped from the card's
 * percent, and two external-data entries: the card info as JSON under Quality Mark and the client
 * id under Quality MarkClient. TryCheckOut reads that JSON back to undo the discount and deletes
 * both entries, repeating when the order is modified or in use. IsCheckingIn is raised for the
 * duration of Checkin, and QualityMarkPlugin.IsOffline is recomputed after failures from
 * QMApiClient.LastApiRequestError.
 */
using SymeVo.QualityMark.QualityMark;
using SymeVo.QualityMark.QualityMark.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Threading;

namespace SymeVo.QualityMark
{
    public class QualityMarkHelper
    {
        /// <summary>
        /// True only while Checkin runs and reset in its finally block even when it throws; being
        /// static, it is one flag for all callers.
        /// </summary>
        public static bool IsCheckingIn = false;

        /// <summary>
        /// Returns true when the scan was recognised and handled, including an expired QR that only
        /// shows a popup; returns false for an unrecognised value or any failure. Failures never
        /// propagate: they are logged and the operator sees either an offline notice or the error
        /// text.
        /// </summary>
        public static bool TryCheckin(IOrder order, IOperationService os, IViewManager vm, string slidedCard)
        {
            try
            {
                string cardNumber;
                var checkQrResult = CheckQR(slidedCard, out cardNumber);

                switch (checkQrResult)
                {
                    case CheckQRResultType.Active:
                        var qmCardInfo = GetInfoAboutCard(cardNumber);
                        // Finds the iiko client by card, or creates one using the full name from
                        // the card info.
                        IClient client = os.GetClientByCard(qmCardInfo.CardNumber, qmCardInfo.ClientFullName);
                        Checkin(os, order.Id, qmCardInfo, client);
                        return true;
                    case CheckQRResultType.Expired:
                        vm.ShowErrorPopup("Срок жизни QR истек, обновите QR!");
                        PluginContext.Log.Warn("QR expired");
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Checkin error: \n{ex}");
                // Offline is set only when the last API error text equals that exact
                // unreachable-server message; any other error, or none, clears the flag, so a
                // later ordinary failure turns offline mode off again.
                QualityMarkPlugin.IsOffline = !string.IsNullOrEmpty(QMApiClient.LastApiRequestError)
                    ? QMApiClient.LastApiRequestError == "Удаленный сервер недоступен"
                    : false;
                // The API's last recorded error text is preferred over the exception message.
                var message = string.IsNullOrEmpty(QMApiClient.LastApiRequestError) ? ex.Message : QMApiClient.LastApiRequestError;

                if (QualityMarkPlugin.IsOffline)
                {
                    PluginContext.Log.Warn("=== Offline mode enabled ===");
                    PluginContext.Operations.AddErrorMessage("QualityMark: Перешел в Offline-режим, данные по транзакциям будут доступны после восстановления связи с сервером.", "Quality Mark");
                }
                else
                {
                    PluginContext.Operations.AddErrorMessage($"Ошибка на моменте чекина: {message}", "Quality Mark");
                }
            }

            return false;
        }

        public static void Checkin(IOperationService os, Guid orderId, QmCardInfo qmCardInfo, IClient client)
        {
            // Set before any work, so the flag already shows a check-in in progress during the
            // nested TryCheckOut below.
            IsCheckingIn = true;
            try
            {
            var order = os.GetOrderById(orderId);
            var orderQmData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Quality Mark");

            // An existing Quality Mark entry means a guest was already bound; this checkout
            // removes its discount, both entries and all order guests before the new guest is
            // added. Its result and message are ignored, and with
            // returnEntityAlreadyInUseException false it keeps repeating every 5 seconds while the
            // order is in use.
            if (!string.IsNullOrEmpty(orderQmData))
                QualityMarkHelper.TryCheckOut(orderId, out string m, os, returnEntityAlreadyInUseException: false);

            os.AddClientToOrder(os.GetCredentials(), order, client);
            // The order is re-read after each change so the next operation works on the current
            // version.
            order = os.GetOrderById(order.Id);
            // A percent of 0 means no discount is applied.
            if (qmCardInfo.DiscountPercent != 0)
            {
                IDiscountType currentDiscountType;
                // The percent is mapped through QualityMarkPlugin.Discounts to a discount type id;
                // both the mapping and the discount type must exist, otherwise the check-in
                // throws, at a point where the client has already been added.
                if (QualityMarkPlugin.Discounts.TryGetValue(qmCardInfo.DiscountPercent, out Guid discountId) &&
                    os.TryGetDiscountTypeById(discountId) != null)
                {
                    currentDiscountType = os.TryGetDiscountTypeById(discountId);
                    // When the same discount is already on the order it is deleted and then added
                    // again. Example: a card with 10 maps to the id configured for 10; an order
                    // already holding that discount loses it and regains it.
                    if (order.Discounts != null && order.Discounts.Count > 0 &&
                        order.Discounts.Any(x => x.DiscountType.Id == discountId))
                    {
                        os.DeleteDiscount(order.Discounts.First(x => x.DiscountType.Id == discountId), order, os.GetCredentials());
                    }

                    order = os.GetOrderById(order.Id);
                    os.AddDiscount(currentDiscountType, order, os.GetCredentials());

                    PluginContext.Log.Info("Discount already added");
                }
                else
                {
                    throw new Exception($"Discount({qmCardInfo.DiscountPercent}%) configured incorrectly.");
                }
            }
            else
                PluginContext.Log.Info("Discount precent is 0");
            order = os.GetOrderById(order.Id);
            // Stores the whole card info as JSON; TryCheckOut and GetCardInfoFromOrder deserialize
            // it from this key.
            os.AddOrderExternalDataWithRetries(
                "Quality Mark",
                JsonConvert.SerializeObject(qmCardInfo),
                false,
                order,
                os.GetCredentials());

            order = os.GetOrderById(order.Id);
            // The client id is kept under a second key, which checkout deletes together with the
            // first.
            os.AddOrderExternalDataWithRetries(
                "Quality MarkClient",
                client.Id.ToString(),
                false,
                order,
                os.GetCredentials());

            PluginContext.Operations.AddNotificationMessage(
                $"Гость QM {qmCardInfo.ClientFullName} успешно привязан к заказу {order.Number}",
                    "Quality Mark"
            );
            PluginContext.Log.Info($"QM guest {qmCardInfo.ClientFullName} successfully bound to order {order.Number}");

            }
            finally
            {
                IsCheckingIn = false;
            }
        }

        /// <summary>
        /// Removes the Quality Mark binding: deletes both external-data entries, removes the mapped
        /// discount and, when removeGuest is true, every client on the order. Returns true on
        /// completion, also when the order has no Quality Mark data; returns false with
        /// errorMessage set on any other exception, or on an in-use order when
        /// returnEntityAlreadyInUseException is true. A null os falls back to
        /// PluginContext.Operations.
        /// </summary>
        public static bool TryCheckOut(Guid orderId, out string errorMessage, IOperationService os = null, bool removeGuest = true, bool returnEntityAlreadyInUseException = false)
        {
            bool isNeedRepeat;
            errorMessage = string.Empty;
            if (os == null)
                os = PluginContext.Operations;
            IOrder currentOrder = null;
            // Kept across loop passes: if a pass deletes the entries and then fails with a
            // repeated exception, the next pass finds no entry and reuses this JSON, so the
            // discount is still removed.
            string removedJson = null;

            do
            {
                currentOrder = os.GetOrderById(orderId);
                isNeedRepeat = false;

                QmCardInfo qmCardInfo = null;

                try
                {
                    string json = os.TryGetOrderExternalDataByKey(currentOrder, "Quality Mark");
                    bool hasExternalData = !string.IsNullOrEmpty(json);
                    if (hasExternalData)
                        removedJson = json;
                    else
                        json = removedJson;
                    if (!string.IsNullOrEmpty(json))
                    {
                        // Entries are deleted only when they were read in this pass; on a repeat
                        // that uses removedJson they are already gone.
                        if (hasExternalData)
                        {
                        // Deleting Quality Mark plugin data from order external data
                        os.DeleteOrderExternalDataWithRetries(
                            "Quality Mark",
                            currentOrder,
                            os.GetCredentials()
                        );
                        currentOrder = os.GetOrderById(currentOrder.Id);
                        os.DeleteOrderExternalDataWithRetries(
                            "Quality MarkClient",
                            currentOrder,
                            os.GetCredentials()
                        );
                        }

                        // The discount is removed only when the stored percent is non-zero, maps
                        // to an existing discount type, and that discount is on the order;
                        // otherwise this step is skipped without error.
                        qmCardInfo = JsonConvert.DeserializeObject<QmCardInfo>(json);

                        if (qmCardInfo != null &&
                            qmCardInfo.DiscountPercent != 0 &&
                            QualityMarkPlugin.Discounts.TryGetValue(qmCardInfo.DiscountPercent, out Guid discountId) &&
                            os.TryGetDiscountTypeById(discountId) != null &&
                            currentOrder.Discounts != null &&
                            currentOrder.Discounts.Count > 0 && currentOrder.Discounts.Any(x => x.DiscountType.Id == discountId))
                        {
                            // Updating order info to new version
                            currentOrder = os.GetOrderById(orderId);
                            os.DeleteDiscount(currentOrder.Discounts.First(x => x.DiscountType.Id == discountId),
                                currentOrder,
                                os.GetCredentials());
                        }
                    }

                    if (removeGuest)
                    {
                        // The foreach walks the id list of the order read before it, while
                        // currentOrder is refreshed before each removal.
                        if (currentOrder.CustomerIds != null && currentOrder.CustomerIds.Count > 0)
                        {
                            // Updating order info to new version to avoid Entity Modified Exception
                            foreach (var guestId in currentOrder.CustomerIds)
                            {
                                // Updating order info to new version
                                currentOrder = os.GetOrderById(orderId);
                                os.RemoveOrderClient(os.GetCredentials(), currentOrder, os.GetClientById(guestId));
                            }
                        }
                    }

                    // Shown after every successful pass, naming the guest only when card info was
                    // found.
                    PluginContext.Operations.AddNotificationMessage(
                        $"Информация о госте{(qmCardInfo != null ? " " + qmCardInfo.ClientFullName : string.Empty)} удалена из заказ #{currentOrder.Number}",
                        "Quality Mark"
                    );
                }
                catch (EntityModifiedException)
                {
                    // The order changed between read and write; the whole pass is repeated from a
                    // fresh read, with no limit on repeats.
                    isNeedRepeat = true;
                }
                catch (EntityAlreadyInUseException)
                {
                    isNeedRepeat = true;
                    PluginContext.Log.Warn("Cannot checkout qm guest - session is used.");
                    PluginContext.Operations.AddWarningMessage(
                        $"Не могу удалить инф о госте{(qmCardInfo != null ? " " + qmCardInfo.ClientFullName : string.Empty)} из заказ #{currentOrder.Number}.\nНеобходимо выйти из заказ.",
                        "Quality Mark"
                    );
                    // Lets a caller such as the waiter API get a message at once instead of
                    // blocking.
                    if (returnEntityAlreadyInUseException)
                    {
                        errorMessage = "В текущий момент заказ редактируется на кассе. Попробуйте повторить.";
                        return false;
                    }
                    // Otherwise the pass repeats after 5 seconds, and keeps repeating for as long
                    // as the order stays in use.
                    Thread.Sleep(5000); // Awaiting while it saves
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    if (os == null && removeGuest)
                        PluginContext.Log.Info("CheckOut(iikoWaiter) response " + JsonConvert.SerializeObject(errorMessage));
                    else
                        PluginContext.Log.Info("CheckOut error:\n" + JsonConvert.SerializeObject(errorMessage));
                    return false;
                }
            } while (isNeedRepeat);

            return true;
        }

        /// <summary>
        /// Returns the card info that Checkin stored, or null when the order has no Quality Mark
        /// entry.
        /// </summary>
        public static QmCardInfo GetCardInfoFromOrder(IOrder order)
        {
            var json = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "Quality Mark");

            if (string.IsNullOrEmpty(json))
                return null;

            return JsonConvert.DeserializeObject<QmCardInfo>(json);
        }

        /// <summary>
        /// A value containing a dot is treated as a QR of the form card.seconds, the seconds being
        /// a Unix timestamp of when it was made; the part before the first dot becomes cardNumber.
        /// Without a dot, cardNumber stays the raw value and the card is checked through
        /// GetInfoAboutCard.
        /// </summary>
        public static CheckQRResultType CheckQR(string slidedCard, out string cardNumber)
        {
            cardNumber = slidedCard;
            try
            {
                if (slidedCard.Contains("."))
                {
                    var qrArray = slidedCard.Split('.');
                    cardNumber = qrArray[0].Trim();

                    // A non-numeric or out-of-range seconds part throws, which the catch turns
                    // into None.
                    var secondsSinceEpoch = int.Parse(qrArray[1].Trim());

                    DateTime qrDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    qrDate = qrDate.AddSeconds(secondsSinceEpoch);

                    var date = qrDate.ToLocalTime();
                    var currentDate = DateTime.Now;

                    PluginContext.Log.Warn($"QR generation dateTime - {date.ToString("yyyy-MM-dd HH:mm:ss")}");

                    // Active only strictly between the generation time and that time plus the
                    // configured lifespan. Example with a 5-minute lifespan: made 3 minutes ago is
                    // Active, made 6 minutes ago is Expired, and a timestamp ahead of the local
                    // clock is also Expired.
                    if (date.AddMinutes(Properties.Settings.Default.QRLifespanPerMinutes) > currentDate &
                        date < currentDate)
                        return CheckQRResultType.Active;
                    else
                        return CheckQRResultType.Expired;
                }
                else
                {
                    // A plain card counts as known when the lookup returns info with the same card
                    // number; known cards are Active only with the DualSolution setting on and
                    // Expired otherwise, while unknown ones give None. A null lookup result throws
                    // here and ends as None via the catch.
                    var isInfoAboutCardReturnFromCards = GetInfoAboutCard(slidedCard, true, true).CardNumber == slidedCard;
                    if (Properties.Settings.Default.DualSolution && isInfoAboutCardReturnFromCards)
                        return CheckQRResultType.Active;
                    else if (isInfoAboutCardReturnFromCards)
                        return CheckQRResultType.Expired;
                    else
                        return CheckQRResultType.None;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                // Same offline detection as in TryCheckin; errors here are logged and never
                // rethrown.
                QualityMarkPlugin.IsOffline = !string.IsNullOrEmpty(QMApiClient.LastApiRequestError)
                    ? QMApiClient.LastApiRequestError == "Удаленный сервер недоступен"
                    : false;
                if (QualityMarkPlugin.IsOffline)
                {
                    PluginContext.Log.Warn("=== Offline mode enabled ===");
                    PluginContext.Operations.AddErrorMessage("QualityMark: Перешел в Offline-режим, данные по транзакциям будут доступны после восстановления связи с сервером.", "Quality Mark");
                }
            }

            return CheckQRResultType.None;
        }

        /// <summary>
        /// Online, the API result is returned directly, and any API exception falls through to the
        /// cache. The cache path returns the first cached entry with exactly this card number, or
        /// null when none matches or the cache is empty.
        /// </summary>
        public static QmCardInfo GetInfoAboutCard(string cardNumber, bool onlyGetClientInfo = false, bool isCheckQR = false)
        {
            if (!QualityMarkPlugin.IsOffline)
            {
                try
                {
                    // onlyGetClientInfo is passed straight to the API client.
                    return QMApiClient.GetCardInfo(cardNumber, onlyGetClientInfo);
                }
                catch (Exception) { }
            }

            // An empty cache is reported to the operator for 10 seconds whatever isCheckQR is.
            if (QualityMarkPlugin.CardsCache.Count == 0)
            {
                PluginContext.Log.Warn("Плагин работает в Offline-режиме. В CardsCache нет данных для поиска гостя! Будет возвращено null.");
                PluginContext.Operations.AddErrorMessage($"Плагин работает в Offline-режиме. В CardsCache нет данных для поиска гостя! Будет возвращено null.", "Quality Mark", TimeSpan.FromSeconds(10));
                return null;
            } else
            {
                var guest = QualityMarkPlugin.CardsCache.GetAllEntities().FirstOrDefault(c => c.CardNumber == cardNumber);
                string findResultMessage = string.Empty;

                // isCheckQR only changes reporting: it replaces the operator warnings and find
                // result with a single log line.
                if (isCheckQR)
                {
                    PluginContext.Log.Warn($"Плагин работает в Offline-режиме. Проверяем QR...");
                } else
                {
                    PluginContext.Operations.AddWarningMessage("Плагин работает в Offline-режиме. Пробуем найти гостя в CardsCache...", "Quality Mark", TimeSpan.FromSeconds(10));
                    PluginContext.Log.Warn("Плагин работает в Offline-режиме. Пробуем найти гостя в CardsCache...");

                    findResultMessage = guest == null ? "Не удалось найти гостя в CardsCache." : "Гость в CardsCache успешно найден.";
                    PluginContext.Operations.AddWarningMessage(findResultMessage, "Quality Mark", TimeSpan.FromSeconds(10));
                    PluginContext.Log.Info(findResultMessage);
                }

                return guest;
            }
        }
    }
}
