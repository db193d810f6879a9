/*
 * Keeps iiko front orders and Sydafen orders in step through static state that every method
 * shares. FxOrdersFromApi is the snapshot of Sydafen orders. The static initializer fills it and
 * UpdateListOrders replaces it. SydafenDbOrders keeps a local store plus a queue of orders waiting
 * for update. CreateNewOrders turns unlinked Sydafen orders into table or delivery orders, and
 * CheckUpdatesOrders applies queued Sydafen changes to iiko orders. SendOldOrders,
 * SendUpdateByOrder and the discount methods report iiko state back, and ProcessIsFree waits on
 * OrderProcessing and SydafenTimer.UpdateFxOrdersProcessing as the busy signal.
 */
using SymeVo.Sydafen.Models.DB;
using SymeVo.Sydafen.Models.DTOs;
using SymeVo.Sydafen.Models.DTOs.Modifiers;
using SymeVo.Sydafen.Models.Enums;
using SymeVo.Sydafen.Models.Extensions;
using SymeVo.Sydafen.Models.Observers;
using SymeVo.Sydafen.Models.Timers;
using SymeVo.Sydafen.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SymeVo.Sydafen.Models.Handlers
{
    /// <summary>
    /// Класс-обработчик заказов
    /// </summary>
    public class SydafenOrderHandler
    {
        /// <summary>
        /// Список актуальных заказов Sydafen, полученных из API
        /// </summary>
        public static List<SydafenOrder> FxOrdersFromApi = new List<SydafenOrder>(SydafenPlugin.ApiClient.GetFxOrders());

        /// <summary>
        /// Список id заказов, которые ожидают возможности обновлениния в Sydafen.
        /// </summary>
        public static List<Guid> WaitingSendUpdateOrders = new List<Guid>();

        /// <summary>
        /// Список заказов, которые ожидают возможности создания.
        /// </summary>
        public static List<SydafenOrder> WaitingCreateOrders = new List<SydafenOrder>();

        /// <summary>
        /// Индикатор, отображающий занят ли обработчик
        /// </summary>
        public static bool OrderProcessing { get; private set; } = false;

        /// <summary>
        /// Gives the Russian cause text that is appended to the busy-handler error messages. The
        /// checks go from the most specific case to the least: both flags set, then only the timer
        /// flag, then only OrderProcessing. The flags are read again when the text is built. If
        /// both have cleared since ProcessIsFree gave up, the plain timeout text is returned.
        /// </summary>
        private static string _possibleReasonText
        {
            get
            {
                if (SydafenTimer.UpdateFxOrdersProcessing && OrderProcessing)
                    return "Возможные причины: проблема при обработке одного из текущих заказов, либо проблема, при получении актульных заказов от Sydafen.";

                if (SydafenTimer.UpdateFxOrdersProcessing)
                    return "Причина: Долгое получение заказов из Sydafen или их обработка после получения";

                if (OrderProcessing)
                    return "Причина: Долгая обработка одного из существующих заказов";

                return "Причина: Истек срок ожидания процесса.";
            }
        }

        /// <summary>
        /// Ожидает освобождения обработчика. Возвращает false, если обработчик так и не освободился.
        /// </summary>
        public static bool ProcessIsFree
        {
            get
            {
                // Polls the two busy flags every 500 ms. attempts is compared before it is
                // incremented. The loop therefore sleeps eleven times (attempts 0 to 10) and
                // returns false on the twelfth check, after about 5.5 seconds. Reading the
                // property blocks the calling thread for that whole time.
                int attempts = 0;

                while (SydafenTimer.UpdateFxOrdersProcessing || OrderProcessing)
                {
                    if (attempts > 10)
                        return false;

                    attempts++;
                    Thread.Sleep(500);
                }

                // Reached at once, with no sleep, when neither flag is set. A true result does not
                // claim the handler: each caller sets OrderProcessing itself afterwards.
                return true;
            }
        }

        /// <summary>
        /// Делегат для события перехода на экран оплаты. Отменяет переход, если пречек заказа с гостем Sydafen еще не распечатан.
        /// </summary>
        /// <param name="tuple"></param>
        /// <exception cref="System.OperationCanceledException"></exception>
        public static void CheckBillOrder((IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) tuple)
        {
            // Runs when the cashier navigates to the payment screen. Throwing
            // OperationCanceledException is how the move is cancelled. Both catch blocks end in
            // that exception, so an unexpected error blocks the move to payment instead of letting
            // it through.
            try
            {
                // Removing first lets the following Add put in a fresh timestamp even when the
                // order already has an entry, so the id carries the time of this navigation.
                OrderObserver.LastChanges.Remove(tuple.order.Id);
                OrderObserver.LastChanges.Add(tuple.order.Id, DateTime.Now);

                // An order linked to a Sydafen card must have a printed bill before it moves to
                // payment. The discount is calculated when the bill is printed, in
                // AddDiscountBeforeBillOrder.
                if (!tuple.order.BillTime.HasValue
                    && !string.IsNullOrEmpty(tuple.order.TryGetOrderExternalDataByKey("Sydafen card_number")))
                {
                    tuple.viewManager.ShowOkPopup("Sydafen Plugin",
                        "Необходимо распечатать пречек перед переходом на экран оплаты. Так плагин сможет рассчитать необходимую скидку для заказа.");

                    // The popup is shown before the throw, so the cashier sees why the payment
                    // screen did not open.
                    throw new OperationCanceledException();
                }
            }
            catch (OperationCanceledException)
            {
                // The cancellation raised above, or one raised by a call inside the try block, is
                // passed on to the caller of this handler as a new OperationCanceledException.
                throw new OperationCanceledException();
            }
            catch (Exception exception)
            {
                // Logs the order number and id with the full exception text before cancelling.
                PluginContext.Log.Error($"Got error in CheckBillOrder. {tuple.order.Number} ({tuple.order.Id}). Exception:\n{exception}");
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Добавляет скидку в заказ перед выполнением пречека.
        /// </summary>
        /// <param name="order">Заказ, в который необходимо добавить скидку.</param>
        /// <param name="os">Необходим для работы с операциями.</param>
        /// <param name="cardInfo">Информация о карте гостя, необходимо для получения скидки гостю.</param>
        /// <param name="cardNumber">Номер карты гостя от Sydafen.</param>
        /// <param name="isRounding">true, если необходимо округление.</param>
        public static void AddDiscountBeforeBillOrder(
            IOrder order,
            IOperationService os,
            SydafenCardInfo cardInfo,
            string cardNumber,
            bool isRounding = false)
        {
            // Handles the bill-printing step for an order with a Sydafen guest card. Orders
            // created from Sydafen go to UpdateDiscount. For the rest, the method waits on
            // ProcessIsFree, marks the handler busy and asks Sydafen for the discount on the
            // current contents. It then adds that discount as a flexible sum discount and, when
            // the order is in FxOrdersFromApi, sends the updated order back. Each return after
            // OrderProcessing is set clears it again, and the catch blocks clear it before any
            // retry.
            try
            {
                // The card key holds OrderExternalData serialized as JSON. A null result is
                // handled like an order that did not come from Sydafen.
                var orderExternalData = OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey("Sydafen card_number"));

                // Orders that came from Sydafen already carry a discount percent in their
                // external data, so it is recalculated locally.
                if (orderExternalData != null && orderExternalData.IsFxOrder)
                {
                    // This branch does not wait on ProcessIsFree itself. The wait comes later,
                    // inside SendUpdateByOrder, which UpdateDiscount calls at its end.
                    UpdateDiscount(order, os, false);
                    return;
                }

                // Blocks for up to about 5.5 seconds while the timer or another handler call is
                // busy. It then gives up with an operator message that names the likely cause.
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Не удалось проверить и добавить скидку в заказ {order.Number} с гостем Sydafen.\n" + _possibleReasonText,
                        "Sydafen Plugin");
                    return;
                }

                // From here on the handler counts as busy for the timer and for the other guarded
                // methods.
                OrderProcessing = true;

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start AddDiscountToBillOrder");

                // The discount deletion and the new discount are queued in this one session and
                // reach the order together at SubmitChanges.
                var editSession = os.CreateEditSession();

                // The same discount type, chosen by the FlexibleDiscountId setting, is used both
                // to find the old discount and to add the new one.
                var discountType = os.GetDiscountTypeById(Settings.Default.FlexibleDiscountId);

                var existingDiscount = order.Discounts.FirstOrDefault(x => x.DiscountType.Id == discountType.Id);

                // The old flexible discount is deleted before the order is read and the sum is
                // sent. This is meant to ask Sydafen about the undiscounted sum.
                if (existingDiscount != null)
                    editSession.DeleteDiscount(existingDiscount, order);

                // Reads the order again by id, so the product list and FullSum below come from the
                // current entity rather than from the argument.
                order = os.GetOrderById(order.Id);

                // Only non-deleted product items are sent. Each becomes a Product with the product
                // id as text, its name, the amount and Cost.
                var products = order.Items.OfType<IOrderProductItem>()
                    .Where(i => !i.Deleted)
                    .Select(x => new Product
                    {
                        Id = x.Product.Id.ToString(),
                        Title = x.Product.Name,
                        Count = x.Amount,
                        Cost = x.Cost
                    })
                    .ToList();

                // The request carries the card number, FullSum and the product lines. Sydafen
                // answers with the total, the discount and the bonuses to spend.
                var paymentDiscount = new PaymentDiscount
                {
                    CardNumber = cardNumber,
                    Sum = order.FullSum,
                    Product = products
                };

                // Only the DISCOUNT and BONUS_DISCOUNT card types get a discount. For any other
                // type the order is left unchanged and the handler is freed.
                if (cardInfo.Type != "DISCOUNT" && cardInfo.Type != "BONUS_DISCOUNT")
                {
                    OrderProcessing = false;
                    return;
                }

                // The card type is passed on as the request type, so the two branches differ only
                // in that string.
                var paymentResponse = cardInfo.Type == "DISCOUNT"
                    ? SydafenPlugin.ApiClient.GetPaymentByCard(paymentDiscount, "DISCOUNT")
                    : SydafenPlugin.ApiClient.GetPaymentByCard(paymentDiscount, "BONUS_DISCOUNT");

                // The log shows the absolute discount, which matches the value applied below.
                PluginContext.Log.Info(
                    $"Get result sum from Sydafen. Total sum: {paymentResponse.TotalSum}. Discount is: {Math.Abs(paymentResponse.DiscountSum)}, Бонусы для списания: {paymentResponse.BonusesToSpent}");

                // Nothing is applied when the order total already matches Sydafen's total, or
                // when Sydafen returns a zero discount.
                if (order.ResultSum == paymentResponse.TotalSum || paymentResponse.DiscountSum == 0)
                {
                    OrderProcessing = false;
                    return;
                }

                PluginContext.Log.Info("There is no discount now. Try to apply it");

                // Stamps the order before the change is submitted, so the entry already holds the
                // time of the plugin's own edit.
                OrderObserver.LastChanges.Remove(order.Id);
                OrderObserver.LastChanges.Add(order.Id, DateTime.Now);

                // Sydafen's DiscountSum is taken as an absolute value, so a negative discount sum
                // is applied as a positive one.
                editSession.AddFlexibleSumDiscount(
                    isRounding ? Math.Round(Math.Abs(paymentResponse.DiscountSum)) : Math.Abs(paymentResponse.DiscountSum),
                    discountType, order);

                // Submits with the plugin credentials. Only at this point do the deletion and the
                // new discount reach the order.
                os.SubmitChanges(SydafenPlugin.Credentials, editSession);

                // Reads the order again so the log shows the ResultSum after the discount.
                order = os.GetOrderById(order.Id);

                PluginContext.Log.Info($"Sum was changed to {order.ResultSum}");

                // The notification quotes the card's loyalty DiscountPercent, not the sum that was
                // applied, and stays on screen for 15 seconds.
                os.AddNotificationMessage(
                    $"На заказ {order.Number} назначена скидка в размере {cardInfo.Loyalty.DiscountPercent}%",
                    "Sydafen Plugin",
                    TimeSpan.FromSeconds(15));

                // For an order that only has a guest card, and did not come from Sydafen, the
                // update is not sent back.
                if (FxOrdersFromApi.FirstOrDefault(i => i.Id == order.Id.ToString()) == null)
                {
                    OrderProcessing = false;
                    return;
                }

                // Reads the order once more, now through PluginContext.Operations, so the Sydafen
                // order is built from the version that holds the new discount.
                order = PluginContext.Operations.GetOrderById(order.Id);

                // Uses the constructor that takes only the iiko order. SendUpdateByOrder, by
                // contrast, merges the iiko order with the stored Sydafen order.
                var newFxOrder = new SydafenOrder(order);
                newFxOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newFxOrder);

                // With a null reply, the local store and the snapshot keep their old entries.
                if (newFxOrder != null)
                {
                    SydafenDbOrders.AddOrUpdate(newFxOrder);
                    // Remove relies on SydafenOrder equality to find the old entry. Add then
                    // replaces it with the server reply.
                    FxOrdersFromApi.Remove(newFxOrder);
                    FxOrdersFromApi.Add(newFxOrder);
                }

                OrderProcessing = false;
            }

            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings"))
            {
                // Runs when an ArgumentOutOfRangeException says the sum does not fit the currency
                // settings. The whole method then runs again with isRounding true, so the discount
                // is rounded to whole units: a discount of 123.45 becomes 123. The flag is cleared
                // first so the new call's ProcessIsFree wait does not wait on its own flag.
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error added discount.", ex);

                OrderProcessing = false;
                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber, true);
            }

            catch (EntityAlreadyInUseException)
            {
                // The order is locked by another operation. After a one-second pause the method is
                // called again with isRounding false. Each retry is a new recursive call and no
                // retry count is kept, so it repeats for as long as the exception recurs.
                PluginContext.Log.Error($"EntityAlreadyInUseException. Error added discount to order {order.Number} ({order.Id}).. Try again...");
                Thread.Sleep(1000);
                OrderProcessing = false;
                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber, false);
            }

            catch (EntityModifiedException)
            {
                // The same wait-and-retry as for a locked order, here for an order that was
                // changed elsewhere after it was read.
                PluginContext.Log.Error($"EntityModifiedException. Error added discount to order {order.Number} ({order.Id}).. Try again...");
                Thread.Sleep(1000);
                OrderProcessing = false;
                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber, false);
            }

            catch (Exception exception)
            {
                // Any other failure frees the handler, logs the exception and shows the operator
                // message with the likely cause. No retry is made.
                OrderProcessing = false;
                PluginContext.Log.Error($"Error added discount to order {order.Number} ({order.Id}).", exception);
                PluginContext.Operations.AddErrorMessage(
                    $"Не удалось проверить и добавить скидку в заказ {order.Number} с гостем Sydafen.\n" + _possibleReasonText,
                    "Sydafen Plugin");
            }
        }

        /// <summary>
        /// Метод для проставления актуальной скидки в заказе. 
        /// Необходим для исправления потенциально неверно проставленной скидки через плагин Sydafen
        /// из-за расхождений в компаратерах гостя и id блюд.
        /// </summary>
        /// <param name="orderEntity">Заказ, в котором необходимо обновить скидку.</param>
        /// <param name="operationService">Необходим для работы с операциями.</param>
        /// <param name="isRounding">true, если необходимо округление.</param>
        private static void UpdateDiscount(IOrder orderEntity, IOperationService operationService, bool isRounding = false)
        {
            // Replaces the flexible discount on an order that came from Sydafen with one
            // recomputed from the DiscountPercent stored in its external data. It then reports the
            // applied sum through SendUpdateByOrder. It returns without change when the order is
            // not in FxOrdersFromApi, has no card data, or has no flexible discount yet.
            OrderExternalData orderExternalData = null;
            SydafenOrder fxOrder = null;
            IAppliedDiscountItem orderLinkedDiscount = null;
            decimal newDiscountSum = default;

            try
            {
                // The Sydafen entry is matched by the iiko order id in text form.
                fxOrder = FxOrdersFromApi.FirstOrDefault(fx => fx.Id == orderEntity.Id.ToString());

                if (fxOrder == null)
                    return;

                var externalData = orderEntity.TryGetOrderExternalDataByKey("Sydafen card_number");

                if (string.IsNullOrEmpty(externalData))
                    return;

                orderExternalData = OrderExternalData.JsonDeserializer(externalData);

                if (orderExternalData == null)
                    return;

                var fxOrderItems = new List<Item>(fxOrder.Items);

                // The flexible discount is found among AppliedDiscounts by the FlexibleDiscountId
                // setting. Without it there is nothing to replace.
                orderLinkedDiscount = orderEntity.AppliedDiscounts.FirstOrDefault(x =>
                    x.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId);

                if (orderLinkedDiscount == null)
                    return;

                var discItem = orderLinkedDiscount.DiscountSumByOrderItemId.FirstOrDefault(x => x.Value > 0);
                var orderItem = orderEntity.Items.OfType<IOrderProductItem>()
                    .FirstOrDefault(i => !i.Deleted && i.Id == discItem.Key);

                decimal discountPercent = Math.Round((discItem.Value * 100) / (orderItem.ResultSum + discItem.Value));


                // A zero percent in the stored data means there is no discount to recompute, so
                // the order keeps its current discount.
                if (orderExternalData is null || orderExternalData.DiscountPercent == default)
                    return;

                // Stamps the order before the discount is replaced, as the other edit paths do.
                OrderObserver.LastChanges.Remove(orderEntity.Id);
                OrderObserver.LastChanges.Add(orderEntity.Id, DateTime.Now);

                var editSession = operationService.CreateEditSession();

                // The deletion is queued against a freshly read order. The recomputed discount is
                // added in the same session.
                editSession.DeleteDiscount(orderLinkedDiscount.Discount,
                    operationService.GetOrderById(orderEntity.Id));

                // FullSum is the sum before discounts, so the percent applies to the undiscounted
                // total.
                orderEntity = operationService.GetOrderById(orderEntity.Id);

                // Example: DiscountPercent 10 and FullSum 1234.56 give 123.456. That becomes
                // 123.46 with two decimals, or 123 when rounding is requested after a
                // currency-settings error.
                if (isRounding)
                    newDiscountSum = Math.Round(orderExternalData.DiscountPercent / 100 * orderEntity.FullSum);
                else
                    newDiscountSum = Math.Round(orderExternalData.DiscountPercent / 100 * orderEntity.FullSum, 2);

                // The new discount reuses the type of the discount that was deleted.
                editSession.AddFlexibleSumDiscount(
                    newDiscountSum,
                    orderLinkedDiscount.Discount.DiscountType,
                    operationService.GetOrderById(orderEntity.Id));

                // The new discount is read back from iiko and sent to Sydafen, because iiko may
                // round or split the requested sum.
                operationService.SubmitChanges(SydafenPlugin.Credentials, editSession);

                // Finds the flexible discount on the submitted order. Its DiscountSum is what the
                // order now carries.
                var appliedDiscount = operationService.GetOrderById(orderEntity.Id).AppliedDiscounts
                    .FirstOrDefault(d => d.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId);

                decimal newDiscount = appliedDiscount.DiscountSum;

                // The Sydafen copy takes the applied sum before the merged update is built from
                // it.
                fxOrder.DiscountSum = newDiscount;

                // SendUpdateByOrder waits on ProcessIsFree and skips the send when the rebuilt
                // order equals the stored one.
                SendUpdateByOrder(operationService.GetOrderById(orderEntity.Id), fxOrder);
            }

            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings"))
            {
                // Runs the whole method again with rounding to whole units. Only this exception is
                // caught here. Other exceptions leave the method and reach the caller's handlers.
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error update discount.", ex);

                UpdateDiscount(orderEntity, operationService, true);
            }
        }

        /// <summary>
        /// Метод для отправки обновленных заказов в Sydafen из iiko,
        /// Необходим при перезапуске системы и возможно изменеии в заказе.
        /// </summary>
        public static void SendOldOrders()
        {
            // Reports final states to Sydafen for the orders kept in the local store. Each stored
            // order with a GUID id is checked against the snapshot and against iiko. It is dropped
            // when Sydafen no longer lists it, and reported as canceled when iiko no longer has
            // it. It is reported as finished or canceled when its table or delivery order is
            // closed. Orders still open in iiko stay in the store untouched.
            try
            {
                // Gives up with an operator message when the handler stays busy for about 5.5
                // seconds.
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Не удалось проверить и отправить информацию по заказам в Sydafen.\n" + _possibleReasonText,
                        "Sydafen Plugin");
                    return;
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start SendOldOrders");

                OrderProcessing = true;

                List<SydafenOrder> waitingUpdateOrders = new List<SydafenOrder>();

                // A null result from the store is read as an empty list.
                List<SydafenOrder> ordersFromDb = SydafenDbOrders.GetAll() ?? new List<SydafenOrder>();

                foreach (var fxOrderFromDb in ordersFromDb)
                {
                    // Entries whose id is not a GUID are skipped and stay in the store.
                    if (!Guid.TryParse(fxOrderFromDb?.Id, out Guid orderId))
                        continue;

                    var orderEntity = PluginContext.Operations.TryGetOrderById(orderId);

                    // An order missing from the current API snapshot is dropped from the store,
                    // and no update is sent for it.
                    if (FxOrdersFromApi.FirstOrDefault(fxOrder => fxOrder?.Id == fxOrderFromDb.Id) == null)
                    {
                        SydafenDbOrders.Remove(fxOrderFromDb);
                        continue;
                    }

                    // The iiko order no longer exists, so Sydafen is told the order was canceled
                    // and not paid.
                    if (orderEntity == null)
                    {
                        waitingUpdateOrders.Add(new SydafenOrder(fxOrderFromDb)
                        {
                            Status = SydafenOrderStatus.Canceled.DisplayName(),
                            PaymentType = SydafenPaymentType.NoPay.DisplayName(),
                            PayStatus = SydafenPaymentStatus.NotPaid.DisplayName()
                        });
                        continue;
                    }

                    // A table order that has left the New and Bill states is closed. Deleted
                    // becomes canceled and not paid. Any other status becomes finished, paid
                    // afterwards by the client.
                    if (orderEntity.OrderType.OrderServiceType == OrderServiceTypes.Common
                        && orderEntity.Status != OrderStatus.New
                        && orderEntity.Status != OrderStatus.Bill)
                    {
                        waitingUpdateOrders.Add(new SydafenOrder(fxOrderFromDb)
                        {
                            Status = orderEntity.Status == OrderStatus.Deleted
                                ? SydafenOrderStatus.Canceled.DisplayName()
                                : SydafenOrderStatus.Finished.DisplayName(),
                            PaymentType = orderEntity.Status == OrderStatus.Deleted
                                ? SydafenPaymentType.NoPay.DisplayName()
                                : SydafenPaymentType.AfterPay.DisplayName(),
                            PayStatus = orderEntity.Status == OrderStatus.Deleted
                                ? SydafenPaymentStatus.NotPaid.DisplayName()
                                : SydafenPaymentStatus.PaidByClient.DisplayName()
                        });
                        continue;
                    }

                    // A delivery that is Denied becomes canceled. One that is Closed becomes
                    // finished, keeps the stored payment type (or AfterPay when that is null) and
                    // is marked paid by the client. Other delivery states send nothing.
                    if (orderEntity is IDeliveryOrder delivery
                        && (delivery.DeliveryStatus == DeliveryStatus.Denied
                            || delivery.DeliveryStatus == DeliveryStatus.Closed))
                    {
                        waitingUpdateOrders.Add(new SydafenOrder(fxOrderFromDb)
                        {
                            Status = delivery.DeliveryStatus == DeliveryStatus.Denied
                                ? SydafenOrderStatus.Canceled.DisplayName()
                                : SydafenOrderStatus.Finished.DisplayName(),
                            PaymentType = delivery.DeliveryStatus == DeliveryStatus.Denied
                                ? SydafenPaymentType.NoPay.DisplayName()
                                : fxOrderFromDb.PaymentType ?? SydafenPaymentType.AfterPay.DisplayName(),
                            PayStatus = delivery.DeliveryStatus == DeliveryStatus.Denied
                                ? SydafenPaymentStatus.NotPaid.DisplayName()
                                : SydafenPaymentStatus.PaidByClient.DisplayName()
                        });
                    }
                }

                // Each update is removed from the store after it is sent, whatever the reply, so
                // it is not sent again on the next run.
                foreach (var order in waitingUpdateOrders)
                {
                    SydafenPlugin.ApiClient.SendUpdateByOrder(order);
                    SydafenDbOrders.Remove(order);
                }

                OrderProcessing = false;

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop SendOldOrders");
            }
            catch (Exception exception)
            {
                // On error the handler is freed. Entries already removed from the store stay
                // removed, and the rest are tried on the next run.
                OrderProcessing = false;
                PluginContext.Log.Error("Error send old orders.", exception);
            }
        }

        /// <summary>
        /// Отправка обновления о заказе в Sydafen.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="fxOrder">Заказ из Sydafen.</param>
        public static void SendUpdateByOrder(IOrder order, SydafenOrder fxOrder)
        {
            // Sends the iiko state of an order, merged with its Sydafen counterpart. It waits on
            // ProcessIsFree, marks the handler busy, and skips the send when the merged order
            // equals the snapshot entry. A non-null reply is written to the local store and
            // replaces the snapshot entry.
            try
            {
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Не удалось отправить обновления по заказу {order.Number} в Sydafen.\n" + _possibleReasonText,
                        "Sydafen Plugin");
                    return;
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start SendUpdateByOrder");

                OrderProcessing = true;

                // The snapshot entry is matched by Id or by IdServer. An order whose iiko id has
                // not been recorded on Sydafen is therefore still found by its server id.
                var orderFromApi = FxOrdersFromApi.FirstOrDefault(o => o?.Id == fxOrder?.Id || o.IdServer == fxOrder?.IdServer);

                // SydafenOrder.Equals decides equality, so an unchanged order costs no request.
                if (orderFromApi != null && orderFromApi.Equals(new SydafenOrder(order, fxOrder)))
                {
                    OrderProcessing = false;
                    return;
                }

                if (Settings.Default.FullLog)
                {
                    // With full logging, both orders are written as JSON. The logged result
                    // compares the stored entry with the fxOrder argument, not with the merged
                    // order.
                    var currentFxOrderString = orderFromApi == null ? "Order not found" : JsonConvert.SerializeObject(orderFromApi);
                    var fxOrderString = JsonConvert.SerializeObject(fxOrder);

                    PluginContext.Log.Info(
                        $"\nCurrent fxOrder:{currentFxOrderString}" +
                        $"\nFxOrder:{fxOrderString}" +
                        $"\nResult:{(orderFromApi != null && orderFromApi.Equals(fxOrder))}");
                }

                // The update is built from the iiko order together with the Sydafen order, so
                // fields that only Sydafen has are carried over.
                var newFxOrder = new SydafenOrder(order, fxOrder);
                // The server reply, not the order that was sent, becomes the new local copy.
                newFxOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newFxOrder);

                if (newFxOrder != null)
                {
                    SydafenDbOrders.AddOrUpdate(newFxOrder);
                    // The matched entry is removed by reference before the reply is added.
                    FxOrdersFromApi.Remove(orderFromApi);
                    FxOrdersFromApi.Add(newFxOrder);
                }

                OrderProcessing = false;

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop SendUpdateByOrder");
            }
            catch (Exception exception)
            {
                // Frees the handler and logs the order number and id. The caller gets no error.
                OrderProcessing = false;
                PluginContext.Log.Error($"Error send update for order {order.Number} (id: {order.Id}).", exception);
            }
        }

        /// <summary>
        /// Создает новые заказы, полученные из Sydafen.
        /// </summary>
        public static void CreateNewOrders()
        {
            // Creates iiko orders for Sydafen orders that have no iiko id yet, then records linked
            // orders in the local store. An order counts as unlinked when its Id is null or not a
            // GUID.
            try
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start CreateNewOrders");

                // The queued orders are read once, before the API call, and serve only to exclude
                // server ids below.
                var waitingLinkOrders = new List<SydafenOrder>(SydafenDbOrders.GetWaitingUpdateOrders());

                // This is a new API request, so it can differ from the FxOrdersFromApi snapshot.
                // Orders already created in iiko and queued for sending are not created again.
                var fxOrders = new List<SydafenOrder>(
                    SydafenPlugin.ApiClient.GetFxOrders()
                    .Where(i => (i.Id == null || !Guid.TryParse(i.Id, out _))
                        && waitingLinkOrders.All(w => w.IdServer != i.IdServer))
                    .ToList());

                // Collects open (New or Bill) iiko orders that carry Sydafen card data but have no
                // linked Sydafen order. In this method they are used for the logged count.
                var guestsOrders = new List<IOrder>(
                    PluginContext.Operations.GetOrders(false, false)
                    .Where(o =>
                    {
                        if (!string.IsNullOrEmpty(o.TryGetOrderExternalDataByKey("Sydafen card_number"))
                            && (o.Status == OrderStatus.Bill || o.Status == OrderStatus.New)
                            && FxOrdersFromApi.FirstOrDefault(fxO => Guid.TryParse(fxO?.Id, out Guid guid) && guid == o.Id) == null)
                        {
                            return true;
                        }
                        return false;
                    })
                    .ToList());

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info($"New fx orders count: {fxOrders.Count}");

                // Each new order gets an empty ExternalData list when it has none, so later code
                // can add entries to it. CreateOrder returns null on failure, and the loop goes on
                // with the next order.
                foreach (var fxOrder in fxOrders)
                {
                    fxOrder.ExternalData ??= new List<ExternalData>();
                    CreateOrder(fxOrder);
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info(
                        $"New iiko orders count with Sydafen guest: {guestsOrders?.Count}");

                // CreateOrder has just added its server replies to FxOrdersFromApi. Orders created
                // in this run are therefore stored here, together with any other linked order the
                // store does not hold yet.
                foreach (var fxOrder in FxOrdersFromApi.Where(i => i.Id != null && Guid.TryParse(i.Id, out _) && !SydafenDbOrders.Contains(i)))
                    SydafenDbOrders.AddOrUpdate(fxOrder);

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop CreateNewOrders");
            }
            catch (Exception exception)
            {
                // An error ends the run for the remaining orders and is only logged.
                PluginContext.Log.Error("Error create new orders.", exception);
            }
        }

        /// <summary>
        /// Создает заказ доставки в iiko.
        /// </summary>
        /// <param name="fxOrder">Заказ в Sydafen.</param>
        /// <returns>Iiko или null при ошибке.</returns>
        public static IOrder CreateOrder(SydafenOrder fxOrder)
        {
            // Builds one iiko order from a Sydafen order. Every item with a GUID product id must
            // match an active product, otherwise nothing is created. The order becomes a delivery
            // when the Sydafen address has text, and a table order otherwise. The new iiko order
            // is then sent to Sydafen so the two are linked. Any failure, including a failed send
            // after the iiko order exists, is logged and returns null.
            try
            {
                var editSession = PluginContext.Operations.CreateEditSession();

                var currentProducts = PluginContext.Operations.GetActiveProducts();
                var products = new List<IProduct>();

                var missingProductsId = new List<Guid>();

                // Items whose product id is not a GUID are skipped here and in AddProductsToOrder,
                // so they never reach the iiko order.
                foreach (var fxItem in (fxOrder.Items ?? new List<Item>()).Where(p => Guid.TryParse(p.ProductId, out _)))
                {
                    if (!Guid.TryParse(fxItem.ProductId, out Guid productId))
                        throw new Exception($"Unknow type product (failed parse to GUID) in Sydafen order with id {fxOrder.IdServer}. Info about product:\n" +
                            $"{JsonConvert.SerializeObject(fxItem, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented })}");

                    IProduct product = currentProducts.FirstOrDefault(p => p.Id == productId);

                    if (product == null)
                        missingProductsId.Add(productId);
                    else
                        products.Add(product);
                }

                // A single unknown product blocks the whole order. With three items and one
                // unknown id, the error reads "1 products not found".
                if (missingProductsId.Count > 0)
                    throw new Exception(
                        $"{missingProductsId.Count} products not found for Sydafen order with id {fxOrder.IdServer}. Order not created.");


                // Also blocks the order when no item had a GUID product id, for example an order
                // with no items at all.
                if (products.Count == 0)
                    throw new Exception(string.Format(
                        "Products for Sydafen order with id {0} not found. Order not created.", fxOrder.IdServer));

                // Only an address with text makes a delivery. A null address or an empty Address
                // string gives a table order.
                bool isNotDeliveryOrder = fxOrder.FxAddress == null || string.IsNullOrEmpty(fxOrder.FxAddress.Address);

                // A null from either creator becomes an exception, which the catch below turns
                // into a logged null result.
                var order = !isNotDeliveryOrder
                    ? CreateDeliveryOrder(editSession, ref products, ref fxOrder, false)
                        ?? throw new Exception("Failed create delivery order.")
                    : CreateCommonOrder(editSession, ref products, ref fxOrder, false)
                        ?? throw new Exception("Failed create common order.");

                // The merged order carries the new iiko id, which is how Sydafen learns the link.
                var newFxOrder = new SydafenOrder(order, fxOrder);

                PluginContext.Log.Info($"{(isNotDeliveryOrder ? "Common" : "Delivery")} order {order.Number} (id: {order.Id}) created.");

                var sentFxOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newFxOrder);

                if (sentFxOrder == null)
                {
                    // The link is queued so that a later check sends it again.
                    SydafenDbOrders.AddOrUpdateWaitingUpdateOrder(newFxOrder);
                    throw new Exception("Error sending order to Sydafen.");
                }

                // Any snapshot entry with the same server id is replaced by the reply.
                FxOrdersFromApi.RemoveAll(o => o.IdServer == sentFxOrder.IdServer);
                FxOrdersFromApi.Add(sentFxOrder);

                return order;
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error("Error create order.", exception);
                return null;
            }
        }

        /// <summary>
        /// Создает заказ на стол.
        /// </summary>
        /// <param name="editSession">Необходим для взаимодействия с session.</param>
        /// <param name="products">Список продуктов и продуктов-компаунд заказа.</param>
        /// <param name="fxOrder">Заказ из Sydafen.</param>
        /// <returns></returns>
        public static IOrder CreateCommonOrder(
            IEditSession editSession, ref List<IProduct> products, ref SydafenOrder fxOrder, bool isRounding = false)
        {

            // Declared outside the try so the general catch can return the order when it was
            // already submitted before a later step failed. Before that point it is null.
            IOrder orderStubAdded = null;

            try
            {
                // Both the customer name and phone are required. If either is missing, creation
                // stops with an operator message and a null result.
                if (string.IsNullOrEmpty(fxOrder.Customer.Name))
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Заказ Sydafen {fxOrder.IdServer} не будет создан, так как не указано имя клиента.",
                        "Sydafen Plugin");
                    return null;
                }
                if (string.IsNullOrEmpty(fxOrder.Customer.Phone))
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Заказ Sydafen {fxOrder.IdServer} не будет создан, так как не указан номер телефона клиента.",
                        "Sydafen Plugin");
                    return null;
                }

                string tableId = fxOrder.TableId;

                var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();

                // Only sections served by the host terminal group are searched for the table.
                var sections = PluginContext.Operations.GetRestaurantSections()
                    .Where(x => x.TerminalsGroup.Id == terminalsGroup.Id)
                    .ToList();

                ITable targetTable = null;

                // A table matches when it is active and its number, as text, equals the Sydafen
                // table id. break leaves only the inner loop, so when several sections have a
                // matching table, the last section searched wins.
                foreach (var section in sections)
                {
                    foreach (var table in section.Tables)
                    {
                        if (table.IsActive && table.Number.ToString() == fxOrder.TableId)
                        {
                            targetTable = table;
                            break;
                        }
                    }
                }

                // With no match, for example an empty table id, the terminal group's default table
                // is used.
                targetTable ??= terminalsGroup.DefaultTable;

                IUser user = PluginContext.Operations.GetCurrentUser();

                var tables = new List<ITable> { targetTable };
                // The order is created for the current user on the chosen table. It exists only in
                // the edit session until SubmitChanges.
                INewOrderStub newOrderStub = editSession.CreateOrder(tables, user);

                // Uses the order type marked as default for the Common service type.
                editSession.SetOrderType(
                    PluginContext.Operations.GetOrderTypes().FirstOrDefault(o =>
                        o.OrderServiceType == OrderServiceTypes.Common && o.IsDefaultForServiceType), newOrderStub);

                // The guest name joins the customer name with the table id. Table id 5 gives the
                // name followed by " (Стол №5)".
                INewOrderGuestItemStub orderGuestItemStub = editSession.AddOrderGuest(
                    $"{fxOrder.Customer.Name} (Стол №{tableId})",
                    newOrderStub);

                var orderProducts = new List<INewOrderProductItemStub>();

                // Card data is fetched only when the Sydafen customer has an id. Without a card
                // the order gets no "Sydafen card_number" data.
                SydafenCardInfo cardInfo = fxOrder.Customer?.Id != null
                    ? SydafenPlugin.ApiClient.GetUserCards(fxOrder.Customer.Phone)
                    : null;

                // The card data is stored with isFxOrder true. That flag later sends
                // AddDiscountBeforeBillOrder down the UpdateDiscount path for this order.
                if (cardInfo != null)
                {
                    var externalCardInfo = JsonConvert.SerializeObject(new OrderExternalData(
                        idServer: fxOrder?.IdServer,
                        number: cardInfo?.Number,
                        discountPercent: (decimal)cardInfo.Loyalty.DiscountPercent,
                        isFxOrder: true));

                    editSession.AddOrderExternalData("Sydafen card_number", externalCardInfo, false, newOrderStub);
                }

                // SydafenClientHelper looks up or creates the client from the order and the card,
                // which may be null here.
                var client = SydafenClientHelper.GetClientForFxOrder(in fxOrder, in cardInfo);

                if (client == null)
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Заказ от Sydafen не будет создан. Не удалось найти\\создать клиента в iiko.",
                        "Sydafen Plugin");
                    return null;
                }

                // AddProductsToOrder reports its own error. Here a false result stops creation
                // before anything is submitted.
                if (!AddProductsToOrder(ref fxOrder, ref products, editSession, newOrderStub, orderGuestItemStub, isRounding))
                {
                    throw new Exception("Error added products to new common order from Sydafen.");
                }

                // Submitting creates the order. Get turns the stub into the created order so its
                // id and number can be read.
                var orderStub = PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);

                orderStubAdded = orderStub.Get(newOrderStub);

                OrderObserver.LastChanges.Remove(orderStubAdded.Id);
                OrderObserver.LastChanges.Add(orderStubAdded.Id, DateTime.Now);

                // Discount and payment are each applied in their own session (the null argument),
                // after the order exists. Each step reads the order afresh.
                TryAddDiscount(ref fxOrder,
                    PluginContext.Operations.GetOrderById(orderStubAdded.Id),
                    null, isRounding);

                TryAddPayment(ref fxOrder,
                    PluginContext.Operations.GetOrderById(orderStubAdded.Id),
                    null, isRounding);

                // The client is attached after the discount and payment are in place.
                PluginContext.Operations.AddClientToOrder(SydafenPlugin.Credentials, orderStubAdded, client);

                PluginContext.Operations.AddNotificationMessage($"Создан новый заказ на стол от Sydafen. Номер заказа {orderStubAdded.Number}", "Sydafen Plugin");

                // Returns the order read again, so the caller sees the discount and payments.
                return PluginContext.Operations.GetOrderById(orderStubAdded.Id);
            }

            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings"))
            {
                // Starts creation again with a new edit session and isRounding true. Item prices,
                // discount and payment are then rounded to whole units.
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", ex);

                return CreateCommonOrder(
                    PluginContext.Operations.CreateEditSession(), ref products, ref fxOrder, true);
            }

            catch (Exception exception)
            {
                // Logs and shows the error. The returned order is null unless submission had
                // already succeeded, in which case the caller gets the partly prepared order.
                PluginContext.Log.Error($"Error create common order (idServer: {fxOrder.IdServer}).", exception);

                PluginContext.Operations.AddErrorMessage(
                    $"Не удалось создать заказ в зале от Sydafen!\n" +
                    $"{exception.Message}", "Sydafen Plugin");
                return orderStubAdded;
            }
        }

        /// <summary>
        /// Создает заказ доставки.
        /// </summary>
        /// <param name="editSession">Необходим для взаимодействия с session.</param>
        /// <param name="products">Список продуктов и продуктов-компаунд заказа.</param>
        /// <param name="fxOrder">Заказ из Sydafen.</param>
        /// <returns></returns>
        public static IOrder CreateDeliveryOrder(
            IEditSession editSession, ref List<IProduct> products, ref SydafenOrder fxOrder, bool isRounding = false)
        {
            // Declared outside the try so the general catch can return an order that was already
            // submitted.
            IOrder createdOrder = null;

            try
            {
                // As for table orders, both the customer name and phone are required before
                // anything is built.
                if (string.IsNullOrEmpty(fxOrder.Customer.Name))
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Доставка Sydafen {fxOrder.IdServer} не будет создана, так как не указано имя клиента.",
                        "Sydafen Plugin");
                    return null;
                }
                if (string.IsNullOrEmpty(fxOrder.Customer.Phone))
                {
                    PluginContext.Operations.AddErrorMessage(
                        $"Доставка Sydafen {fxOrder.IdServer} не будет создана, так как не указан номер телефона клиента.",
                        "Sydafen Plugin");
                    return null;
                }

                var operator1 = PluginContext.Operations.GetCurrentUser();

                var orderTypes = PluginContext.Operations.GetOrderTypes();
                // Picks the active order type that is the default for delivery by the client.
                var orderType = orderTypes.FirstOrDefault(t => t.IsActive
                    && t.IsDefaultForServiceType
                    && t.OrderServiceType == OrderServiceTypes.DeliveryByClient);

                var time = DateTime.Now;

                // The expected time comes from the self-service delivery duration in the delivery
                // settings, or 15 minutes when it is missing. An order created at 12:00 gets
                // 12:15.
                var frontSettings = PluginContext.Operations.SymeVoDeliverySettings();
                double frontSettingsValue = frontSettings?.SelfServiceDeliveryDuration?.TotalMinutes ?? 15;

                var guestTime = frontSettingsValue;
                var deliveryTime = time.AddMinutes(guestTime);

                // Unlike table orders, a delivery needs a card found by the customer's phone.
                // Without one, no order is created.
                SydafenCardInfo cardInfo = SydafenPlugin.ApiClient.GetUserCards(fxOrder.Customer.Phone);

                if (cardInfo == null)
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Не найден, либо не указан гость в заказе от Sydafen. Доставка не будет создана.",
                        "Sydafen Plugin");

                    PluginContext.Log.Error(
                        $"Customer not set in Sydafen order (id: {fxOrder.IdServer}). Delivery order will not be created.");
                    return null;
                }

                var client = SydafenClientHelper.GetClientForFxOrder(in fxOrder, in cardInfo);

                if (client == null)
                {
                    PluginContext.Operations.AddErrorMessage(
                        "Не удалось добавить гостя в заказ от Sydafen. Доставка не будет создана.",
                        "Sydafen Plugin");

                    PluginContext.Log.Error(
                        $"Failed added client to iiko order by Sydafen order (id: {fxOrder.IdServer}). Delivery order will not be created.");
                    return null;
                }

                // The full address text is kept for AdditionalInfo below.
                string comment = fxOrder.FxAddress != null && !string.IsNullOrEmpty(fxOrder.FxAddress.Address)
                    ? fxOrder.FxAddress.Address
                    : null;

                // The address uses the first street found for this fixed search text. The real
                // Sydafen address goes into AdditionalInfo, and House and Flat default to "1"
                // when empty.
                var street = PluginContext.Operations.SearchStreets("----------").First();

                var address = new AddressDto
                {
                    StreetId = street.Id,
                    House = string.IsNullOrEmpty(fxOrder.FxAddress.House) ? "1" : fxOrder.FxAddress.House,
                    Building = null,
                    Doorphone = null,
                    Entrance = null,
                    Flat = string.IsNullOrEmpty(fxOrder.FxAddress.Flat) ? "1" : fxOrder.FxAddress.Flat,
                    Floor = null,
                    AdditionalInfo = !string.IsNullOrEmpty(comment) ? comment : string.Empty
                };

                // The delivery gets the current time, the customer's phone, the prepared address,
                // the expected time, the delivery type, the client and the current user as
                // operator.
                var order = editSession.CreateDeliveryOrder(null,
                    time,
                    fxOrder.Customer.Phone,
                    address,
                    deliveryTime,
                    orderType,
                    client,
                    operator1);

                // The guest is named after the customer, or "Гость Sydafen" when the customer is
                // missing.
                var orderGuestItemStub = editSession.AddOrderGuest(
                    $"{fxOrder.Customer?.Name ?? "Гость Sydafen"}", order);

                if (!AddProductsToOrder(ref fxOrder, ref products, editSession, order, orderGuestItemStub, isRounding))
                {
                    throw new Exception("Error added products to new delivery order from Sydafen.");
                }

                // Card data for a delivery is always marked as a Sydafen order. cardInfo is known
                // to be non-null at this point.
                var fxExternalData = JsonConvert.SerializeObject(new OrderExternalData(
                         idServer: fxOrder?.IdServer,
                         number: cardInfo?.Number,
                         discountPercent: (decimal)cardInfo.Loyalty.DiscountPercent,
                         isFxOrder: true));

                // The external data is added before submitting, so the order is created with it.
                editSession.AddOrderExternalData("Sydafen card_number", fxExternalData, false, order);
                // Submits and resolves the delivery stub to the created order in one step.
                createdOrder = PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession).Get(order);

                OrderObserver.LastChanges.Remove(createdOrder.Id);
                OrderObserver.LastChanges.Add(createdOrder.Id, DateTime.Now);

                // Discount and payment use their own sessions, as they do for table orders.
                TryAddDiscount(ref fxOrder,
                    PluginContext.Operations.GetOrderById(createdOrder.Id),
                    null, isRounding);

                TryAddPayment(ref fxOrder,
                    PluginContext.Operations.GetOrderById(createdOrder.Id),
                    null, isRounding);

                PluginContext.Operations.AddNotificationMessage($"Создан новый заказ доставки от Sydafen. Номер заказа {createdOrder.Number}", "Sydafen Plugin");

                return createdOrder;
            }


            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings"))
            {
                // Restarts delivery creation with a new session and rounding to whole units.
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", ex);

                return CreateDeliveryOrder(
                    PluginContext.Operations.CreateEditSession(), ref products, ref fxOrder, true);
            }

            catch (Exception exception)
            {
                // Returns null unless the order was already submitted.
                PluginContext.Log.Error($"Error create delivery order (idServer: {fxOrder.IdServer}).", exception);
                PluginContext.Operations.AddErrorMessage($"Не удалось создать доставку от Sydafen!\n{exception.Message}", "Sydafen Plugin");
                return createdOrder;
            }
        }

        /// <summary>
        /// Метод для добавления продуктов в заказ по продуктам api Sydafen.
        /// </summary>
        /// <param name="fxOrder">Заказ из Sydafen.</param>
        /// <param name="products">Список продуктов и продуктов-компаунд заказа.</param>
        /// <param name="editSession">Необходим для взаимодействия с session.</param>
        /// <param name="newOrderStub">Добавленный в новую session заказ.</param>
        /// <param name="orderGuestItemStub">Добавленный в новую session гость заказа.</param>
        /// <returns></returns>
        public static bool AddProductsToOrder(
            ref SydafenOrder fxOrder,
            ref List<IProduct> products,
            IEditSession editSession,
            INewOrderStub newOrderStub,
            INewOrderGuestItemStub orderGuestItemStub, bool isRounding = false)
        {
            // Adds every Sydafen item with a GUID product id to the order in the edit session.
            // Each product must be in the supplied list and in a menu section of the host terminal
            // group. Plain products are added with their default modifiers, and products with a
            // template become compound items. Any failure logs, shows a message and returns false.
            // Items already queued stay in the session.
            try
            {
                // Menu sections of the host terminal group, used to check that each product is on
                // sale there.
                var menuSections = PluginContext.Operations.GetTerminalsGroupRestaurantSections(
                    PluginContext.Operations.GetHostTerminalsGroup()).ToList();

                var items = fxOrder.Items.Where(p => Guid.TryParse(p.ProductId, out _))?.ToList();


                foreach (var fxItem in items)
                {
                    if (!Guid.TryParse(fxItem.ProductId, out Guid fxItemId))
                        throw new Exception($"Incorect product id in Sydafen order. Product id: {fxItem.Id}. Order in Sydafen: {fxOrder.IdServer} (id: {fxOrder.Id})");

                    // The price category of the host terminal group is read again for each item.
                    var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

                    var product = products.FirstOrDefault(p => p.Id == fxItemId)
                        ?? throw new Exception(string.Format("Product with id {0} not found to list active products. Order not created", fxItemId));

                    // Takes the default size of the product's scale, and passes none when the
                    // product has no scale.
                    var size = product?.Scale?.DefaultSize;

                    var productTemplate = product?.Template;

                    // The product passes when at least one of its menu sections is among the host
                    // group's sections. Otherwise the whole order fails with the product name and
                    // id.
                    if (menuSections.FirstOrDefault(i => product?.TryGetIncludedInMenuSections()
                        .FirstOrDefault(s => s.Id == i.Id) != null)

                        == null)
                    {
                        throw new Exception(string.Format("Product “{0}” ({1}) is excluded from menu", product.Name, product.Id));
                    }

                    // Example: a price of 149.456 is sent as 149.46, or as 149 when rounding is
                    // requested.
                    decimal? price = isRounding ? Math.Round(fxItem?.Price ?? 0) : Math.Round(fxItem?.Price ?? 0, 2);

                    // A zero or negative price is passed as null, so no explicit price is set for
                    // the item.
                    price = price > 0 ? price : null;

                    if (productTemplate == null)
                    {
                        // Added to the order's guest with no course and the product's default
                        // size.
                        var newProductStub = editSession.AddOrderProductItem(
                            fxItem.Amount,
                            product,
                            newOrderStub,
                            orderGuestItemStub,
                            size,
                            OrderItemCourse.NotSet,
                            price);

                        // The ProductItem has no modifiers, so FillOrderItemModifiers fills in
                        // default and minimum amounts itself.
                        FillOrderItemModifiers(
                            new ProductItem(
                                productId: product.Id,
                                sizeId: size?.Id,
                                amount: fxItem.Amount,
                                simpleModifiers: null,
                                groupModifiers: null,
                                comment: null,
                                price: fxItem?.Price),
                            editSession,
                            newOrderStub,
                            newProductStub,
                            priceCategory);
                    }

                    else
                        AddedCompoundItem(product, productTemplate, orderGuestItemStub, newOrderStub, priceCategory, editSession, fxItem, isRounding);
                }

                return true;
            }

            catch (Exception exception)
            {
                PluginContext.Log.Error("Error added products to order.", exception);
                PluginContext.Operations.AddErrorMessage("Не удалось добавить продукты в новый заказ от Sydafen!", "Sydafen Plugin");
                return false;
            }
        }

        /// <summary>
        /// Compares the Sydafen orders queued in the local store with the latest API snapshot and
        /// applies each change to the matching iiko order: item edits, cancellation, discount and
        /// payment. The updated order is then sent back to Sydafen.
        /// </summary>
        public static void CheckUpdatesOrders()
        {
            // An error in any order ends the run, and orders not yet reached stay in the queue.
            try
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start CheckUpdatesOrders.");

                // This one session is passed only to MarkAsCanceled. The other steps create their
                // own.
                var editSession = PluginContext.Operations.CreateEditSession();
                var waitingUpdateOrders = new List<SydafenOrder>(SydafenDbOrders.GetWaitingUpdateOrders());


                if (waitingUpdateOrders.Count == 0)
                {
                    if (Settings.Default.FullLog)
                        PluginContext.Log.Info("Stop CheckUpdatesOrders.");

                    return;
                }

                foreach (var fxOrder in waitingUpdateOrders)
                {
                    // The snapshot entry is matched by server id.
                    var newFxOrder = FxOrdersFromApi.FirstOrDefault(o => o.IdServer == fxOrder.IdServer);

                    // When the snapshot already equals the queued order there is nothing to apply,
                    // so the order leaves the queue.
                    if (newFxOrder != null && newFxOrder.Equals(fxOrder))
                    {
                        SydafenDbOrders.RemoveWaitingUpdateOrder(fxOrder);
                        continue;
                    }

                    // A queued order without a GUID id cannot be tied to an iiko order. It leaves
                    // the queue without any change.
                    if (!Guid.TryParse(fxOrder?.Id, out Guid orderGuid))
                    {
                        SydafenDbOrders.RemoveWaitingUpdateOrder(fxOrder);
                        continue;
                    }

                    // Works on a copy made from the queued order. The helpers below change its
                    // item list.
                    newFxOrder = new SydafenOrder(fxOrder);

                    OrderObserver.LastChanges.Remove(orderGuid);
                    OrderObserver.LastChanges.Add(orderGuid, DateTime.Now);

                    var orderEntity = PluginContext.Operations.TryGetOrderById(Guid.Parse(newFxOrder.Id));

                    // If the iiko order no longer exists, Sydafen is told it is canceled. The
                    // NotFoundOrder entry in external data carries both ids for tracing.
                    if (orderEntity == null)
                    {
                        newFxOrder.Status = SydafenOrderStatus.Canceled.DisplayName();
                        newFxOrder.ExternalData.Add(new ExternalData("NotFoundOrder", $"idServer:{fxOrder.IdServer}\niikoOrderId:{fxOrder.Id}"));

                        newFxOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newFxOrder) ?? newFxOrder;

                        // The order leaves both the snapshot and the queue, whatever the reply
                        // was.
                        FxOrdersFromApi.RemoveAll(i => i.Id == fxOrder.Id);
                        SydafenDbOrders.RemoveWaitingUpdateOrder(fxOrder);
                        continue;
                    }

                    // Items are only synced while the iiko order is New and Sydafen still reports
                    // Created. The order of calls matters. AddNewItems writes the new iiko item
                    // ids into the Sydafen items. RemoveOldItems then drops every iiko item with
                    // no matching Sydafen id. UpdateActualItems finally fixes amounts and prices
                    // on the items that remain.
                    if (orderEntity.Status == OrderStatus.New
                        && fxOrder.Status == SydafenOrderStatus.Created.DisplayName())
                    {
                        AddNewItems(ref newFxOrder);
                        RemoveOldItems(ref newFxOrder);
                        UpdateActualItems(newFxOrder);
                    }

                    // MarkAsCanceled applies a cancellation from Sydafen and also removes the
                    // order from the snapshot and the queue. No update is sent back.
                    if (fxOrder.Status == SydafenOrderStatus.Canceled.DisplayName())
                    {
                        MarkAsCanceled(orderEntity, editSession, fxOrder);
                        continue;
                    }

                    // Discount and payment are applied only while the iiko order is New.
                    AddPaymentToOrder(ref newFxOrder);

                    // Unlike the not-found branch above, a null reply here is not replaced with a
                    // fallback. The order then stays queued for the next check.
                    newFxOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newFxOrder);

                    if (newFxOrder == null)
                        continue;

                    // The snapshot entry with the same iiko id is replaced by the reply. Only
                    // after that does the order leave the queue.
                    FxOrdersFromApi.RemoveAll(i => i.Id == newFxOrder.Id);
                    FxOrdersFromApi.Add(newFxOrder);

                    SydafenDbOrders.RemoveWaitingUpdateOrder(fxOrder);

                    PluginContext.Operations.AddWarningMessage($"Заказ {orderEntity.Number} был обновлен.", "Sydafen Plugin");
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop CheckUpdatesOrders.");

            }

            catch (Exception exception)
            {
                // An error ends the loop, and orders not yet reached stay in the queue.
                PluginContext.Log.Error("Error send update order.", exception);
            }
        }

        #region Вспомогательные методы

        private static void MarkAsCanceled(IOrder order, IEditSession editSession, SydafenOrder fxOrder)
        {
            // Applies a cancellation made on Sydafen to the iiko order. A printed bill is
            // cancelled, the first guest is renamed with a cancel mark, and the order leaves the
            // snapshot and the queue. The iiko order itself is not deleted.
            try
            {
                order = PluginContext.Operations.GetOrderById(order.Id);

                if (order.BillTime.HasValue)
                {
                    PluginContext.Operations.CancelBill(SydafenPlugin.Credentials, order);
                }

                // Read again after CancelBill, so the rename works on the current version.
                order = PluginContext.Operations.GetOrderById(order.Id);

                // A retry passes null, so a new session is created here.
                editSession ??= PluginContext.Operations.CreateEditSession();

                // Example: a guest named "Гость Sydafen" becomes "Гость Sydafen(ЗАКАЗ ОТМЕНЕН)",
                // with no space before the mark.
                editSession.RenameOrderGuest(order.Guests.First().Id, order.Guests.First().Name + "(ЗАКАЗ ОТМЕНЕН)", order);
                PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);

                FxOrdersFromApi.RemoveAll(i => i.Id == fxOrder.Id);
                SydafenDbOrders.RemoveWaitingUpdateOrder(fxOrder);

                PluginContext.Log.Warn(
                    $"Order {order.Number} ({order.Number}) with id server {fxOrder.IdServer} was canceled on the Sydafen!");

                PluginContext.Operations.AddWarningMessage(
                    $"ВНИМАНИЕ! Заказ {order.Number} был отменен на стороне Sydafen!", "Sydafen Plugin");
            }

            catch (EntityAlreadyInUseException)
            {
                // Waits a second and retries with a null session so a fresh one is used. No retry
                // count is kept.
                PluginContext.Log.Error("EntityAlreadyInUseException. Error MarkAsCanceled order. Try again...");
                Thread.Sleep(1000);
                MarkAsCanceled(order, null, fxOrder);
            }

            catch (EntityModifiedException)
            {
                PluginContext.Log.Error("EntityModifiedException. Error MarkAsCanceled order. Try again...");
                Thread.Sleep(1000);
                MarkAsCanceled(order, null, fxOrder);
            }
        }

        /// <summary>
        /// Deletes iiko items that have no Sydafen item with the same id. Printed items are
        /// removed with the "Без списания" removal type and no write-off. Items that are only added
        /// are deleted directly. Afterward, Sydafen items without a GUID id are dropped from
        /// fxOrder.Items.
        /// </summary>
        private static void RemoveOldItems(ref SydafenOrder fxOrder)
        {
            try
            {
                var editSession = PluginContext.Operations.CreateEditSession();

                var orderEntity = PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id));

                // Root items include compound items as well as plain product items.
                var orderItems = new List<IOrderRootItem>(orderEntity.Items.Where(i => !i.Deleted).ToList());

                // Sydafen items without a GUID id have no iiko counterpart yet and are left out of
                // the comparison.
                var fxOrderItems = new List<Item>(fxOrder.Items.Where(i => Guid.TryParse(i?.Id, out _)).ToList());

                // Despite the name, true means nothing is queued yet. The first deletion sets it
                // to false, and the submit below runs only in that case.
                var isNeedSubmitDeleteChanges = true;

                foreach (var orderRootItem in orderItems)
                {
                    var fxItem = fxOrderItems.FirstOrDefault(i => Guid.Parse(i.Id) == orderRootItem.Id);

                    if (fxItem == null)
                    {
                        // A printed item (not Added) is removed without write-off, using the
                        // active removal type named "Без списания" with WriteoffType None.
                        if (orderRootItem.Status != OrderItemStatus.Added)
                        {
                            editSession.DeletePrintedOrderItems(
                                "Позиция была удалена из заказа Sydafen.",
                                WriteoffOptions.WithoutWriteoff(
                                    PluginContext.Operations.GetActiveRemovalTypes().FirstOrDefault(i =>
                                        i.WriteoffType == WriteoffType.None && i.Name == "Без списания")),
                                PluginContext.Operations.GetOrderById(orderEntity.Id),
                                new List<IOrderRootItem> { orderRootItem });
                        }

                        else
                            editSession.DeleteOrderItem(
                                PluginContext.Operations.GetOrderById(orderEntity.Id), orderRootItem);


                        isNeedSubmitDeleteChanges = false;
                    }
                }

                if (!isNeedSubmitDeleteChanges)
                    PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);

                fxOrder.Items = new List<Item>(fxOrderItems);
            }

            catch (EntityAlreadyInUseException)
            {
                // Waits a second and starts again with a new session. No retry count is kept.
                PluginContext.Log.Error("EntityAlreadyInUseException. Error Remove items from order. Try again...");
                Thread.Sleep(1000);
                RemoveOldItems(ref fxOrder);
            }

            catch (EntityModifiedException)
            {
                PluginContext.Log.Error("EntityModifiedException. Error Remove items from order. Try again...");
                Thread.Sleep(1000);
                RemoveOldItems(ref fxOrder);
            }
        }

        /// <summary>
        /// For iiko items that are unprinted or only added and still match a Sydafen item, the
        /// item is rebuilt when its amount or price has changed. Compound items are always rebuilt.
        /// The modifiers of the old item are copied to the new one.
        /// </summary>
        private static void UpdateActualItems(SydafenOrder fxOrder)
        {
            // There is no catch here, so errors reach the catch in CheckUpdatesOrders.
            var editSession = PluginContext.Operations.CreateEditSession();

            var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

            var orderEntity = PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id));

            // The first guest receives the rebuilt compound items.
            var guest = orderEntity.Guests.First();

            var orderItems = new List<IOrderProductItem>(orderEntity.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted)
                .ToList());

            var fxOrderItems = new List<Item>(fxOrder.Items.Where(i => Guid.TryParse(i?.Id, out _)).ToList());

            var isNeedSubmitChanges = false;

            // Items that were printed and are no longer just Added are left as they are.
            foreach (var orderProductItem in orderItems.Where(i => !i.PrintTime.HasValue || i.Status == OrderItemStatus.Added))
            {
                var fxItem = fxOrderItems.FirstOrDefault(i => Guid.Parse(i.Id) == orderProductItem.Id);

                if (fxItem == null)
                    continue;


                // A compound item is deleted and rebuilt from its own product, size, amount and
                // component sum, not from the Sydafen values. The deletion is submitted only when
                // the rebuild added a modifier or another item set the flag.
                if (orderProductItem is IOrderCompoundItem compoundItem)
                {
                    editSession.DeleteOrderItem(PluginContext.Operations.GetOrderById(orderEntity.Id), orderProductItem);
                    // The result is combined with the flag, so an earlier change is still
                    // submitted.
                    isNeedSubmitChanges |= UpdateCompoundItem(orderEntity, priceCategory, guest, compoundItem, editSession);
                    continue;
                }

                // The Sydafen price is compared with the item's unit Price.
                if (fxItem.Amount != orderProductItem.Amount || fxItem.Price != orderProductItem.Price)
                {
                    // The item is deleted and added again with the Sydafen amount and price, on
                    // the same guest and with the same size.
                    editSession.DeleteOrderItem(PluginContext.Operations.GetOrderById(orderEntity.Id), orderProductItem);

                    var product = orderProductItem.Product;
                    var size = ((IOrderCookingItem)orderProductItem)?.Size;

                    var newProductStub = editSession.AddOrderProductItem(
                        fxItem.Amount,
                        product,
                        PluginContext.Operations.GetOrderById(orderEntity.Id),
                        orderProductItem.Guest,
                        ((IOrderCookingItem)orderProductItem).Size,
                        OrderItemCourse.NotSet,
                        fxItem?.Price);

                    // Modifiers are copied with the amount cast to int, so 1.5 becomes 1, and with
                    // 0 passed as the price.
                    if (orderProductItem.AssignedModifiers.Any())
                    {
                        foreach (var modifier in orderProductItem.AssignedModifiers)
                        {
                            editSession.AddOrderModifierItem(
                                (int)modifier.Amount,
                                modifier.Product,
                                modifier.ProductGroup,
                                orderEntity,
                                newProductStub, null, 0);
                        }
                    }

                    isNeedSubmitChanges = true;
                }
            }

            // Nothing is submitted when no item changed.
            if (isNeedSubmitChanges)
                PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);
        }

        /// <summary>
        /// Adds Sydafen items that have no id yet to the first guest, then submits. It reads the
        /// order again to copy the created iiko ids into fxOrder.Items. An item is matched by its
        /// id, or by product id when it is new, so two new lines of the same product both get the
        /// first match.
        /// </summary>
        private static void AddNewItems(ref SydafenOrder fxOrder)
        {
            // Only EntityAlreadyInUseException is retried. Other errors reach CheckUpdatesOrders.
            try
            {
                var editSession = PluginContext.Operations.CreateEditSession();

                var orderEntity = PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id));

                var orderItems = new List<IOrderProductItem>(orderEntity.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted)
                    .ToList());

                var currentProducts = PluginContext.Operations.GetActiveProducts();
                // A new item whose product is not among the active ones can't be added: it is
                // dropped, so the other new items still are.
                fxOrder.Items.RemoveAll(i => i.Id == null && !(Guid.TryParse(i.ProductId, out var id) && currentProducts.Any(p => p.Id == id)));

                bool isNeedSubmitChanges = false;

                var newItems = new List<Item>();

                foreach (var item in fxOrder.Items.Where(i => i.Id == null))
                {

                    var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

                    // The product is known to exist, because items with inactive or unparsable
                    // product ids were removed above.
                    var product = currentProducts.FirstOrDefault(i => i.Id == Guid.Parse(item.ProductId));

                    var size = product?.Scale?.DefaultSize;


                    var productTemplate = product.Template;

                    if (productTemplate == null)
                    {
                        // The item is attached to the order's first guest at the Sydafen price.
                        var newProductStub = editSession.AddOrderProductItem(
                            item.Amount,
                            product,
                            PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id)),
                            orderEntity.Guests.First(),
                            size,
                            OrderItemCourse.NotSet,
                            item?.Price);

                        FillOrderItemModifiers(
                            new ProductItem(
                                productId: product.Id,
                                sizeId: size?.Id,
                                amount: item.Amount,
                                simpleModifiers: null,
                                groupModifiers: null,
                                comment: null,
                                price: item?.Price),
                            editSession,
                            orderEntity,
                            newProductStub,
                            priceCategory);
                    }

                    else
                        AddedCompoundItem(
                            product,
                            productTemplate,
                            orderEntity.Guests.First(),
                            orderEntity,
                            priceCategory,
                            editSession, item);

                    isNeedSubmitChanges = true;
                }

                // With no new items, nothing is submitted and the Sydafen item ids stay as they
                // were.
                if (!isNeedSubmitChanges)
                    return;

                PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);
                // Reads the order after the submit so the new items have ids.
                orderEntity = PluginContext.Operations.GetOrderById(orderEntity.Id);

                List<Item> currentItems = new List<Item>(fxOrder.Items);
                newItems = new List<Item>();

                // Every item is looked up again. One that cannot be found, for example an existing
                // item deleted in iiko in the meantime, stops the method with an exception.
                foreach (Item item in currentItems)
                {
                    var newItem = orderEntity.Items.OfType<IOrderProductItem>()
                        .FirstOrDefault(i => i.Id.ToString() == item.Id
                        || (string.IsNullOrEmpty(item.Id) && i.Product.Id.ToString() == item.ProductId));

                    var newCompoundItem = orderEntity.Items.OfType<IOrderCompoundItem>()
                        .FirstOrDefault(i => i.Id.ToString() == item.Id
                        || (string.IsNullOrEmpty(item.Id) && i.PrimaryComponent.Product.Id.ToString() == item.ProductId));

                    if (newItem == null && newCompoundItem == null)
                        throw new Exception($"Failed added product to order {orderEntity.Number}.");


                    // A plain product item is preferred over a compound item when both match.
                    item.Id = (newItem?.Id.ToString()) ?? newCompoundItem?.Id.ToString();
                    newItems.Add(item);
                }

                currentItems.RemoveAll(i => string.IsNullOrEmpty(i.Id));
                newItems.ForEach(i => currentItems.Add(i));

                // fxOrder.Items becomes the list built in the loop, which holds every item with
                // its iiko id.
                fxOrder.Items = new List<Item>(newItems);
            }

            catch (EntityAlreadyInUseException)
            {
                // Waits a second and starts over. No retry count is kept.
                PluginContext.Log.Error("EntityAlreadyInUseException. Error add new item to order. Try again...");
                Thread.Sleep(1000);
                AddNewItems(ref fxOrder);
            }
        }

        /// <summary>
        /// Chooses modifiers for a plain product item that arrives without any, then adds them to
        /// the item stub. Group children take their default amount, else their minimum, and are
        /// topped up toward each group's minimum. Simple modifiers are handled the same way. When
        /// the product has modifiers, a comment asks staff to confirm the choice with the client.
        /// </summary>
        internal static void FillOrderItemModifiers(ProductItem item,
            IEditSession session,
            IOrderStub orderStub,
            IOrderProductItemStub productStub,
            IPriceCategory priceCategory)
        {

            // An unknown product gives null here, which leaves both modifier lists empty.
            var product = PluginContext.Operations.TryGetProductById(item.ProductId);

            // Only modifiers that may be added at all (maximum above zero) are considered.
            var allSimpleModifiers = product?.GetSimpleModifiers(priceCategory)
                ?.Where(m => m.MaximumAmount > 0)?.ToList()
                ?? new List<ISimpleModifier>();


            var allGroupModifiers = product?.GetGroupModifiers(priceCategory)
                ?.Where(m => m.MaximumAmount > 0)?.ToList()
                ?? new List<IGroupModifier>();


            item.SimpleModifiers ??= new();
            item.GroupModifiers ??= new();

            foreach (var groupModifier in allGroupModifiers)
            {
                foreach (var modifier in groupModifier.Items)
                {
                    if (modifier.DefaultAmount > 0)
                    {
                        item.GroupModifiers.Add(new ProductGroupModifier(modifier.Product.Id, groupModifier.ProductGroup.Id, modifier.DefaultAmount, null));
                    }

                    else if (modifier.MinimumAmount > 0)
                    {
                        item.GroupModifiers.Add(new ProductGroupModifier(modifier.Product.Id, groupModifier.ProductGroup.Id, modifier.MinimumAmount, null));
                    }
                }

                // Top-up pass. The sum covers the group modifiers collected so far for every
                // group, not just this one. Example: a group with minimum 2 and no defaults, child
                // A with maximum 1 and child B with maximum 3. A gets min(2, 1) = 1, B gets the
                // remaining 1, and the sum reaches 2.
                foreach (var modifier in groupModifier.Items)
                {
                    if (item.GroupModifiers.Sum(x => x.Amount) < groupModifier.MinimumAmount)
                    {
                        var calc = groupModifier.MinimumAmount - item.GroupModifiers.Sum(x => x.Amount);
                        calc = calc > modifier.MaximumAmount ? modifier.MaximumAmount : calc;
                        if (calc > 0)
                        {
                            item.GroupModifiers.RemoveAll(x => x.ProductId == modifier.Product.Id);
                            item.GroupModifiers.Add(new ProductGroupModifier(modifier.Product.Id, groupModifier.ProductGroup.Id, calc, null));

                        }
                    }
                }
            }

            // Simple modifiers follow the same pattern. Each is checked right after it is added,
            // against the sum of the minimums of all simple modifiers. Example: minimums 1 and 0
            // with no defaults. The first gets 1, that total already meets 1, so the second gets
            // nothing.
            foreach (var modifier in allSimpleModifiers)
            {
                if (modifier.DefaultAmount > 0)
                {
                    item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, modifier.DefaultAmount, null));
                }

                else if (modifier.MinimumAmount > 0)
                {
                    item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, modifier.MinimumAmount, null));
                }

                if (item.SimpleModifiers.Sum(x => x.Amount) < allSimpleModifiers.Sum(x => x.MinimumAmount))
                {
                    var calc = allSimpleModifiers.Sum(x => x.MinimumAmount) - item.SimpleModifiers.Sum(x => x.Amount);
                    calc = calc > modifier.MaximumAmount ? modifier.MaximumAmount : calc;
                    if (calc > 0)
                    {
                        item.SimpleModifiers.RemoveAll(x => x.ProductId == modifier.Product.Id);
                        item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, calc, null));
                    }

                }
            }


            // GetProductSimpleModifiers adds any required modifier still missing. Each is then
            // added to the stub, and one whose product is not found is only logged.
            foreach (var simpleProduct in GetProductSimpleModifiers(item.SimpleModifiers, product, priceCategory))
            {
                if (FillOrderItemsSimpleModifier(simpleProduct, session,
                   orderStub, productStub))
                {
                    continue;
                }
            }

            // The same happens for group modifiers, which also need their group to be found.
            foreach (var groupProduct in GetProductGroupModifiers(item.GroupModifiers, product, priceCategory))
            {
                if (FillOrderItemsGroupModifier(groupProduct, session,
                    orderStub, productStub))
                {
                    continue;
                }
            }

            var cookingItemStub = productStub as IOrderCookingItemStub;

            // && binds before ||. Any simple modifier therefore adds the comment, while group
            // modifiers add it only when the stub is a cooking item stub.
            if (allSimpleModifiers.Count > 0 || allGroupModifiers.Count > 0 && cookingItemStub != null)
            {
                session.ChangeOrderItemComment("УТОЧНИТЬ У КЛИЕНТА, КАКОЙ МОДИФИКАТОР ДОЛЖЕН БЫТЬ. В заказ добавлено блюдо со случайными модификаторами.", orderStub, cookingItemStub);
            }
        }

        private static List<ProductSimpleModifier> GetProductSimpleModifiers(List<ProductSimpleModifier> modifiers, IProduct product, IPriceCategory priceCategory)
        {
            // Adds each required simple modifier of the product (minimum above zero) that the list
            // does not hold yet. It uses the default amount when positive, else the minimum. The
            // passed list is changed and returned, and null becomes a new list.
            modifiers ??= new List<ProductSimpleModifier>();

            var requiredSimpleModifiers = product?.GetSimpleModifiers(priceCategory)?.Where(x => x.MinimumAmount > 0 && modifiers.All(y => y.ProductId != x.Product.Id))?.ToList();

            if (requiredSimpleModifiers?.Count > 0)
            {
                modifiers.AddRange(requiredSimpleModifiers.Select(x => new ProductSimpleModifier(x.Product.Id, x.DefaultAmount > 0 ? x.DefaultAmount : x.MinimumAmount, null)).ToList());
            }

            return modifiers;
        }

        private static List<ProductGroupModifier> GetProductGroupModifiers(List<ProductGroupModifier> modifiers, IProduct product, IPriceCategory priceCategory)
        {
            modifiers ??= new List<ProductGroupModifier>();

            // A required group is added only when none of the listed modifiers is one of its
            // children. The child with the lowest default amount is chosen. For children with
            // defaults 0 and 1, the one with 0 is picked and added at the group's minimum.
            var requiredGroupModifiers = product?.GetGroupModifiers(priceCategory)?.Where(x => x.MinimumAmount > 0 && modifiers.All(y => x.Items.All(t => y.ProductId != t.Product.Id)))?.ToList();

            if (requiredGroupModifiers?.Count > 0)
            {
                foreach (var requiredGroupModifier in requiredGroupModifiers)
                {
                    var defaultModifier = requiredGroupModifier.Items.First(x => x.DefaultAmount == requiredGroupModifier.Items.Min(z => z.DefaultAmount));
                    modifiers.Add(new ProductGroupModifier(defaultModifier.Product.Id, requiredGroupModifier.ProductGroup.Id, defaultModifier.DefaultAmount > 0 ? defaultModifier.DefaultAmount : requiredGroupModifier.MinimumAmount, null));
                }
            }

            return modifiers;
        }

        private static bool FillOrderItemsSimpleModifier(ProductSimpleModifier modifier,
            IEditSession session,
            IOrderStub orderStub,
            IOrderProductItemStub productStub)
        {
            // Returns false, after logging, when the modifier product is unknown. Otherwise it
            // adds the modifier with no group and price 0.
            var modifierProductItemStub = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            if (modifierProductItemStub is null)
            {
                var error = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(error);
                return false;
            }

            session.AddOrderModifierItem(
               modifier.Amount,
               modifierProductItemStub,
               null,
               orderStub, productStub, null, 0);

            return true;
        }

        private static bool FillOrderItemsGroupModifier(
            ProductGroupModifier modifier,
            IEditSession session,
            IOrderStub orderStub,
            IOrderProductItemStub productStub)
        {
            // Needs both the modifier product and its group. If either is missing, that is logged
            // and the method returns false.
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);

            if (modifierProduct is null)
            {
                var error = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(error);
                return false;
            }

            // This variable holds the product group found by GroupId.
            var product = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);
            if (product is null)
            {

                var error = $"Modifier group with ID {modifier.GroupId} not found.";
                PluginContext.Log.Error(error);
                return false;
            }

            session.AddOrderModifierItem(
                            modifier.Amount,
                            modifierProduct,
                            product,
                            orderStub, productStub, null, 0);

            return true;
        }

        /// <summary>
        /// Adds a compound item: the primary component at the Sydafen price, the amount, the
        /// required modifiers, and the confirm-with-client comment when the template has modifiers.
        /// </summary>
        private static void AddedCompoundItem(
            IProduct product,
            ICompoundItemTemplate compoundItemTemplate,
            IOrderGuestItemStub guest,
            IOrderStub order,
            IPriceCategory priceCategory,
            IEditSession editSession,
            Item item,
            bool isRounding = false)
        {
            // Groups with a positive maximum. They are used only to decide on the comment at the
            // end.
            var mandatoryGroupModifiers = compoundItemTemplate
                ?.GetCommonGroupModifiers(priceCategory)
                ?.Where(i => i.MaximumAmount > 0)
                ?.ToList()
                ?? new List<IGroupModifier>();

            // Mandatory simple modifiers (minimum at least 1), also used only for the comment.
            var mandatorySimpleModifiers = compoundItemTemplate
                ?.GetCommonSimpleModifiers(priceCategory)
                ?.Where(i => i.MaximumAmount > 0 && i.MinimumAmount >= 1)
                ?.ToList()
                ?? new List<ISimpleModifier>();

            // The size comes from the template's scale when there is a template, else from the
            // product's own scale.
            var size = product.Template != null
                ? product.Template.Scale.DefaultSize
                : product?.Scale.DefaultSize;

            var compoundItemStub = editSession.AddOrderCompoundItem(product, order, guest, size);


            // Example: 149.456 is used as 149.46, or 149 when rounding is requested. Unlike
            // AddProductsToOrder, a zero price is passed on as it is.
            var componentItemSum = isRounding ? Math.Round(item?.Price ?? 0) : Math.Round(item?.Price ?? 0, 2);

            // The Sydafen price is set on the primary component.
            var primaryComponent =
                editSession.AddPrimaryComponent(product, order, compoundItemStub, componentItemSum);

            editSession.ChangeOrderCookingItemAmount(
                item.Amount,
                compoundItemStub as IOrderCookingItemStub,
                order);

            // Required simple modifiers of the product go through FillOrderItemsSimpleModifier,
            // which decides whether each belongs on the compound item or on the primary component.
            foreach (var simpleModifier in GetProductSimpleModifiers(
                product, priceCategory))
            {
                FillOrderItemsSimpleModifier(
                    simpleModifier,
                    product, editSession, primaryComponent, order, compoundItemStub, priceCategory);
            }

            // Default children of required groups are added in the same way.
            foreach (var groupModifier in GetProductGroupModifiers(product, priceCategory))
            {
                FillOrderItemsGroupModifier(
                    groupModifier,
                    product, editSession, primaryComponent, order, compoundItemStub, priceCategory);
            }

            if (mandatorySimpleModifiers.Count > 0 || mandatoryGroupModifiers.Count > 0)
                editSession.ChangeOrderItemComment(
                    "УТОЧНИТЬ У КЛИЕНТА, КАКОЙ МОДИФИКАТОР ДОЛЖЕН БЫТЬ. В заказ добавлено блюдо со случайными модификаторами.",
                    order, compoundItemStub as IOrderCookingItemStub);
        }

        private static bool UpdateCompoundItem(
            IOrder order,
            IPriceCategory priceCategory,
            IOrderGuestItem guest,
            IOrderCompoundItem compoundItem,
            IEditSession editSession)
        {
            // Rebuilds a compound item after its old version was deleted in the same session. The
            // product, size, amount and primary component sum come from the old item. Only
            // required modifiers that the old primary component still carries are added again,
            // with their old amount and ResultSum. Returns true when at least one modifier was
            // added.
            var product = compoundItem.PrimaryComponent.Product;

            bool isNeedSubmitChanges = false;

            var compoundItemStub = editSession.AddOrderCompoundItem(
                    product,
                    PluginContext.Operations.GetOrderById(order.Id),
                    guest,
                    compoundItem.Size);

            var componentItemSum = compoundItem.PrimaryComponent.ResultSum;

            var primaryComponent =
                editSession.AddPrimaryComponent(product, PluginContext.Operations.GetOrderById(order.Id), compoundItemStub, componentItemSum);

            editSession.ChangeOrderCookingItemAmount(compoundItem.Amount,
                             compoundItemStub as IOrderCookingItemStub,
                             order);

            foreach (var simpleModifier in GetProductSimpleModifiers(product, priceCategory))
            {
                var currentModifier = compoundItem.PrimaryComponent.Modifiers.FirstOrDefault(x => !x.Deleted && x.Product.Id == simpleModifier.Product.Id);

                if (currentModifier is not null)
                {
                    // The old amount is cast to int before it is passed on.
                    if (FillOrderItemsSimpleModifier(
                        simpleModifier,
                        product, editSession, primaryComponent, order, compoundItemStub, priceCategory, (int)currentModifier.Amount, currentModifier.ResultSum))
                        isNeedSubmitChanges = true;
                }
            }

            foreach (var groupModifier in GetProductGroupModifiers(product, priceCategory))
            {
                var currentModifier = compoundItem.PrimaryComponent.Modifiers.FirstOrDefault(x => !x.Deleted && x.Product.Id == groupModifier.Product.Id);

                if (currentModifier is not null)
                {
                    if (FillOrderItemsGroupModifier(
                        groupModifier,
                        product, editSession, primaryComponent, order, compoundItemStub, priceCategory, (int)currentModifier.Amount, currentModifier.ResultSum))
                        isNeedSubmitChanges = true;
                }
            }

            return isNeedSubmitChanges;
        }

        private static List<ISimpleModifier> GetProductSimpleModifiers(
            IProduct product, IPriceCategory priceCategory)
        {
            // Returns every simple modifier of the product with a positive minimum. The list is
            // empty when the product or its modifiers are null.
            var modifiers = new List<ISimpleModifier>();

            var requiredSimpleModifiers = product?.GetSimpleModifiers(priceCategory)?.Where(x => x.MinimumAmount > 0 && modifiers.All(y => y.Product.Id != x.Product.Id))?.ToList();

            if (requiredSimpleModifiers?.Count > 0)
            {
                modifiers.AddRange(requiredSimpleModifiers);
            }

            return modifiers;
        }

        /// <summary>
        /// Returns the items with a default amount from each required group. Groups that have no
        /// defaults are left out.
        /// </summary>
        private static List<IChildModifier> GetProductGroupModifiers(IProduct product, IPriceCategory priceCategory)
        {
            var modifiers = new List<IChildModifier>();

            var requiredGroupModifiers = product?.GetGroupModifiers(priceCategory)?.Where(x => x.MinimumAmount > 0)?.ToList();

            var groupModifiersWithDefaultValue = requiredGroupModifiers.Where(x => x.Items.Any(t => t.DefaultAmount > 0))?.ToList();

            foreach (var groupModifier in groupModifiersWithDefaultValue)
            {
                foreach (var item in groupModifier.Items.Where(t => t.DefaultAmount > 0))
                {
                    modifiers.Add(item);
                }
            }

            return modifiers;
        }

        /// <summary>
        /// Applies the Sydafen discount and payment, but only while the iiko order is New.
        /// </summary>
        public static void AddPaymentToOrder(ref SydafenOrder fxOrder)
        {
            // A non-GUID id cannot be mapped to an iiko order, so nothing happens.
            if (!Guid.TryParse(fxOrder.Id, out Guid guid))
                return;

            var orderEntity = PluginContext.Operations.TryGetOrderById(guid);

            if (orderEntity == null || orderEntity.Status != OrderStatus.New)
                return;

            TryAddDiscount(ref fxOrder,
                 orderEntity,
                 null, false);

            // The order is read again so the payment step sees the discount just applied.
            TryAddPayment(ref fxOrder,
                PluginContext.Operations.TryGetOrderById(guid),
                null, false);
        }

        private static bool FillOrderItemsSimpleModifier(
            ISimpleModifier modifier,
            IProduct product,
            IEditSession session,
            IOrderCompoundItemComponentStub primaryComponent,
            IOrderStub orderStub,
            IOrderCompoundItemStub cookingItemCompound,
            IPriceCategory priceCategory,
            int amount = 0,
            decimal price = 0)
        {
            // Decides where a modifier goes on a compound item. Modifiers of the product or of the
            // template's common list go on the compound item stub, and the template's splittable
            // ones go on the primary component. Anything else is refused with false.
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);
            var productModifiers = new List<ISimpleModifier>(product.GetSimpleModifiers(priceCategory));
            var splittableSimpleModifiers = new List<ISimpleModifier>();

            if (product.Template is not null)
            {
                var productTemplateModifiers = PluginContext.Operations.GetCommonSimpleModifiers(
                    product.Template, priceCategory);

                productModifiers.AddRange(productTemplateModifiers);

                var productTemplateSplittableModifiers = PluginContext.Operations.GetSplittableSimpleModifiers(
                    product.Template, priceCategory);

                splittableSimpleModifiers.AddRange(productTemplateSplittableModifiers);
            }

            // A zero amount falls back to the minimum, and a zero price to the modifier product's
            // price. Called with no amount and a minimum of 1, the modifier is added once.
            amount = amount != 0 ? amount : modifier.MinimumAmount;
            price = price != 0 ? price : modifier.Product.Price;

            if (product == null || primaryComponent == null || modifierProduct == null)
                return false;

            if (productModifiers.Any(m => m.Product.Id == modifierProduct.Id))
                session.AddOrderModifierItem(amount, modifierProduct, null, orderStub, cookingItemCompound, null, price);

            else if (splittableSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
                session.AddOrderModifierItem(amount, modifierProduct, null, orderStub, primaryComponent, null, price);

            else
                return false;

            return true;
        }

        private static bool FillOrderItemsGroupModifier(
            IChildModifier modifier,
            IProduct product,
            IEditSession session,
            IOrderCompoundItemComponentStub primaryComponent,
            IOrderStub orderStub,
            IOrderCompoundItemStub cookingItemCompound,
            IPriceCategory priceCategory,
            int amount = 0,
            decimal price = 0)
        {
            // The same placement rule applies to group children, with the parent group of the
            // modifier product passed along.
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);
            var productModifierGroups = new List<IGroupModifier>(product.GetGroupModifiers(priceCategory));
            var splittableGroupModifiers = new List<IGroupModifier>();

            if (product.Template is not null)
            {
                var productTemplateModifiers = PluginContext.Operations.GetCommonGroupModifiers(
                    product.Template, priceCategory);

                productModifierGroups.AddRange(productTemplateModifiers);

                var productTemplateSplittableModifiers = PluginContext.Operations.GetSplittableGroupModifiers(
                    product.Template, priceCategory);

                splittableGroupModifiers.AddRange(productTemplateSplittableModifiers);
            }

            // A zero amount falls back to the default amount when that is positive, else to the
            // minimum.
            amount = amount != 0 ? amount : (modifier.DefaultAmount > 0 ? modifier.DefaultAmount : modifier.MinimumAmount);
            price = price != 0 ? price : modifier.Product.Price;

            var parentGroup = modifierProduct.TryGetParent();

            if (product == null || primaryComponent == null || modifierProduct == null)
                return false;


            if (productModifierGroups.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
                session.AddOrderModifierItem(amount, modifierProduct, parentGroup, orderStub, cookingItemCompound, null, price);

            else if (splittableGroupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
                session.AddOrderModifierItem(amount, modifierProduct, parentGroup, orderStub, primaryComponent, null, price);

            else
                return false;

            return true;
        }

        private static bool TryAddDiscount(ref SydafenOrder fxOrder, IOrder orderEntity, IEditSession editSession, bool isRounding = false)
        {
            try
            {
                // True when the caller passed no session. The method then creates one and submits
                // it itself, while a caller that passes a session keeps the submit for itself.
                bool isNeedSubmitChanges = editSession is null;

                var discountType = PluginContext.Operations.GetDiscountTypeById(Settings.Default.FlexibleDiscountId);

                // With no discount type, or with a zero or negative Sydafen discount, the order is
                // left as it is and the method returns false.
                if (discountType is null || fxOrder.DiscountSum <= 0)
                    return false;

                editSession ??= PluginContext.Operations.CreateEditSession();

                // Example: 56.789 becomes 56.79, or 57 when rounding is requested.
                decimal resultSum = isRounding ? Math.Round(fxOrder.DiscountSum) : Math.Round(fxOrder.DiscountSum, 2);

                // A flexible discount with exactly the rounded sum already on the order counts as
                // done.
                bool isRightDiscount = orderEntity.AppliedDiscounts.Any(d => d.Discount.DiscountType.Id == discountType.Id && d.DiscountSum == resultSum);

                if (isRightDiscount)
                    return true;

                // Any other flexible discount is replaced below.
                var anotherDiscount = orderEntity.AppliedDiscounts.FirstOrDefault(d => d.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId);

                // A printed bill blocks the change, and the operator is asked to cancel the bill
                // first.
                bool isError = orderEntity.BillTime != null;

                if (isError)
                {
                    PluginContext.Operations.AddWarningMessage($"Для применения скидки к заказу {orderEntity.Number} отмените пречек.", "Sydafen Plugin");

                    return false;
                }


                if (anotherDiscount != null)
                    editSession.DeleteDiscount(anotherDiscount.Discount, PluginContext.Operations.GetOrderById(orderEntity.Id));

                editSession.AddFlexibleSumDiscount(
                    resultSum, // Сумма скидки
                    discountType, // Вид скидки
                    PluginContext.Operations.GetOrderById(orderEntity.Id));


                if (isNeedSubmitChanges && !isError)
                    PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);

                return true;
            }

            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings"))
            {
                // Tries once more against the order read again, with rounding to whole units.
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", ex);

                bool result = TryAddDiscount(ref fxOrder, PluginContext.Operations.GetOrderById(orderEntity.Id), null, true);
                return result;
            }
        }

        /// <summary>
        /// Adds external payments for the Sydafen prepayment and the bonus spend. Each payment is
        /// added once, and nothing is added when the order already has an FxPayment.
        /// fxOrder.Payments records what was added so later calls skip it.
        /// </summary>
        private static bool TryAddPayment(ref SydafenOrder fxOrder, IOrder orderEntity, IEditSession editSession, bool isRounding = false)
        {
            try
            {
                // An FxPayment already on the order stops the method with false.
                if (orderEntity.Payments.FirstOrDefault(p =>
                p.Type.Id == SydafenPlugin.FxPayment.Id) != null)
                    return false;

                // Works like TryAddDiscount: without a passed session, this method creates and
                // submits its own.
                bool isNeedSubmitChanges = editSession is null;

                bool isUpdatedPayment = false;

                editSession ??= PluginContext.Operations.CreateEditSession();

                INewPaymentItemStub paymentItemStub = null;

                // Works on a copy of the recorded payments. The copy is written back to
                // fxOrder.Payments at the end.
                var typedPayments = fxOrder.Payments is null
                    ? new()
                    : new List<FxPayment>(fxOrder.Payments);

                // Example: status PaidByClient with payment type AfterPay counts as paid, because
                // the status is not NotPaid. A NotPaid status never counts as paid.
                bool isPaid =
                    (fxOrder.PayStatus == SydafenPaymentStatus.PaidByClient.DisplayName()
                    || fxOrder.PayStatus == SydafenPaymentStatus.PaidByAdmin.DisplayName())
                    && (fxOrder.PaymentType == SydafenPaymentType.Prepay.DisplayName()
                    || fxOrder.PayStatus != SydafenPaymentStatus.NotPaid.DisplayName());

                var loginCredentials = SydafenPlugin.Credentials;

                var cardNumber = OrderExternalData.JsonDeserializer(orderEntity.TryGetOrderExternalDataByKey("Sydafen card_number"))?.CardNumber;

                // Payments are added only while the order is New.
                if (orderEntity.Status != OrderStatus.New)
                    return false;

                var products = new List<Product>(
                        orderEntity.Items.OfType<IOrderProductItem>()
                        .Where(i => !i.Deleted)
                        .Select(x => new Product
                        {
                            Id = x.Product.Id.ToString(),
                            Title = x.Product.Name,
                            Count = x.Amount,
                            Cost = x.Cost
                        })).ToList();

                // The prepayment is added when none is recorded yet and the order is paid.
                if (typedPayments.FirstOrDefault(p => p.PaymentTypeId == SydafenPlugin.FxPayment.Id.ToString()) == null
                    & isPaid)
                {
                    var fxPayment = new FxPayment
                    {
                        Id = Guid.NewGuid().ToString(),
                        PaymentTypeId = SydafenPlugin.FxPayment.Id.ToString(),
                        Type = fxOrder.PaymentType,
                        Status = fxOrder.PayStatus
                    };

                    PluginContext.Log.Warn($"Discount for order {orderEntity.Number} ({orderEntity.Id}) - {fxOrder.DiscountSum}");

                    // The payment amount is ResultSum from Sydafen, not the iiko total, so a
                    // mismatch can leave the order under- or over-paid.
                    paymentItemStub = editSession.AddExternalPaymentItem(
                        Guid.Parse(fxPayment.Id),
                        isRounding ? Math.Round(fxOrder.ResultSum) : Math.Round(fxOrder.ResultSum, 2),
                        true,
                        null,
                        null,
                        SydafenPlugin.FxPayment,
                        orderEntity) ?? throw new Exception("Error add payment to order.");

                    typedPayments.Add(fxPayment);
                    isUpdatedPayment = true;
                }

                // The bonus payment is added when none is recorded yet and the Sydafen bonus sum
                // is positive. That sum is not rounded.
                if (typedPayments.FirstOrDefault(p => p.PaymentTypeId == SydafenPlugin.FxExternalBonusPayment.Id.ToString()) == null
                    && fxOrder.BonusSum > 0)
                {
                    var fxPayment = new FxPayment
                    {
                        Id = Guid.NewGuid().ToString(),
                        PaymentTypeId = SydafenPlugin.FxExternalBonusPayment.Id.ToString(),
                        Type = fxOrder.PaymentType,
                        Status = fxOrder.PayStatus
                    };

                    PluginContext.Log.Warn($"Bonus to spent for order {orderEntity.Number} ({orderEntity.Id}) - {fxOrder.BonusSum}");

                    paymentItemStub = editSession.AddExternalPaymentItem(
                        Guid.Parse(fxPayment.Id),
                        fxOrder.BonusSum,
                        true,
                        null,
                        null,
                        SydafenPlugin.FxExternalBonusPayment,
                        orderEntity) ?? throw new Exception("Error add bonus to order.");

                    typedPayments.Add(fxPayment);
                    isUpdatedPayment = true;
                }

                fxOrder.Payments = new List<FxPayment>(typedPayments);


                // Submits only when this method owns the session and added a payment.
                if (isNeedSubmitChanges && isUpdatedPayment)
                    PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);

                // True when the last payment step in this call created a stub.
                return paymentItemStub != null;
            }
            catch (ArgumentOutOfRangeException ex) when (ex.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add payment. Change sum for add and trying again.", ex);

                // Retries with the order read again and with rounding.
                return TryAddPayment(ref fxOrder, PluginContext.Operations.GetOrderById(orderEntity.Id), null, true);
            }
        }

        /// <summary>
        /// After a service print, a Sydafen order still marked Created that has items gets its
        /// printed state sent back.
        /// </summary>
        public static void CheckStatusAfterServicePrint((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            // Finds the snapshot entry for this order that is still marked Created.
            var fxOrder = FxOrdersFromApi.FirstOrDefault(i =>
                Guid.TryParse(i.Id, out Guid guid)
                && guid == tuple.order.Id
                && i.Status == SydafenOrderStatus.Created.DisplayName());

            if (fxOrder == null || tuple.order.Items == null || tuple.order.Items.Count == 0)
                return;

            // SendUpdateByOrder merges the printed order with the entry and skips the send when
            // nothing differs.
            SendUpdateByOrder(tuple.order, fxOrder);
        }

        #endregion

        #region Doubt

        /// <summary>
        /// Queues an open order (New or Bill) for update when its iiko items no longer line up
        /// one-to-one by id with the Sydafen items, and the rebuilt order differs.
        /// </summary>
        public static void CheckCurrentOrders()
        {
            // Checks every open (Bill or New) iiko order that has a linked Sydafen order.
            var guestOrders = PluginContext.Operations.GetOrders(false, false)
                .Where(o => o.Status == OrderStatus.Bill || o.Status == OrderStatus.New);

            foreach (var order in guestOrders)
            {
                var fxOrder = FxOrdersFromApi.FirstOrDefault(o => Guid.TryParse(o?.Id, out Guid guid) && guid == order.Id);

                if (fxOrder == null)
                    continue;

                var sydafenOrder = new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).ToList());

                // Example: Sydafen has three items with GUID ids, and iiko has three non-deleted
                // product items, each found among them by id, so the order is skipped. Adding a
                // fourth item in iiko breaks the count check, and the order is rebuilt and
                // compared.
                var isAllGuid = fxOrder.Items.All(i => Guid.TryParse(i?.Id, out _));
                var isSameCount = fxOrder.Items.Count == sydafenOrder.Count;

                var isEqualItems = sydafenOrder.All(i =>
                    fxOrder.Items.FirstOrDefault(fxI => Guid.TryParse(fxI?.Id, out Guid guid) && guid == i.Id) != null);

                if (isAllGuid && isSameCount && isEqualItems)
                    continue;

                var fxOrderToChecked = new SydafenOrder(order, fxOrder);

                // Only an order that differs after the merge is queued for CheckUpdatesOrders.
                if (!fxOrderToChecked.Equals(fxOrder))
                    SydafenDbOrders.AddOrUpdateWaitingUpdateOrder(fxOrderToChecked);
            }
        }

        #endregion

        internal static void UpdateListOrders()
        {
            // Replaces the list object as a whole. Code that still holds the old list keeps its
            // old content.
            FxOrdersFromApi = new List<SydafenOrder>(SydafenPlugin.ApiClient.GetFxOrders());
        }
    }
}
