/*
 * Keeps POS orders in step with a remote order service, for table orders and courier deliveries.
 * The service's orders are cached in FxOrdersFromApi, and orders linked to a local order are
 * stored through FxDbOrders. Creation runs CreateNewOrders → CreateOrder → CreateCommonOrder or
 * CreateDeliveryOrder → AddProductsToOrder and the modifier helpers → TryAddDiscount and
 * TryAddPayment, and then sends the link back to the service. A send that fails is queued as a
 * waiting update, and CheckUpdatesOrders later replays the queue by adding, removing and
 * re-pricing items, cancelling, and resending. OrderProcessing, polled by ProcessIsFree, keeps the
 * sending methods and the timer's refresh from overlapping.
 */
using SymeVo.Taldero.Models.DB;
using SymeVo.Taldero.Models.DTOs;
using SymeVo.Sydafen.DTOs.Modifiers;
using SymeVo.Sydafen.Models.DTOs;
using ProductGroupModifier = SymeVo.Sydafen.DTOs.ProductGroupModifier;
using SymeVo.Taldero.Models.Enums;
using SymeVo.Taldero.Models.Extensions;
using SymeVo.Taldero.Models.Observers;
using SymeVo.Taldero.Models.Timers;
using SymeVo.Taldero.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SymeVo.Taldero.Models.Handlers
{
    /// <summary>
    /// Обработчик заказов
    /// </summary>
    public class FxOrderHandler
    {
        #region Fields

        /// <summary>
        /// Cache of the service's orders. It is filled when the class is first used and replaced by
        /// UpdateListOrders. An entry whose Id parses as a Guid is linked to the local order with
        /// that id. Lookups in this class match entries by Id, by IdServer or by both, so the cache
        /// is expected to hold one entry per service order.
        /// </summary>
        public static List<FxOrder> FxOrdersFromApi = new List<FxOrder>(TalderoPlugin.ApiClient.GetFxOrders());
        public static List<Guid> WaitingSendUpdateOrders = new List<Guid>();
        public static List<FxOrder> WaitingCreateOrders = new List<FxOrder>();

        /// <summary>
        /// Busy flag set by AddDiscountBeforeBillOrder, SendOldOrders and SendUpdateByOrder once
        /// ProcessIsFree lets them in. Each of them clears it before the returns and in the catch
        /// blocks that follow setting it. Together with the timer's UpdateFxOrdersProcessing flag,
        /// it tells other callers to wait.
        /// </summary>
        public static bool OrderProcessing { get; private set; } = false;

        /// <summary>
        /// Builds the reason suffix for the error message shown after ProcessIsFree gives up. It
        /// reads both busy flags again at that moment, so it describes whichever process is still
        /// running when the message is built.
        /// </summary>
        private static string _possibleReasonText
        {
            get
            {
                if (TalderoTimer.UpdateFxOrdersProcessing && OrderProcessing)
                    return "Возможные причины: проблема при обработке одного из текущих заказов, либо проблема, при получении актульных заказов от Food-x.";
                else if (TalderoTimer.UpdateFxOrdersProcessing)
                    return "Причина: Долгое получение заказов из Food-x или их обработка после получения";
                else if (OrderProcessing)
                    return "Причина: Долгая обработка одного из существующих заказов";
                else
                    return "Причина: Истек срок ожидания процесса.";
            }
        }

        /// <summary>
        /// Blocks the calling thread until neither the timer refresh nor OrderProcessing is
        /// running. The counter is checked before each sleep, so the getter sleeps 500 ms eleven
        /// times (about 5.5 s) and returns false on the twelfth check. The getter does not set
        /// OrderProcessing itself: each caller sets it right after a true result.
        /// </summary>
        public static bool ProcessIsFree
        {
            get
            {
                int count = 0;

                while (TalderoTimer.UpdateFxOrdersProcessing || OrderProcessing)
                {
                    if (count > 10)
                        return false;

                    count++;
                    Thread.Sleep(500);
                }

                return true;
            }
        }

        #endregion

        #region Data collection methods

        /// <summary>
        /// Swaps the static reference to a new list copied from the service. Code already holding
        /// the old list keeps seeing the old entries.
        /// </summary>
        internal static void UpdateListOrders()
        {
            FxOrdersFromApi = new List<FxOrder>(TalderoPlugin.ApiClient.GetFxOrders());
        }

        #endregion

        /// <summary>
        /// Payment-screen hook. It stamps the order in OrderObserver.LastChanges and refuses the
        /// move while an order carrying the card key has no printed precheck (BillTime is null).
        /// Refusal is signalled by throwing OperationCanceledException to the caller. Any other
        /// exception is logged and also converted into a cancellation, so an error here keeps the
        /// payment screen closed.
        /// </summary>
        public static void CheckBillOrder((IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext) tuple)
        {
            try
            {
                var (order, pos, os, vm, context) = tuple;

                // Removing before adding replaces any earlier timestamp for this order id with the
                // current time, rather than adding a second entry for the same key. The same pair
                // of calls appears wherever this class is about to change an order.
                OrderObserver.LastChanges.Remove(order.Id);
                OrderObserver.LastChanges.Add(order.Id, DateTime.Now);

                // An order without the card key passes whether or not a precheck exists. Only
                // orders with card data must have BillTime set before payment.
                if (!order.BillTime.HasValue && !string.IsNullOrEmpty(order.TryGetOrderExternalDataByKey("Food-x card_number")))
                {
                    vm.ShowOkPopup("Food-x Plugin", "Необходимо распечатать пречек перед переходом на экран оплаты. Так плагин сможет рассчитать необходимую скидку для заказа.");
                    throw new OperationCanceledException();
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrows a fresh OperationCanceledException, so the caller sees the same
                // exception type for a deliberate refusal and for a failure.
                throw new OperationCanceledException();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got error in CheckBillOrder. {tuple.Item1.Number} ({tuple.Item1.Id}). Exception:\n{e}");
                throw new OperationCanceledException();
            }
        }

        #region Order create methods

        /// <summary>
        /// Applies the service-calculated discount to a card holder's order before the bill. For an
        /// order created from a service order, the work is handed to UpdateDiscount. Otherwise it
        /// waits for ProcessIsFree, queues removal of the current flexible discount, and sends the
        /// product lines and FullSum to the service. It then adds the returned discount as a
        /// flexible sum and submits. When the order is also in the cache, it pushes the new state
        /// back. isRounding switches discount rounding from two decimals to whole units.
        /// </summary>
        public static void AddDiscountBeforeBillOrder(IOrder order, IOperationService os, FxCardInfo cardInfo, string cardNumber, bool isRounding = false)
        {
            try
            {
                // The card key holds JSON for OrderExternalData. CreateCommonOrder and
                // CreateDeliveryOrder store it with the flag true, so their orders take the
                // percent-based path in UpdateDiscount instead of asking the service. That call
                // happens before OrderProcessing is set, so this method's busy flag doesn't block
                // it.
                var orderExternalData = OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey("Food-x card_number"));
                if (orderExternalData != null && orderExternalData.IsFxOrder)
                {
                    UpdateDiscount(order, os);
                    return;
                }

                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage($"Не удалось проверить и добавить скидку в заказ {order.Number} с гостем Food-x.\n" + _possibleReasonText, "Food-x Plugin", null);
                    return;
                }

                OrderProcessing = true;

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info($"Start AddDiscountToBillOrder");

                // The deletion of an existing flexible discount is only queued in this session. It
                // is submitted together with the new discount at the SubmitChanges call. If the
                // code returns early for an unsupported card type or a zero discount, the session
                // is dropped and the old discount stays.
                var editSession = os.CreateEditSession();

                var discount = os.GetDiscountTypeById(Settings.Default.FlexibleDiscountId);
                var currentDiscount = order.Discounts.FirstOrDefault(x => x.DiscountType.Id == discount.Id);

                if (currentDiscount != null)
                    editSession.DeleteDiscount(currentDiscount, order);

                order = os.GetOrderById(order.Id);

                // Only non-deleted IOrderProductItem lines are sent, each with its product id,
                // name, amount and cost. Together with the order's FullSum, they are what the
                // service computes the discount from.
                var products = new List<Product>(order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).Select(x => new Product
                {
                    Id = x.Product.Id.ToString(),
                    Title = x.Product.Name,
                    Count = x.Amount,
                    Cost = x.Cost
                }));

                var bill = new PaymentDiscount
                {
                    CardNumber = cardNumber,
                    Sum = order.FullSum,
                    Product = products
                };

                // Only DISCOUNT and BONUS_DISCOUNT cards get a discount request. For any other
                // type the busy flag is cleared and the order is left unchanged.
                if (cardInfo.Type != "DISCOUNT" && cardInfo.Type != "BONUS_DISCOUNT")
                {
                    OrderProcessing = false;
                    return;
                }

                // Both branches pass the type string that was just tested, so the request always
                // carries cardInfo.Type.
                var paymentResponse = cardInfo.Type == "DISCOUNT" ? TalderoPlugin.ApiClient.GetPaymentByCard(bill, "DISCOUNT")
                                                                  : TalderoPlugin.ApiClient.GetPaymentByCard(bill, "BONUS_DISCOUNT");

                // Math.Abs is applied in the log and again when the discount is added, so a
                // discount reported as -50 or 50 applies the same 50.
                PluginContext.Log.Info($"Get result sum from Food-x. Total sum: {paymentResponse.TotalSum}. Discount is: {Math.Abs(paymentResponse.DiscountSum)}, Бонусы для списания: {paymentResponse.BonusesToSpent}");

                // Nothing is applied when the service's total already equals the order's ResultSum
                // (for example both 900) or when it reports no discount. The busy flag is cleared
                // before returning.
                if (order.ResultSum == paymentResponse.TotalSum || paymentResponse.DiscountSum == 0)
                {
                    OrderProcessing = false;
                    return;
                }

                PluginContext.Log.Info("There is no discount now. Try to apply it");

                OrderObserver.LastChanges.Remove(order.Id);
                OrderObserver.LastChanges.Add(order.Id, DateTime.Now);

                // Example: a DiscountSum of -123.456 gives 123.46, or 123 on the retry made with
                // isRounding true. Math.Round uses banker's rounding by default, so an exact
                // midpoint goes to the even neighbour (2.5 becomes 2).
                editSession.AddFlexibleSumDiscount(isRounding ? Math.Round(Math.Abs(paymentResponse.DiscountSum)) : Math.Round(Math.Abs(paymentResponse.DiscountSum), 2), discount, order);
                os.SubmitChanges(TalderoPlugin.Credentials, editSession);

                order = os.GetOrderById(order.Id);

                PluginContext.Log.Info($"Sum was changed to {order.ResultSum}");
                // The notice shows the card's loyalty percent, not the sum just applied.
                os.AddNotificationMessage($"На заказ {order.Number} назначена скидка в размере {cardInfo.Loyalty.DiscountPercent}%", "Food-x Plugin", TimeSpan.FromSeconds(15));

                // Orders not in the cache have no service record to update. For them the method
                // stops after the local change.
                if (FxOrdersFromApi.FirstOrDefault(i => i.Id == order.Id.ToString()) == null)
                {
                    OrderProcessing = false;
                    return;
                }

                // The order is re-read after submit, so the FxOrder built from it carries the
                // discounted sums sent to the service.
                order = PluginContext.Operations.GetOrderById(order.Id);
                FxOrder fxOrder = new FxOrder(order);
                fxOrder = TalderoPlugin.ApiClient.SendUpdateByOrder(fxOrder);

                if (fxOrder != null)
                {
                    FxDbOrders.AddOrUpdate(fxOrder);

                    // List.Remove finds the old entry only through FxOrder.Equals, because the
                    // reply is a new object. If no cached entry is equal to it, the cache keeps
                    // the old entry next to the new one.
                    FxOrdersFromApi.Remove(fxOrder);
                    FxOrdersFromApi.Add(fxOrder);
                }

                OrderProcessing = false;
            }
            catch (ArgumentOutOfRangeException e) when (e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error added discount.", e);

                OrderProcessing = false;
                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber, true);
            }
            catch (EntityAlreadyInUseException)
            {
                PluginContext.Log.Error($"{nameof(EntityAlreadyInUseException)}. Error added discount to order {order.Number} ({order.Id}).. Try again...");
                OrderProcessing = false;

                Thread.Sleep(1000);

                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber);
            }
            catch (EntityModifiedException)
            {
                PluginContext.Log.Error($"{nameof(EntityModifiedException)}. Error added discount to order {order.Number} ({order.Id}).. Try again...");
                OrderProcessing = false;

                Thread.Sleep(1000);

                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber);
            }
            catch (Exception e)
            {
                OrderProcessing = false;

                PluginContext.Log.Error($"Error added discount to order {order.Number} ({order.Id}).", e);
                PluginContext.Operations.AddErrorMessage($"Не удалось проверить и добавить скидку в заказ {order.Number} с гостем Food-x.\n" + _possibleReasonText, "Food-x Plugin", null);
            }
        }

        /// <summary>
        /// Recalculates the flexible discount of an order created from a service order as
        /// DiscountPercent of FullSum. It returns without changes when the order isn't cached, has
        /// no card data, the data doesn't parse, or no flexible discount is applied. It also does
        /// nothing when the stored percent is zero. Only the currency-settings exception is handled
        /// here; others reach the caller's catch in AddDiscountBeforeBillOrder.
        /// </summary>
        private static void UpdateDiscount(IOrder order, IOperationService os, bool isRounding = false)
        {
            OrderExternalData orderExternalData = null;
            FxOrder fxOrder = null;
            IAppliedDiscountItem bonusDiscount = null;
            decimal bonusSum = default;

            try
            {
                // fxOrder is the cached object itself, so setting DiscountSum later in this method
                // changes the cache entry directly.
                fxOrder = FxOrdersFromApi.FirstOrDefault(fx => fx.Id == order.Id.ToString());
                if (fxOrder == null)
                    return;

                var externalData = order.TryGetOrderExternalDataByKey("Food-x card_number");
                if (string.IsNullOrEmpty(externalData))
                    return;

                orderExternalData = OrderExternalData.JsonDeserializer(externalData);
                if (orderExternalData == null)
                    return;

                // Requires a flexible discount already on the order. This method replaces one but
                // never adds the first.
                bonusDiscount = order.AppliedDiscounts.FirstOrDefault(x => x.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId);
                if (bonusDiscount == null)
                    return;

                if (orderExternalData != null && 
                    orderExternalData.DiscountPercent != 0)
                {
                    OrderObserver.LastChanges.Remove(order.Id);
                    OrderObserver.LastChanges.Add(order.Id, DateTime.Now);

                    var editSession = os.CreateEditSession();

                    // The deletion and the new discount are queued in one session and submitted
                    // together, so the order never has neither or both.
                    editSession.DeleteDiscount(bonusDiscount.Discount, os.GetOrderById(order.Id));

                    order = os.GetOrderById(order.Id);

                    // DiscountPercent is a decimal, so dividing by 100 keeps fractions. Example:
                    // 10% of a FullSum of 1234.56 is 123.456, which rounds to 123.46, or to 123
                    // when isRounding is true.
                    bonusSum = isRounding ? Math.Round((orderExternalData.DiscountPercent / 100) * order.FullSum) : Math.Round((orderExternalData.DiscountPercent / 100) * order.FullSum, 2);

                    editSession.AddFlexibleSumDiscount(bonusSum, bonusDiscount.Discount.DiscountType, os.GetOrderById(order.Id));
                    os.SubmitChanges(TalderoPlugin.Credentials, editSession);

                    // Reads back the discount sum the platform actually applied, rather than the
                    // computed one, and stores it in the cached FxOrder before pushing the update.
                    var orderBonusSum = os.GetOrderById(order.Id).AppliedDiscounts.FirstOrDefault(d => d.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId).DiscountSum;
                    fxOrder.DiscountSum = orderBonusSum;

                    // SendUpdateByOrder compares the cached entry with the rebuilt one. Since
                    // DiscountSum was just written into that same cached object, the comparison
                    // sees the new sum on both sides.
                    SendUpdateByOrder(os.GetOrderById(order.Id), fxOrder);
                }
            }
            catch (ArgumentOutOfRangeException e) when (e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error update discount.", e);

                // Runs the whole recalculation again, rounding the sum to whole units.
                UpdateDiscount(order, os, true);
            }
        }

        /// <summary>
        /// Closes out orders kept in the FxDbOrders store. Entries missing from the cache are only
        /// dropped from the store. Entries whose local order is gone or finished are sent to the
        /// service with a final status, payment type and pay status, and then dropped. Entries
        /// whose order is still open stay stored.
        /// </summary>
        public static void SendOldOrders()
        {
            try
            {
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage("Не удалось проверить и отправить информацию по заказам в Food-x.\n" + _possibleReasonText, "Food-x Plugin", null);
                    return;
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start SendOldOrders");

                OrderProcessing = true;

                var ordersForRemove = new List<FxOrder>();

                // A null result from the store is treated as an empty list.
                foreach (var fxOrderFromDb in FxDbOrders.GetAll() ?? new List<FxOrder>())
                {
                    // Entries whose Id isn't a Guid are skipped and stay in the store.
                    if (Guid.TryParse(fxOrderFromDb?.Id, out Guid resultConvert))
                    {
                        var order = PluginContext.Operations.TryGetOrderById(resultConvert);
                        // The cache check comes first, so an entry the service no longer lists is
                        // removed without any update being sent, even if its local order has
                        // closed.
                        if (FxOrdersFromApi.FirstOrDefault(fxOrder => fxOrder?.Id == fxOrderFromDb.Id) == null)
                        {
                            FxDbOrders.Remove(fxOrderFromDb);
                        }
                        else if (order == null)
                        {
                            // Local order not found: reported as canceled, not paid, with no
                            // payment type.
                            ordersForRemove.Add(new FxOrder(fxOrderFromDb)
                            {
                                Status = FxOrderStatus.Canceled.DisplayName(),
                                PaymentType = FxPaymentType.NoPay.DisplayName(),
                                PayStatus = FxPaymentStatus.NotPaid.DisplayName()
                            });
                        }
                        else if (order.OrderType.OrderServiceType == OrderServiceTypes.Common && order.Status != OrderStatus.New && order.Status != OrderStatus.Bill)
                        {
                            ordersForRemove.Add(new FxOrder(fxOrderFromDb)
                            {
                                Status = order.Status == OrderStatus.Deleted ? FxOrderStatus.Canceled.DisplayName() : FxOrderStatus.Finished.DisplayName(),
                                PaymentType = order.Status == OrderStatus.Deleted ? FxPaymentType.NoPay.DisplayName() : FxPaymentType.AfterPay.DisplayName(),
                                PayStatus = order.Status == OrderStatus.Deleted ? FxPaymentStatus.NotPaid.DisplayName() : FxPaymentStatus.PaidByClient.DisplayName()
                            });
                        }
                        else if (order is IDeliveryOrder deliveryOrder)
                        {
                            if (deliveryOrder == null || deliveryOrder.DeliveryStatus == DeliveryStatus.Closed || deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled)
                            {
                                ordersForRemove.Add(new FxOrder(fxOrderFromDb)
                                {
                                    Status = deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled ? FxOrderStatus.Canceled.DisplayName() : FxOrderStatus.Finished.DisplayName(),
                                    PaymentType = deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled ? FxPaymentType.NoPay.DisplayName() : fxOrderFromDb.PaymentType ?? FxPaymentType.AfterPay.DisplayName(),
                                    PayStatus = deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled ? FxPaymentStatus.NotPaid.DisplayName() : FxPaymentStatus.PaidByClient.DisplayName()
                                });
                            }
                        }
                    }
                }

                // Each collected entry is removed from the store right after its send call,
                // whatever the call returns. The cache is not changed here.
                foreach (var order in ordersForRemove)
                {
                    TalderoPlugin.ApiClient.SendUpdateByOrder(order);
                    FxDbOrders.Remove(order);
                }

                OrderProcessing = false;

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop SendOldOrders");
            }
            catch (Exception e)
            {
                OrderProcessing = false;
                PluginContext.Log.Error("Error send old orders.", e);
            }
        }

        /// <summary>
        /// Pushes the local state of an order to the service. It waits for ProcessIsFree and sets
        /// the busy flag. It then compares the cached entry for the order with a FxOrder rebuilt
        /// from the local order and the given fxOrder. When they are equal nothing is sent.
        /// Otherwise a reply from the service is stored in FxDbOrders and replaces the cached
        /// entry.
        /// </summary>
        public static void SendUpdateByOrder(IOrder order, FxOrder fxOrder)
        {
            try
            {
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage($"Не удалось отправить обновления по заказу {order.Number} в Food-x.\n" + _possibleReasonText, "Food-x Plugin", null);
                    return;
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start SendUpdateByOrder");

                OrderProcessing = true;

                // A cached entry matches when either its Id or its IdServer equals that of
                // fxOrder. Orders that are not yet linked can therefore still be found by the
                // service's id.
                var currentFxOrder = FxOrdersFromApi.FirstOrDefault(o => o?.Id == fxOrder?.Id || (o?.IdServer == fxOrder?.IdServer));
                // Equality is decided by FxOrder.Equals on the rebuilt order. An equal pair means
                // there is nothing to send, and the busy flag is cleared before returning.
                if (currentFxOrder != null && currentFxOrder.Equals(new FxOrder(order, fxOrder)))
                {
                    OrderProcessing = false;
                    return;
                }

                FxOrder newFxOrder;
                // With FullLog on, both objects are logged as JSON. The logged Result compares the
                // cached entry with the fxOrder argument, not with the rebuilt order used for the
                // decision above.
                if (Settings.Default.FullLog)
                {
                    var currentFxOrderString = currentFxOrder == null ? "Order not found" : JsonConvert.SerializeObject(currentFxOrder);
                    var newFxOrderString = JsonConvert.SerializeObject(fxOrder);

                    PluginContext.Log.Info("\nCurrent fxOrder:" + currentFxOrderString + "\nFxOrder:" + newFxOrderString + $"\nResult:{currentFxOrder != null && currentFxOrder.Equals(fxOrder)}");
                }

                newFxOrder = new FxOrder(order, fxOrder);
                newFxOrder = TalderoPlugin.ApiClient.SendUpdateByOrder(newFxOrder);

                if (newFxOrder != null)
                {
                    FxDbOrders.AddOrUpdate(newFxOrder);

                    // When no cached entry matched, currentFxOrder is null and Remove finds
                    // nothing, so the reply is simply appended.
                    FxOrdersFromApi.Remove(currentFxOrder);
                    FxOrdersFromApi.Add(newFxOrder);
                }

                OrderProcessing = false;

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop SendUpdateByOrder");
            }
            catch (Exception e)
            {
                OrderProcessing = false;
                PluginContext.Log.Error($"Error send update for order {order.Number} (id: {order.Id}).", e);
            }
        }

        /// <summary>
        /// Creates local orders for service orders that have none yet, then stores every linked
        /// cache entry not yet in FxDbOrders. Exceptions are logged and end the call, so any
        /// remaining orders are left for the next call.
        /// </summary>
        public static void CreateNewOrders()
        {
            try
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start CreateNewOrders");

                //get new orders from Fx Api; orders already created in iiko and queued for sending are not created again
                var waitingLinkOrders = new List<FxOrder>(FxDbOrders.GetWaitingUpdateOrders());
                // Uses a fresh list from the service, not the cache. A service order counts as new
                // when its Id is null or isn't a Guid. Orders whose IdServer is already in the
                // waiting-update queue are excluded, because CreateOrder queues the link when its
                // send fails. This keeps a second local order from being created for the same
                // service order.
                var newTalderoOrders = new List<FxOrder>(TalderoPlugin.ApiClient.GetFxOrders().Where(i => (i.Id == null || !Guid.TryParse(i.Id, out var id)) && waitingLinkOrders.All(w => w.IdServer != i.IdServer)).ToList());

                //get actual new orders from iiko
                var iikoOrders = new List<IOrder>(PluginContext.Operations.GetOrders(false, false).Where(o => !string.IsNullOrEmpty(o.TryGetOrderExternalDataByKey("Food-x card_number")) && (o.Status == OrderStatus.Bill || o.Status == OrderStatus.New) && FxOrdersFromApi.FirstOrDefault(fxO => Guid.TryParse(fxO?.Id, out var guidFx) && guidFx == o.Id) == null).ToList());

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info($"New fx orders count: {newTalderoOrders.Count}");

                foreach (var order in newTalderoOrders)
                {
                    // Gives each new service order an empty ExternalData list when it has none,
                    // before CreateOrder uses it.
                    if (order.ExternalData == null)
                        order.ExternalData = new List<ExternalData>();

                    // CreateOrder's return value is not checked. A failed order is logged inside
                    // CreateOrder and picked up again on a later call, since it is still unlinked.
                    CreateOrder(order);
                }

                // The count comes from open (New or Bill) local orders that carry card data but
                // have no cache entry with their id. The list is used only for this log line.
                if (Settings.Default.FullLog)
                    PluginContext.Log.Info($"New iiko orders count with Food-x guest: {iikoOrders?.Count}");

                //add orders with external data to db
                foreach (var fxO in FxOrdersFromApi.Where(i => i.Id != null && Guid.TryParse(i.Id, out var id) && !FxDbOrders.Contains(i)))
                {
                    FxDbOrders.AddOrUpdate(fxO);
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop CreateNewOrders");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error create new orders.", e);
            }
        }
        
        #region Creating orders by Food-x order

        /// <summary>
        /// Builds a local order from one service order and links the two. Each item with a Guid
        /// ProductId is resolved among active products, and creation stops when any product is
        /// missing or none were found. A missing or empty address picks a table order; otherwise a
        /// delivery is built. The created order and the service data are combined into a reply that
        /// is sent to the service. The method returns the created order, or null after logging on
        /// any failure.
        /// </summary>
        public static IOrder CreateOrder(FxOrder fxOrder)
        {
            try
            {
                // Track returned value if request fails
                var createdOrder = (IOrder)null;

                // Get edit session to edit order
                var editSession = PluginContext.Operations.CreateEditSession();

                // Get products from active nomenclature
                var activeProducts = PluginContext.Operations.GetActiveProducts();

                // Products found for Food-x order
                List<IProduct> products = new List<IProduct>();

                //List of Errors 
                var errorsProducts = new List<Guid>();

                // Fill list of products in order from Food-x order
                foreach (var fxItem in (fxOrder.Items ?? new List<Item>()).Where(p => Guid.TryParse(p.ProductId, out Guid result)))
                {
                    // Check for convert product id to Guid type
                    if (!Guid.TryParse(fxItem.ProductId, out Guid productId))
                        throw new Exception($"Unknow type product (failed parse to GUID) in Food-x order with id {fxOrder.IdServer}. " +
                                            $"Info about product:\n{JsonConvert.SerializeObject(fxItem, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented })}");

                    // Search products in active nomenclature
                    var product = activeProducts.FirstOrDefault(p => p.Id == productId);
                    // Missing products are collected before failing, so the log reports how many
                    // were not found rather than only the first.
                    if (product == null)
                    {
                        errorsProducts.Add(productId);
                        continue;
                    }

                    // Add product to list
                    products.Add(product);
                }

                // Stop create order if anyone product not found and write log about it
                if (errorsProducts.Count > 0)
                    throw new Exception($"{errorsProducts.Count} products not found for Food-x order with id {fxOrder.IdServer}. Order not created.");

                // Stop create order if empty product list and write log about it
                if (products.Count == 0)
                    throw new Exception($"Products for Food-x order with id {fxOrder.IdServer} not found. Order not created.");

                // Create common order or delivery order
                var isCommonOrder = fxOrder.FxAddress == null || string.IsNullOrEmpty(fxOrder.FxAddress.Address);
                // A null result from either builder becomes an exception, which the catch below
                // turns into a null return. Neither builder is retried here.
                createdOrder = !isCommonOrder ? CreateDeliveryOrder(editSession, ref products, ref fxOrder, false) ?? throw new Exception("Failed create delivery order.")
                                              : CreateCommonOrder(editSession, ref products, ref fxOrder, false) ?? throw new Exception("Failed create common order.");

                // The reply combines the created local order with the service data. Sending it is
                // what links the service order to the local one.
                var response = new FxOrder(createdOrder, fxOrder);

                PluginContext.Log.Info($"{(isCommonOrder ? "Common" : "Delivery")} order {createdOrder.Number} (id: {createdOrder.Id}) created.");

                // When the send fails, the local order already exists. Queuing the reply lets
                // CheckUpdatesOrders resend it, and lets CreateNewOrders skip this IdServer so no
                // duplicate local order is created. The method still returns null.
                var newFxOrder = TalderoPlugin.ApiClient.SendUpdateByOrder(response);
                if (newFxOrder == null)
                {
                    // The link is queued so that a later check sends it again.
                    FxDbOrders.AddOrUpdateWaitingUpdateOrder(response);
                    throw new Exception("Error sending order to Food-x.");
                }

                // Removes every cached entry with this IdServer, including the unlinked one from
                // before creation. The cache then holds only the linked reply for this service
                // order.
                FxOrdersFromApi.RemoveAll(o => o.IdServer == newFxOrder.IdServer);
                FxOrdersFromApi.Add(newFxOrder);

                // Return created order
                return createdOrder;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Error create order.", e);
                return null;
            }
        }

        /// <summary>
        /// Creates a table order from a service order. It checks the customer's name and phone,
        /// finds the table, and creates the order with the default common order type. It adds a
        /// guest, attaches card data when a card is found, requires a client, and adds the
        /// products. After submit it applies discount and payment, attaches the client and notifies
        /// staff. isRounding rounds prices, discount and payment to whole units.
        /// </summary>
        public static IOrder CreateCommonOrder(IEditSession editSession, ref List<IProduct> products, ref FxOrder fxOrder, bool isRounding = false)
        {
            IOrder createdOrder = null;

            try
            {
                #region Validation
                
                // Returning null here makes CreateOrder report a failed creation. Nothing has been
                // submitted yet, so no local order exists.
                if (string.IsNullOrEmpty(fxOrder.Customer.Name))
                {
                    PluginContext.Operations.AddErrorMessage($"Заказ Food-x {fxOrder.IdServer} не будет создан, так как не указано имя клиента.", "Food-x Plugin", null);
                    return null;
                }

                if (string.IsNullOrEmpty(fxOrder.Customer.Phone))
                {
                    PluginContext.Operations.AddErrorMessage($"Заказ Food-x {fxOrder.IdServer} не будет создан, так как не указан номер телефона клиента.", "Food-x Plugin", null);
                    return null;
                }

                #endregion

                // The table is matched by comparing Number.ToString() with TableId as text. "7"
                // matches table 7, but "07" matches nothing, and the terminal group's DefaultTable
                // is used instead. The raw TableId is also shown in the guest's name.
                var tableId = fxOrder.TableId;

                var terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
                var restaurantSecttions = PluginContext.Operations.GetRestaurantSections().Where(x => x.TerminalsGroup.Id == terminalsGroup.Id).ToList();

                ITable table = null;
                foreach (var section in restaurantSecttions)
                {
                    foreach (var sectTable in section.Tables)
                    {
                        if (sectTable.IsActive && sectTable.Number.ToString() == fxOrder.TableId)
                        {
                            table = sectTable;
                            // break leaves only the inner loop. Later sections are still scanned,
                            // so a matching active table in a later section replaces one found
                            // earlier.
                            break;
                        }
                    }
                }

                if (table == null)
                    table = terminalsGroup.DefaultTable;

                var currentUser = PluginContext.Operations.GetCurrentUser();

                var tables = new List<ITable> { table };
                var newOrder = editSession.CreateOrder(tables, currentUser);
                editSession.SetOrderType(PluginContext.Operations.GetOrderTypes().FirstOrDefault(o => o.OrderServiceType == OrderServiceTypes.Common && o.IsDefaultForServiceType), newOrder);

                // Add guest to the order
                var orderGuestStub = editSession.AddOrderGuest(fxOrder.Customer.Name + " (Стол №" + tableId + ")", newOrder);

                var items = new List<INewOrderProductItemStub>();

                // The card is looked up by phone, and only when the customer has an Id. Without a
                // card the order is created without card data and without the discount and payment
                // data tied to it.
                FxCardInfo talderoUserCard = fxOrder.Customer?.Id != null ? TalderoPlugin.ApiClient.GetUserCards(fxOrder.Customer.Phone) : null;
                if (talderoUserCard != null)
                {
                    // The stored JSON holds the service order id, the card number, the loyalty
                    // percent and a true flag. AddDiscountBeforeBillOrder later reads that flag to
                    // send this order to UpdateDiscount.
                    var externalData = new OrderExternalData(fxOrder?.IdServer, talderoUserCard?.Number, (decimal)talderoUserCard.Loyalty.DiscountPercent, true);
                    var externalDataNormalized = JsonConvert.SerializeObject(externalData);
                    // The data goes under the same card key that CheckBillOrder, UpdateDiscount
                    // and CreateNewOrders read, and is attached to this order only.
                    editSession.AddOrderExternalData("Food-x card_number", externalDataNormalized, scWideSession: false, orderPredicate: newOrder);
                }

                // The client is resolved from the service order and the card. A null client
                // abandons the edit session unsubmitted, so no local order is created.
                var client = FxClientHelper.GetClientForFxOrder(fxOrder, talderoUserCard);
                if (client == null)
                {
                    PluginContext.Operations.AddErrorMessage("Заказ от Food-x не будет создан. Не удалось найти\\создать клиента в iiko.", "Food-x Plugin", null);
                    return null;
                }

                // Adding products to new order
                if (!AddProductsToOrder(ref fxOrder, ref products, editSession, newOrder, orderGuestStub, isRounding))
                    throw new Exception("Error added products to new common order from Food-x.");

                // SubmitChanges returns the resulting entity set. Get resolves the new-order stub
                // to the created order object.
                var newSession = PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, editSession);
                createdOrder = newSession.Get(newOrder);

                OrderObserver.LastChanges.Remove(createdOrder.Id);
                OrderObserver.LastChanges.Add(createdOrder.Id, DateTime.Now);

                // Discount and payment are added after submit, each in its own session (null is
                // passed). Each gets a freshly read order, so the payment step sees the submitted
                // discount. Their results are not checked.
                TryAddDiscount(ref fxOrder, PluginContext.Operations.GetOrderById(createdOrder.Id), null, isRounding);
                TryAddPayment(ref fxOrder, PluginContext.Operations.GetOrderById(createdOrder.Id), null, isRounding);

                // Add client to order
                PluginContext.Operations.AddClientToOrder(TalderoPlugin.Credentials, createdOrder, client);

                // Add notification
                PluginContext.Operations.AddNotificationMessage($"Создан новый заказ на стол от Food-x. Номер заказа {createdOrder.Number}", "Food-x Plugin", null);

                // Return created order with products and guest
                return PluginContext.Operations.GetOrderById(createdOrder.Id);
            }
            catch (ArgumentOutOfRangeException e) when (e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", e);

                // Starts the whole creation again with a new edit session and isRounding true.
                // Item prices, discount and payment are then rounded to whole units.
                return CreateCommonOrder(PluginContext.Operations.CreateEditSession(), ref products, ref fxOrder, true);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error create common order (idServer: {fxOrder.IdServer}).", e);
                PluginContext.Operations.AddErrorMessage("Не удалось создать заказ в зале от Food-x!\n" + e.Message, "Food-x Plugin", null);

                // createdOrder is still null unless the failure came after submit. The caller
                // receives either null or the order that was already created.
                return createdOrder;
            }
        }

        /// <summary>
        /// Creates a courier delivery from a service order. The method checks the customer's name
        /// and phone, and requires a card found by phone and a client. It takes the active default
        /// courier order type, sets cooking time to now, and builds an address on a looked-up
        /// street. It then adds a guest, the products and the card data, submits, applies discount
        /// and payment, and notifies staff.
        /// </summary>
        public static IOrder CreateDeliveryOrder(IEditSession editSession, ref List<IProduct> products, ref FxOrder fxOrder, bool isRounding = false)
        {
            IOrder createdOrder = null;

            try
            {
                #region Validation
                if (string.IsNullOrEmpty(fxOrder.Customer.Name))
                {
                    PluginContext.Operations.AddErrorMessage($"Доставка Food-x {fxOrder.IdServer} не будет создана, так как не указано имя клиента.", "Food-x Plugin", null);
                    return null;
                }

                if (string.IsNullOrEmpty(fxOrder.Customer.Phone))
                {
                    PluginContext.Operations.AddErrorMessage($"Доставка Food-x {fxOrder.IdServer} не будет создана, так как не указан номер телефона клиента.", "Food-x Plugin", null);
                    return null;
                }
                #endregion

                #region Prepare data for order

                var currentUser = PluginContext.Operations.GetCurrentUser();
                var defaultDeliveryOrderType = PluginContext.Operations.GetOrderTypes().FirstOrDefault(t => t.IsActive && t.IsDefaultForServiceType && t.OrderServiceType == OrderServiceTypes.DeliveryByCourier);

                var cookingDate = DateTime.Now;
                // Example: a configured self-service duration of 30 minutes sets the estimated
                // completion to now plus 30 minutes. Missing settings use now plus 15.
                var streetSettlementTime = PluginContext.Operations.SymeVoDeliverySettings()?.SelfServiceDeliveryDuration?.TotalMinutes;

                double minMinetsSelfOrder = streetSettlementTime.HasValue ? streetSettlementTime.Value : 15;

                var estimatedCompletionTime = cookingDate.AddMinutes(minMinetsSelfOrder);

                var talderoUserCard = TalderoPlugin.ApiClient.GetUserCards(fxOrder.Customer.Phone);

                #endregion

                #region Client

                // Unlike table orders, a delivery is not created at all without a card.
                if (talderoUserCard == null)
                {
                    PluginContext.Operations.AddErrorMessage("Не найден, либо не указан гость в заказе от Food-x. Доставка не будет создана.", "Food-x Plugin", null);
                    PluginContext.Log.Error($"Customer not set in Food-x order (id: {fxOrder.IdServer}). Delivery order will not be created.");

                    return null;
                }

                var client = FxClientHelper.GetClientForFxOrder(fxOrder, talderoUserCard);
                if (client == null)
                {
                    PluginContext.Operations.AddErrorMessage("Не удалось добавить гостя в заказ от Food-x. Доставка не будет создана.", "Food-x Plugin", null);
                    PluginContext.Log.Error($"Failed added client to iiko order by Food-x order (id: {fxOrder.IdServer}). Delivery order will not be created.");
                    return null;
                }

                #endregion

                #region Addresses

                var fxAddressString = fxOrder.FxAddress != null && !string.IsNullOrEmpty(fxOrder.FxAddress.Address) ? fxOrder.FxAddress.Address : null;

                // The street is the first result of a weak search for a fixed pattern. The
                // service's address text is not matched to a street but kept in AdditionalInfo.
                // First throws when the search finds nothing, and the catch below reports that as
                // a failed delivery.
                var streets = PluginContext.Operations.SearchStreets("----------", SearchType.Weak, StreetFields.Search, null);
                IStreet streetCash = streets.First();

                // CreateOrder picks this path only when FxAddress is set with a non-empty Address.
                // House and Flat fall back to "1" when the service leaves them empty.
                var address = new AddressDto
                {
                    StreetId = streetCash.Id,
                    House = string.IsNullOrEmpty(fxOrder.FxAddress.House) ? "1" : fxOrder.FxAddress.House,
                    Building = null,
                    Doorphone = null,
                    Entrance = null,
                    Flat = string.IsNullOrEmpty(fxOrder.FxAddress.Flat) ? "1" : fxOrder.FxAddress.Flat,
                    Floor = null,
                    AdditionalInfo = !string.IsNullOrEmpty(fxAddressString) ? fxAddressString : string.Empty
                };

                #endregion

                var deliveryOrder = editSession.CreateDeliveryOrder(
                    null,
                    cookingDate,
                    fxOrder.Customer.Phone,
                    address,
                    estimatedCompletionTime,
                    defaultDeliveryOrderType,
                    client,
                    currentUser,
                    null,
                    false);        

                // Validation has already rejected an empty name, so the fixed fallback name is
                // used only when Customer is null here.
                var deliveryOrderGuestStub = editSession.AddOrderGuest(fxOrder.Customer?.Name ?? "Гость Food-x", deliveryOrder);

                // A false result means AddProductsToOrder already logged and showed the error. The
                // throw only stops this delivery before anything is submitted.
                if (!AddProductsToOrder(ref fxOrder, ref products, editSession, deliveryOrder, deliveryOrderGuestStub, isRounding))
                    throw new Exception("Error added products to new delivery order from Food-x.");

                // The card data is queued after the products, with the same flag as for table
                // orders, and is submitted with them.
                var externalData = new OrderExternalData(fxOrder?.IdServer, talderoUserCard?.Number, (decimal)talderoUserCard.Loyalty.DiscountPercent, true);
                var externalDataNormalized = JsonConvert.SerializeObject(externalData);
                editSession.AddOrderExternalData("Food-x card_number", externalDataNormalized, scWideSession: false, orderPredicate: deliveryOrder);

                // One submit creates the delivery together with its guest, items, modifiers and
                // card data.
                var currentSession = PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, editSession);
                createdOrder = currentSession.Get(deliveryOrder);

                OrderObserver.LastChanges.Remove(createdOrder.Id);
                OrderObserver.LastChanges.Add(createdOrder.Id, DateTime.Now);

                TryAddDiscount(ref fxOrder, PluginContext.Operations.GetOrderById(createdOrder.Id), null, isRounding);
                TryAddPayment(ref fxOrder, PluginContext.Operations.GetOrderById(createdOrder.Id), null, isRounding);

                PluginContext.Operations.AddNotificationMessage($"Создан новый заказ доставки от Food-x. Номер заказа {createdOrder.Number}", "Food-x Plugin", null);
                return createdOrder;
            }
            catch (ArgumentOutOfRangeException e) when (e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", e);

                // Starts the whole delivery creation again with a new session and whole-unit
                // rounding.
                return CreateDeliveryOrder(PluginContext.Operations.CreateEditSession(), ref products, ref fxOrder, true);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Error create delivery order (idServer: {fxOrder.IdServer}).", e);
                PluginContext.Operations.AddErrorMessage("Не удалось создать доставку от Food-x!\n" + e.Message, "Food-x Plugin", null);
                return createdOrder;
            }
        }

        /// <summary>
        /// Queues every item with a Guid ProductId on the new order. The product must be in the
        /// pre-resolved list and included in a menu section of the host terminal group. Products
        /// without a template become plain lines with automatically chosen modifiers; templated
        /// ones become compound lines. Any exception is logged, shown to the user and turned into
        /// false. The session is then never submitted, because both callers throw on false.
        /// </summary>
        public static bool AddProductsToOrder(ref FxOrder fxOrder, ref List<IProduct> products, IEditSession editSession, INewOrderStub newOrderStub, INewOrderGuestItemStub orderGuestItemStub, bool isRounding = false)
        {
            try
            {
                var restaurantSection = PluginContext.Operations.GetTerminalsGroupRestaurantSections(PluginContext.Operations.GetHostTerminalsGroup()).ToList();
                var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

                foreach (var item in fxOrder.Items.Where(p => Guid.TryParse(p.ProductId, out Guid result)))
                {
                    if (!Guid.TryParse(item.ProductId, out Guid fxItemId))
                        throw new Exception($"Incorect product id in Food-x order. Product id: {item.Id}. Order in Food-x: {fxOrder.IdServer} (id: {fxOrder.Id})");

                    var product = products.FirstOrDefault(p => p.Id == fxItemId) ?? throw new Exception($"Product with id {fxItemId} not found to list active products. Order not created");

                    var size = product?.Scale?.DefaultSize;
                    var templateCompoundItem = product?.Template;

                    // A product passes when its list of included menu sections contains the id of
                    // at least one restaurant section of the host terminal group. Otherwise it
                    // counts as excluded from the menu, which aborts the order.
                    if (restaurantSection.FirstOrDefault(i => product.TryGetIncludedInMenuSections()?.FirstOrDefault(s => s.Id == i.Id) != null) == null)
                        throw new Exception($"Product “{product.Name}” ({product.Id}) is excluded from menu");

                    // Example: a price of 149.999 becomes 150.00, and 149.4 becomes 149 when
                    // isRounding is true. A zero, negative or missing price becomes null, so the
                    // platform's own price is used.
                    var minimumPrice = isRounding ? Math.Round(item?.Price ?? 0) : Math.Round(item?.Price ?? 0, 2);

                    decimal? price = minimumPrice > 0 ? minimumPrice : (decimal?)null;

                    if (templateCompoundItem == null)
                    {
                        var productStub = editSession.AddOrderProductItem(
                            amount: item.Amount,
                            product: product,
                            order: newOrderStub,
                            guest: orderGuestItemStub,
                            size: size,
                            course: OrderItemCourse.Unknown,
                            price: price);

                        // Modifiers are filled on the new plain line from the product's required
                        // and default modifiers, since the service item supplies only product,
                        // size, amount and price here.
                        FillOrderItemModifiers(new ProductItem(product.Id, size?.Id, item.Amount, null, null, null, item?.Price), editSession, newOrderStub, productStub, priceCategory);
                    }
                    else
                        AddedCompoundItem(product, templateCompoundItem, orderGuestItemStub, newOrderStub, priceCategory, editSession, item, isRounding);
                }

                return true;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error added products to order.", ex);
                PluginContext.Operations.AddErrorMessage("Не удалось добавить продукты в новый заказ от Food-x!", "Food-x Plugin", null);
                return false;
            }
        }

        /// <summary>
        /// Chooses modifiers for a line automatically. For each group with a maximum above zero, it
        /// adds every item that has a default or minimum amount and tops the group up to its
        /// minimum. Simple modifiers are treated the same way against the sum of their minimums.
        /// The GetProduct*Modifiers helpers then add any required modifier still missing. Each
        /// entry is added to the line, and the line gets a comment asking staff to confirm the
        /// modifiers with the customer.
        /// </summary>
        internal static void FillOrderItemModifiers(ProductItem item, IEditSession session,
            IOrderStub orderStub, IOrderProductItemStub productStub, IPriceCategory priceCategory)
        {
            var product = PluginContext.Operations.TryGetProductById(item.ProductId);
            var availableSimpleModifiers = product?.GetSimpleModifiers(priceCategory)?.Where(m => m.MaximumAmount > 0)?.ToList() ?? new List<ISimpleModifier>();
            var availableGroupModifiers = product?.GetGroupModifiers(priceCategory)?.Where(m => m.MaximumAmount > 0)?.ToList() ?? new List<IGroupModifier>();

            var cookingItem = productStub as IOrderCookingItemStub;

            item.SimpleModifiers ??= new List<ProductSimpleModifier>();
            item.GroupModifiers ??= new List<ProductGroupModifier>();

            foreach (var requiredGroupModifier in availableGroupModifiers)
            {
                foreach (var requiredGroupModifierModifier in requiredGroupModifier.Items)
                {
                    if (requiredGroupModifierModifier.DefaultAmount > 0)
                    {
                        item.GroupModifiers.Add(new ProductGroupModifier(requiredGroupModifierModifier.Product.Id, requiredGroupModifier.ProductGroup.Id, requiredGroupModifierModifier.DefaultAmount));
                    }
                    else if (requiredGroupModifierModifier.MinimumAmount > 0)
                    {
                        item.GroupModifiers.Add(new ProductGroupModifier(requiredGroupModifierModifier.Product.Id, requiredGroupModifier.ProductGroup.Id, requiredGroupModifierModifier.MinimumAmount));
                    }
                }

                foreach (var modifier in requiredGroupModifier.Items)
                {
                    // Example for a group with minimum 2 and items A (maximum 1) and B (maximum
                    // 3), neither with a default. At A the gathered sum is 0, so 2 are missing,
                    // capped at 1, and A gets 1. At B the sum is 1, so 1 is missing and B gets 1.
                    // Result: A 1, B 1.
                    if (item.GroupModifiers.Select(x => x.Amount).Sum() < requiredGroupModifier.MinimumAmount)
                    {
                        var amountLeftToFill = requiredGroupModifier.MinimumAmount - item.GroupModifiers.Select(x => x.Amount).Sum();
                        amountLeftToFill = amountLeftToFill > modifier.MaximumAmount ? modifier.MaximumAmount : amountLeftToFill;
                        if (amountLeftToFill > 0)
                        {
                            // Replacing the item's earlier entry keeps a modifier from being
                            // listed twice when the top-up raises its amount.
                            item.GroupModifiers.RemoveAll(x => x.ProductId == modifier.Product.Id);
                            item.GroupModifiers.Add(new ProductGroupModifier(modifier.Product.Id, requiredGroupModifier.ProductGroup.Id, amountLeftToFill));
                        }
                    }
                }
            }

            foreach (var modifier in availableSimpleModifiers)
            {
                if (modifier.DefaultAmount > 0)
                {
                    item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, modifier.DefaultAmount));
                }
                else if (modifier.MinimumAmount > 0)
                {
                    item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, modifier.MinimumAmount));
                }

                // Example: X and Y each have minimum 1 and no default, with maximums 2 and 1. X is
                // added with 1, and the total 1 is below the combined minimum 2, so X is topped up
                // to 1 again. Y then adds 1 and the total reaches 2.
                if (item.SimpleModifiers.Select(x => x.Amount).Sum() < availableSimpleModifiers.Select(x => x.MinimumAmount).Sum())
                {
                    var amountLeftToFill = availableSimpleModifiers.Select(x => x.MinimumAmount).Sum() - item.SimpleModifiers.Select(x => x.Amount).Sum();
                    amountLeftToFill = amountLeftToFill > modifier.MaximumAmount ? modifier.MaximumAmount : amountLeftToFill;
                    if (amountLeftToFill > 0)
                    {
                        item.SimpleModifiers.RemoveAll(x => x.ProductId == modifier.Product.Id);
                        item.SimpleModifiers.Add(new ProductSimpleModifier(modifier.Product.Id, amountLeftToFill));
                    }
                }
            }

            // Simple modifiers
            var modifiers = GetProductSimpleModifiers(item.SimpleModifiers, product, priceCategory);
            // GetProductSimpleModifiers appends required simple modifiers that are not yet listed,
            // then each entry is added to the line at price 0.
            foreach (var modifier in modifiers)
            {
                FillOrderItemsSimpleModifier(modifier, session, orderStub, productStub);
            }

            // Group modifiers

            var groupModifiers = GetProductGroupModifiers(item.GroupModifiers, product, priceCategory);
            foreach (var modifier in groupModifiers)
            {
                FillOrderItemsGroupModifier(modifier, session, orderStub, productStub);
            }

            // && binds tighter than ||, so the note is set when the product has any available
            // simple modifier, or when it has group modifiers and the stub is a cooking item.
            if (availableSimpleModifiers.Count > 0 || availableGroupModifiers.Count > 0 && cookingItem != null)
            {
                session.ChangeOrderItemComment("УТОЧНИТЬ У КЛИЕНТА, КАКОЙ МОДИФИКАТОР ДОЛЖЕН БЫТЬ. В заказ добавлено блюдо со случайными модификаторами.", orderStub, cookingItem);
            }
        }

        /// <summary>
        /// Appends each required simple modifier (minimum above 0) that the list does not already
        /// contain, at its default amount when above zero and otherwise at its minimum. A null list
        /// is replaced with a new one; a given list is changed in place and returned.
        /// </summary>
        private static List<ProductSimpleModifier> GetProductSimpleModifiers(List<ProductSimpleModifier> modifiers, IProduct product, IPriceCategory priceCategory)
        {
            // Required simple modifiers
            if (modifiers == null)
            {
                modifiers = new List<ProductSimpleModifier>();
            }

            var simpleModifiers = product
                .GetSimpleModifiers(priceCategory)
                ?.Where(x => x.MinimumAmount > 0 && modifiers.All(y => y.ProductId != x.Product.Id))
                .ToList();
            if (simpleModifiers is {Count: > 0})
            {
                modifiers.AddRange(simpleModifiers.Select(x =>
                    new ProductSimpleModifier(x.Product.Id, x.DefaultAmount > 0 ? x.DefaultAmount : x.MinimumAmount)));
            }

            return modifiers;
        }

        /// <summary>
        /// For each required group none of whose items is already listed, appends exactly one item.
        /// Groups that already have any listed item are left as they are.
        /// </summary>
        private static List<ProductGroupModifier> GetProductGroupModifiers(List<ProductGroupModifier> modifiers, IProduct product, IPriceCategory priceCategory)
        {
            // Required group modifiers
            if (modifiers == null)
            {
                modifiers = new List<ProductGroupModifier>();
            }

            var groupModifiers = product
                .GetGroupModifiers(priceCategory)?
                .Where(x => x.MinimumAmount > 0 && x.Items.All(z => modifiers.All(y => y.ProductId != z.Product.Id))).ToList();
            if (groupModifiers is { Count: > 0 })
            {
                foreach (var requiredGroupModifier in groupModifiers)
                {
                    // Picks the first item with the group's smallest DefaultAmount. Example: items
                    // with defaults 0 and 1 give the 0 item, and since its default is not above
                    // zero it is added at the group's minimum amount.
                    var requiredGroupModifierModifier = requiredGroupModifier.Items.First(x => x.DefaultAmount == requiredGroupModifier.Items.Min(z => z.DefaultAmount));
                    modifiers.Add(new ProductGroupModifier(requiredGroupModifierModifier.Product.Id, requiredGroupModifier.ProductGroup.Id, requiredGroupModifierModifier.DefaultAmount > 0 ? requiredGroupModifierModifier.DefaultAmount : requiredGroupModifier.MinimumAmount));
                }
            }

            return modifiers;
        }

        /// <summary>
        /// Adds one simple modifier to a plain line at price 0. A modifier product that no longer
        /// exists is logged and skipped with false, and the rest of the line is still built.
        /// </summary>
        private static bool FillOrderItemsSimpleModifier(ProductSimpleModifier modifier, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            if (modifierProduct == null)
            {
                var msg = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(msg);

                return false;
            }

            session.AddOrderModifierItem(modifier.Amount, modifierProduct, null, orderStub, productStub, null, 0);
            return true;
        }

        /// <summary>
        /// Needs both the modifier product and its group to exist. Either lookup failing logs the
        /// id and skips this modifier.
        /// </summary>
        private static bool FillOrderItemsGroupModifier(ProductGroupModifier modifier, IEditSession session, IOrderStub orderStub, IOrderProductItemStub productStub)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.ProductId);
            if (modifierProduct == null)
            {
                var msg = $"Modifier with ID {modifier.ProductId} not found.";
                PluginContext.Log.Error(msg);

                return false;
            }

            var modifierProductGroup = PluginContext.Operations.TryGetProductGroupById(modifier.GroupId);
            if (modifierProductGroup == null)
            {
                var msg = $"Modifier group with ID {modifier.GroupId} not found.";
                PluginContext.Log.Error(msg);

                return false;
            }

            session.AddOrderModifierItem(modifier.Amount, modifierProduct, modifierProductGroup, orderStub, productStub, null, 0);
            return true;
        }

        /// <summary>
        /// Adds a compound line: an empty compound item, then the primary component at the item's
        /// rounded price, then the amount. Required simple and group modifiers follow, and each
        /// Fill overload decides whether a modifier goes on the compound item or on the primary
        /// component. A staff note is added when the template has common modifiers.
        /// </summary>
        private static void AddedCompoundItem(IProduct product, ICompoundItemTemplate compoundItemTemplate, IOrderGuestItemStub guest,
            IOrderStub order, IPriceCategory priceCategory, IEditSession editSession, Item item, bool isRounding = false)
        {
            // Group modifiers
            var commonRequiredGroupModifiers = compoundItemTemplate?.GetCommonGroupModifiers(priceCategory)?.Where(i => i.MaximumAmount > 0).ToList()
                                               ?? new List<IGroupModifier>();

            // Simple modifiers
            var commonRequiredSimpleModifiers = compoundItemTemplate?.GetCommonSimpleModifiers(priceCategory)?.Where(i => i.MaximumAmount > 0 && i.MinimumAmount >= 1).ToList()
                                                ?? new List<ISimpleModifier>();

            // Get size from product which use template
            var size = product.Template != null ? product.Template.Scale.DefaultSize : product?.Scale.DefaultSize;

            // Add empty compound item to the order
            var compoundProductStub = editSession.AddOrderCompoundItem(product, order, guest, size: size, course: OrderItemCourse.Unknown);

            // Unlike plain lines, a zero or missing price is passed as 0 rather than null.
            var minimumPrice = isRounding ? Math.Round(item?.Price ?? 0) : Math.Round(item?.Price ?? 0, 2);
            
            // Add primary component to compound item
            var primaryComponent = editSession.AddPrimaryComponent(product, order, compoundProductStub, minimumPrice);

            // Change amount of primary component
            editSession.ChangeOrderCookingItemAmount(item.Amount, compoundProductStub as IOrderCookingItemStub, order);

            var modifiers = GetProductSimpleModifiers(product, priceCategory);
            foreach (var modifier in modifiers)
            {
                FillOrderItemsSimpleModifier(modifier, product, editSession, primaryComponent, order, compoundProductStub, priceCategory); 
            }

            var groupModifiers = GetProductGroupModifiers(product, priceCategory);
            foreach (var modifier in groupModifiers)
            {
                FillOrderItemsGroupModifier(modifier, product, editSession, primaryComponent, order, compoundProductStub, priceCategory);
            }

            // The note depends on the template's common modifiers: groups with a maximum above 0,
            // or simple modifiers with a maximum above 0 and a minimum of at least 1.
            if (commonRequiredSimpleModifiers.Count > 0 || commonRequiredGroupModifiers.Count > 0)
            {
                editSession.ChangeOrderItemComment("УТОЧНИТЬ У КЛИЕНТА, КАКОЙ МОДИФИКАТОР ДОЛЖЕН БЫТЬ. В заказ добавлено блюдо со случайными модификаторами.", order, compoundProductStub as IOrderCookingItemStub);
            }
        }

        /// <summary>
        /// Queues a copy of a compound line with the same product, size, amount and
        /// primary-component price. Of the product's required modifiers, only those still on the
        /// old primary component are copied, with their old amount and result sum. Returns true
        /// when at least one modifier was added. The caller deletes the old line in the same
        /// session.
        /// </summary>
        private static bool UpdateCompoundItem(IOrder order, IPriceCategory priceCategory, IOrderGuestItem guest, IOrderCompoundItem compoundItem, IEditSession editSession)
        {
            var result = false;

            var product = compoundItem.PrimaryComponent.Product;
            // Add empty compound item to the order
            var compoundProductStub = editSession.AddOrderCompoundItem(product, PluginContext.Operations.GetOrderById(order.Id), guest, compoundItem.Size, course: OrderItemCourse.Unknown);

            // Add primary component to compound item
            var primaryComponent = editSession.AddPrimaryComponent(product, PluginContext.Operations.GetOrderById(order.Id), compoundProductStub, compoundItem.PrimaryComponent.ResultSum);

            // Change amount of primary component
            editSession.ChangeOrderCookingItemAmount(compoundItem.Amount, compoundProductStub as IOrderCookingItemStub, order);
            foreach (var modifier in GetProductSimpleModifiers(product, priceCategory))
            {
                var currentSimpleModifier = compoundItem.PrimaryComponent.Modifiers.FirstOrDefault(x => !x.Deleted && x.Product.Id == modifier.Product.Id);
                if (currentSimpleModifier != null)
                {
                    // The (int) cast truncates, so an amount of 1.5 becomes 1. A result sum of 0
                    // is treated as "no price", and the Fill method falls back to the modifier
                    // product's price.
                    if (FillOrderItemsSimpleModifier(modifier, product, editSession, primaryComponent, order, compoundProductStub, priceCategory, (int)currentSimpleModifier.Amount, currentSimpleModifier.ResultSum))
                        result = true;
                }
            }

            foreach (var modifier in GetProductGroupModifiers(product, priceCategory))
            {
                var currentGroupModifier = compoundItem.PrimaryComponent.Modifiers.FirstOrDefault(x => !x.Deleted && x.Product.Id == modifier.Product.Id);
                if (currentGroupModifier != null)
                {
                    if (FillOrderItemsGroupModifier(modifier, product, editSession, primaryComponent, order, compoundProductStub, priceCategory, (int)currentGroupModifier.Amount, currentGroupModifier.ResultSum))
                        result = true;
                }
            }

            return result;            
        }

        /// <summary>
        /// Returns the product's simple modifiers with a minimum above zero. The list it checks
        /// against starts empty, so each such modifier is returned.
        /// </summary>
        private static List<ISimpleModifier> GetProductSimpleModifiers(IProduct product, IPriceCategory priceCategory)
        {
            var modifiers = new List<ISimpleModifier>();

            // Required simple modifiers
            var simpleModifiers = product
                .GetSimpleModifiers(priceCategory)
                ?.Where(x => x.MinimumAmount > 0 && modifiers.All(y => y.Product.Id != x.Product.Id))
                .ToList();
            if (simpleModifiers is {Count: > 0})
            {
                modifiers.AddRange(simpleModifiers);
            }

            return modifiers;
        }

        /// <summary>
        /// Returns every item of each required group that has at least one item with a default
        /// amount above zero. Required groups without such an item contribute nothing.
        /// </summary>
        private static List<IChildModifier> GetProductGroupModifiers(IProduct product, IPriceCategory priceCategory)
        {
            var modifiers = new List<IChildModifier>();

            // Required group modifiers
            var groupModifiers = product
                .GetGroupModifiers(priceCategory)?
                .Where(x => x.MinimumAmount > 0).ToList();
            foreach (var groupModifier in groupModifiers.Where(x => x.Items.Any(t => t.DefaultAmount > 0)))
            {
                foreach (var groupItem in groupModifier.Items)
                {
                    modifiers.Add(groupItem);
                }
            }

            return modifiers;
        }

        /// <summary>
        /// Applies discount and payments to a linked local order while it is still New. A non-Guid
        /// Id, a missing order or any other status leaves it alone. Payments are added to a freshly
        /// read order, so the discount submitted just before is already on it.
        /// </summary>
        public static void AddPaymentToOrder(ref FxOrder fxOrder)
        {
            if (!Guid.TryParse(fxOrder.Id, out Guid resultConvert))
                return;

            IOrder order = PluginContext.Operations.TryGetOrderById(resultConvert);

            if (order is null || order.Status != OrderStatus.New)
                return;

            TryAddDiscount(ref fxOrder, order, null);
            TryAddPayment(ref fxOrder, PluginContext.Operations.TryGetOrderById(resultConvert), null);
        }

        /// <summary>
        /// Places one simple modifier on a compound line. Common modifiers, from the product plus
        /// the template's common set, go on the compound item. The template's splittable ones go on
        /// the primary component. A modifier in neither list is not added, and the method returns
        /// false.
        /// </summary>
        private static bool FillOrderItemsSimpleModifier(ISimpleModifier modifier, IProduct product, IEditSession session,
          IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound,
          IPriceCategory priceCategory, int amount = 0, decimal price = 0)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);

            var commonSimpleModifiers = new List<ISimpleModifier>(product.GetSimpleModifiers(priceCategory));
            var splittableSimpleModifiers = new List<ISimpleModifier>();

            if (product.Template != null)
            {
                var commonTrySimpleModifiers = PluginContext.Operations.GetCommonSimpleModifiers(product.Template, priceCategory);
                commonSimpleModifiers.AddRange(commonTrySimpleModifiers);

                var splittableTrySimpleModifiers = PluginContext.Operations.GetSplittableSimpleModifiers(product.Template, priceCategory);
                splittableSimpleModifiers.AddRange(splittableTrySimpleModifiers);
            }

            // Zero means "not given": AddedCompoundItem passes none, so a modifier with minimum 1
            // is added once at its product's list price. UpdateCompoundItem passes the old amount
            // and sum instead.
            amount = amount != 0 ? amount : modifier.MinimumAmount;
            price = price != 0 ? price : modifier.Product.Price;

            if (product == null || primaryComponent == null || modifierProduct == null)
                return false;

            if (commonSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
                session.AddOrderModifierItem(amount, modifierProduct, null, orderStub, cookingItemCompound, null, price);
            
            else if (splittableSimpleModifiers.Any(m => m.Product.Id == modifierProduct.Id))
                session.AddOrderModifierItem(amount, modifierProduct, null, orderStub, primaryComponent, null, price);

            else
                return false;

            return true;
        }

        /// <summary>
        /// Group version of the placement above. The group handed to the platform is the modifier
        /// product's parent.
        /// </summary>
        private static bool FillOrderItemsGroupModifier(IChildModifier modifier, IProduct product, IEditSession session,
            IOrderCompoundItemComponentStub primaryComponent, IOrderStub orderStub, IOrderCompoundItemStub cookingItemCompound,
            IPriceCategory priceCategory, int amount = 0, decimal price = 0)
        {
            var modifierProduct = PluginContext.Operations.TryGetProductById(modifier.Product.Id);

            var commonGroupModifiers = new List<IGroupModifier>(product.GetGroupModifiers(priceCategory));
            var splittableGroupModifiers = new List<IGroupModifier>();

            if (product.Template != null)
            {
                var commonTryGroupModifiers = PluginContext.Operations.GetCommonGroupModifiers(product.Template, priceCategory);
                commonGroupModifiers.AddRange(commonTryGroupModifiers);

                var splittableTryGroupModifiers = PluginContext.Operations.GetSplittableGroupModifiers(product.Template, priceCategory);
                splittableGroupModifiers.AddRange(splittableTryGroupModifiers);
            }

            amount = amount != 0 ? amount : modifier.MinimumAmount;
            price = price != 0 ? price : modifier.Product.Price;

            var modifierProductGroup = modifierProduct.TryGetParent();

            if (product == null || primaryComponent == null || modifierProduct == null)
                return false;

            if (commonGroupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
                session.AddOrderModifierItem(amount, modifierProduct, modifierProductGroup, orderStub, cookingItemCompound, null, price);

            else if (splittableGroupModifiers.Any(m => m.Items.Any(cm => cm.Product.Id == modifierProduct.Id)))
                session.AddOrderModifierItem(amount, modifierProduct, modifierProductGroup, orderStub, primaryComponent, null, price);

            else
                return false;

            return true;
        }

        /// <summary>
        /// Sets the order's flexible discount to fxOrder.DiscountSum. It returns false when the
        /// discount type is missing, the sum is not above zero, or a precheck is printed (the user
        /// is then warned). It returns true when an equal discount is already applied or the new
        /// one was queued. Any other flexible discount is replaced. With a null session, which is
        /// what every caller here passes, it creates one and submits it itself.
        /// </summary>
        private static bool TryAddDiscount(ref FxOrder fxOrder, IOrder order, IEditSession editSession, bool isRounding = false)
        {
            bool result;

            try
            {
                var flexibleDiscountType = PluginContext.Operations.GetDiscountTypeById(Settings.Default.FlexibleDiscountId);

                if (flexibleDiscountType is null || fxOrder.DiscountSum <= 0)
                    return false;

                // A caller that passes its own session is left to submit it. Only a session
                // created here is submitted here.
                var flagSubmitChanges = editSession == null;
                var flagCantEditing = false;

                if (editSession == null)
                    editSession = PluginContext.Operations.CreateEditSession();

                var resultSum = isRounding ? Math.Round(fxOrder.DiscountSum) : Math.Round(fxOrder.DiscountSum, 2);

                // Example: a DiscountSum of 99.999 rounds to 100.00. An applied flexible discount
                // of exactly 100.00 means nothing to do, and the method reports success.
                if (order.AppliedDiscounts.Any(d => d.Discount.DiscountType.Id == flexibleDiscountType.Id && d.DiscountSum == resultSum))
                    return true;

                var currentDiscount = order.AppliedDiscounts.FirstOrDefault(d => d.Discount.DiscountType.Id == Settings.Default.FlexibleDiscountId);
                // A printed precheck blocks editing, so the discount is not touched until the bill
                // is cancelled.
                flagCantEditing = order.BillTime is null ? false : true;

                if (flagCantEditing)
                {
                    PluginContext.Operations.AddWarningMessage($"Для применения скидки к заказу {order.Number} отмените пречек.", "Food-x Plugin", null);
                    return false;
                }

                if (currentDiscount != null)
                    editSession.DeleteDiscount(currentDiscount.Discount, PluginContext.Operations.GetOrderById(order.Id));

                editSession.AddFlexibleSumDiscount(resultSum, flexibleDiscountType, PluginContext.Operations.GetOrderById(order.Id));

                if (flagSubmitChanges && !flagCantEditing)
                    PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, editSession);

                result = true;
            }
            catch (ArgumentOutOfRangeException e) when (e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add discount. Change sum for add and trying again.", e);

                // Re-reads the order and retries with whole-unit rounding. The nested call creates
                // and submits its own session, and the failed one is dropped.
                result = TryAddDiscount(ref fxOrder, PluginContext.Operations.GetOrderById(order.Id), null, true);
            }
            return result;
        }

        /// <summary>
        /// Adds up to two external payments. The first is fxOrder.ResultSum, added when the service
        /// reports the order as paid and no payment of that type is recorded. The second is
        /// BonusSum, added when it is above zero. It does nothing when the local order already has
        /// the first payment type or is not New. The records are kept in fxOrder.Payments and it
        /// submits its own session. Returns true when a payment was queued.
        /// </summary>
        private static bool TryAddPayment(ref FxOrder fxOrder, IOrder order, IEditSession editSession, bool isRounding = false)
        {
            bool result;
            try
            {
                if (order.Payments.FirstOrDefault(p => p.Type.Id == TalderoPlugin.FxPayment.Id) is object)
                    return false;

                var flagSubmitChanges = editSession == null;
                var flagHasChanges = false;

                if (editSession == null)
                    editSession = PluginContext.Operations.CreateEditSession();

                INewPaymentItemStub newPaymentItemStub = null;
                var fxPayments = fxOrder.Payments == null ? new List<FxPayment>() : new List<FxPayment>(fxOrder.Payments);

                // The main payment requires a service pay status of paid by client or paid by
                // admin.
                var okArgs = (fxOrder.PayStatus == FxPaymentStatus.PaidByClient.DisplayName() || fxOrder.PayStatus == FxPaymentStatus.PaidByAdmin.DisplayName())
                             && (fxOrder.PaymentType == FxPaymentType.Prepay.DisplayName() || fxOrder.PayStatus != FxPaymentStatus.NotPaid.DisplayName());

                if (order.Status != OrderStatus.New)
                    return false;

                // A record of this payment type in fxOrder.Payments prevents adding it again, even
                // when no such payment is on the local order.
                if (fxPayments.FirstOrDefault(p => p.PaymentTypeId == TalderoPlugin.FxPayment.Id.ToString()) is null && okArgs)
                {
                    var discPayment = new FxPayment
                    {
                        Id = Guid.NewGuid().ToString(),
                        PaymentTypeId = TalderoPlugin.FxPayment.Id.ToString(),
                        Type = fxOrder.PaymentType,
                        Status = fxOrder.PayStatus
                    };

                    PluginContext.Log.Warn($"Discount for order {order.Number} ({order.Id}) - {fxOrder.DiscountSum}");

                    // Example: a ResultSum of 450.004 becomes 450.00, or 450 when isRounding is
                    // true. The full result sum is entered as one payment.
                    var exactSum = isRounding ? Math.Round(fxOrder.ResultSum) : Math.Round(fxOrder.ResultSum, 2);

                    // The same new Guid becomes both the payment record's Id and the id of the
                    // external payment item, which ties the record to the local payment.
                    newPaymentItemStub = editSession.AddExternalPaymentItem(Guid.Parse(discPayment.Id), exactSum, true, null, null, TalderoPlugin.FxPayment, order) ?? throw new Exception("Error add payment to order.");
                    fxPayments.Add(discPayment);
                    flagHasChanges = true;
                }

                if (fxPayments.FirstOrDefault(p => p.PaymentTypeId == TalderoPlugin.FxExternalBonusPayment.Id.ToString()) is null && fxOrder.BonusSum > 0)
                {
                    var bonusPayment = new FxPayment
                    {
                        Id = Guid.NewGuid().ToString(),
                        PaymentTypeId = TalderoPlugin.FxExternalBonusPayment.Id.ToString(),
                        Type = fxOrder.PaymentType,
                        Status = fxOrder.PayStatus
                    };

                    PluginContext.Log.Warn($"Bonus to spent for order {order.Number} ({order.Id}) - {fxOrder.BonusSum}");

                    // The bonus amount is passed without rounding.
                    newPaymentItemStub = editSession.AddExternalPaymentItem(Guid.Parse(bonusPayment.Id), fxOrder.BonusSum, true, null, null, TalderoPlugin.FxExternalBonusPayment, order) ?? throw new Exception("Error add bonus to order.");
                    fxPayments.Add(bonusPayment);
                    flagHasChanges = true;
                }

                // Written back through ref, so the caller's fxOrder carries the payment records
                // into the update sent afterwards.
                fxOrder.Payments = new List<FxPayment>(fxPayments);
                
                if (flagSubmitChanges && flagHasChanges)
                    PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, editSession);

                // Either payment being queued makes the result true, because the stub variable
                // holds whichever payment was added last.
                result = newPaymentItemStub != null;
            }
            catch (ArgumentOutOfRangeException e) when (e.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Error("Error when try add payment. Change sum for add and trying again.", e);

                result = TryAddPayment(ref fxOrder, PluginContext.Operations.GetOrderById(order.Id), null, true);
            }

            return result;
        }

        #endregion

        #endregion

        /// <summary>
        /// After a service print, pushes the order to the service if its cached entry still has
        /// Created status and the order has at least one item.
        /// </summary>
        public static void CheckStatusAfterServicePrint((IOrder, IOperationService, IViewManager) tuple)
        {
            var fxOrder = FxOrdersFromApi.FirstOrDefault(i => Guid.TryParse(i.Id, out var guid) && guid == tuple.Item1.Id && i.Status == FxOrderStatus.Created.DisplayName());

            if (fxOrder == null || tuple.Item1.Items == null || tuple.Item1.Items.Count == 0)
                return;

            SendUpdateByOrder(tuple.Item1, fxOrder);
        }

        /// <summary>
        /// Проверка текущих заказов на окончательное обновления данных (если была ошибка, либо отсутсвие запроса от кассы) 
        /// </summary>
        public static void CheckCurrentOrders()
        {
            // Checks every open (New or Bill) local order that has a cache entry with its id. When
            // the service's items don't mirror the local lines, it queues a rebuilt FxOrder as a
            // waiting update for CheckUpdatesOrders to send.
            foreach (var order in PluginContext.Operations.GetOrders(false, false).Where(o => o.Status == OrderStatus.Bill || o.Status == OrderStatus.New))
            {
                var fxOrder = FxOrdersFromApi.FirstOrDefault(o => Guid.TryParse(o?.Id, out Guid resultConvert) && resultConvert == order.Id);
                if (fxOrder == null)
                    continue;

                var itemsInOrder = new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted));
                // The service items must all have Guid ids, equal the local non-deleted product
                // lines in count, and cover every local line id. Example: three local lines and
                // two service items give a mismatch, and the order is queued.
                var hasValidIdsInFx = fxOrder.Items.All(i => Guid.TryParse(i?.Id, out _));
                var itemsCountEquals = fxOrder.Items.Count == itemsInOrder.Count;
                var allProductsFoundInFx = itemsInOrder.All(i => fxOrder.Items.FirstOrDefault(fxI => Guid.TryParse(fxI?.Id, out var guid) && guid == i.Id) != null);

                if (!(hasValidIdsInFx && itemsCountEquals && allProductsFoundInFx))
                {
                    var resultFx = new FxOrder(order, fxOrder);
                    // A rebuilt order equal to the cached one is not queued, so a harmless
                    // difference in the check above does not cause a resend.
                    if (!resultFx.Equals(fxOrder))
                    {
                        FxDbOrders.AddOrUpdateWaitingUpdateOrder(resultFx);
                    }
                }
            }
        }

        #region Wait send data methods

        /// <summary>
        /// Отправление информации по заказам, по которым производились неудачные попытки обновления информации
        /// </summary>
        public static void CheckUpdatesOrders()
        {
            // Replays the waiting-update queue. A queued order is dropped when its cached copy is
            // already equal or its Id isn't a Guid. When the local order no longer exists, a
            // canceled state is sent. Otherwise items are synced while both sides are still new, a
            // canceled service order is marked locally, and payments are added before the order is
            // sent.
            try
            {
                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Start CheckUpdatesOrders.");

                // This session is handed only to MarkAsCanceled. The item and payment steps create
                // their own.
                var editSession = PluginContext.Operations.CreateEditSession();

                var ordersForUpdate = new List<FxOrder>(FxDbOrders.GetWaitingUpdateOrders());

                if (ordersForUpdate.Count == 0)
                {
                    if (Settings.Default.FullLog)
                        PluginContext.Log.Info("Stop CheckUpdatesOrders.");

                    return;
                }

                foreach (var fxOrder in ordersForUpdate)
                {
                    // An equal cached copy by IdServer means the service already has this state,
                    // so the queue entry is dropped without a send.
                    var equalOrderFromList = FxOrdersFromApi.FirstOrDefault(o => o.IdServer == fxOrder.IdServer);
                    if (equalOrderFromList != null && equalOrderFromList.Equals(fxOrder))
                    {
                        FxDbOrders.RemoveWaitingUpdateOrder(fxOrder);
                        continue;
                    }

                    if(!Guid.TryParse(fxOrder?.Id, out Guid resultConvert))
                    {
                        FxDbOrders.RemoveWaitingUpdateOrder(fxOrder);
                        continue;
                    }

                    // Changes go into newFxOrder, while the queued fxOrder is what is later passed
                    // to RemoveWaitingUpdateOrder.
                    var newFxOrder = new FxOrder(fxOrder);

                    OrderObserver.LastChanges.Remove(resultConvert);
                    OrderObserver.LastChanges.Add(resultConvert, DateTime.Now);

                    var foundOrderInIiko = PluginContext.Operations.TryGetOrderById(Guid.Parse(newFxOrder.Id));
                    // The local order is gone. The service gets a canceled status with a note
                    // holding both ids. Whatever the reply, the order then leaves the cache and
                    // the queue.
                    if (foundOrderInIiko == null)
                    {
                        newFxOrder.Status = FxOrderStatus.Canceled.DisplayName();
                        newFxOrder.ExternalData.Add(new ExternalData("NotFoundOrder", $"idServer:{fxOrder.IdServer}\niikoOrderId:{fxOrder.Id}"));

                        newFxOrder = TalderoPlugin.ApiClient.SendUpdateByOrder(newFxOrder) ?? newFxOrder;
                        FxOrdersFromApi.RemoveAll(i => i.Id == fxOrder.Id);
                        FxDbOrders.RemoveWaitingUpdateOrder(fxOrder);

                        continue;
                    }
                    
                    // Items are synced only while the local order is New and the queued status is
                    // Created. AddNewItems runs first so its new lines already have ids when
                    // RemoveOldItems drops local lines unknown to the service. UpdateActualItems
                    // then compares against the trimmed list.
                    if (foundOrderInIiko.Status == OrderStatus.New && fxOrder.Status == FxOrderStatus.Created.DisplayName())
                    {
                        //Add items to order
                        AddNewItems(ref newFxOrder);

                        //Remove items from order
                        RemoveOldItems(ref newFxOrder);

                        UpdateActualItems(newFxOrder);
                    }
                    
                    // The canceled check reads the queued status, so a canceled service order
                    // skips item sync and is only marked locally.
                    if (fxOrder.Status == FxOrderStatus.Canceled.DisplayName())
                    {
                        MarkAsCanceled(foundOrderInIiko, editSession, fxOrder);
                        continue;
                    }

                    // Payments are added before the send, so their records in newFxOrder.Payments
                    // go out with the update.
                    AddPaymentToOrder(ref newFxOrder);

                    newFxOrder = TalderoPlugin.ApiClient.SendUpdateByOrder(newFxOrder);
                    // If the update request returns null, the order stays queued for the next
                    // call and the remaining queued orders go on.
                    if (newFxOrder == null)
                        continue;

                    FxOrdersFromApi.RemoveAll(i => i.Id == newFxOrder.Id);
                    FxOrdersFromApi.Add(newFxOrder);

                    FxDbOrders.RemoveWaitingUpdateOrder(fxOrder);

                    PluginContext.Operations.AddWarningMessage($"Заказ {foundOrderInIiko.Number} был обновлен.", "Food-x Plugin", null);
                }

                if (Settings.Default.FullLog)
                    PluginContext.Log.Info("Stop CheckUpdatesOrders.");
            }
            catch (Exception e)
            {
                // An exception from any queued order ends the loop. That order and the ones after
                // it stay queued until the next call.
                PluginContext.Log.Error("Error send update order.", e);
            }
        }

        /// <summary>
        /// Marks an order as canceled by the service. It cancels a printed precheck, appends a
        /// canceled mark to the first guest's name, submits, drops the order from the cache and the
        /// queue, and warns staff. A lock or concurrent change makes it wait one second and call
        /// itself again with a null session, so a fresh session is created. Other exceptions go to
        /// the caller.
        /// </summary>
        private static void MarkAsCanceled(IOrder order, IEditSession editSession, FxOrder fxOrder)
        {
            try
            {
                // The order is read again before and after CancelBill, so the rename works on its
                // current version.
                order = PluginContext.Operations.GetOrderById(order.Id);

                if (order.BillTime.HasValue)
                    PluginContext.Operations.CancelBill(TalderoPlugin.Credentials, order);

                order = PluginContext.Operations.GetOrderById(order.Id);

                if (editSession == null)
                    editSession = PluginContext.Operations.CreateEditSession();

                editSession.RenameOrderGuest(order.Guests.First().Id, order.Guests.First().Name + "(ЗАКАЗ ОТМЕНЕН)", order);
                PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, editSession);

                FxOrdersFromApi.RemoveAll(i => i.Id == fxOrder.Id);
                FxDbOrders.RemoveWaitingUpdateOrder(fxOrder);

                PluginContext.Log.Warn($"Order {order.Number} ({order.Number}) with id server {fxOrder.IdServer} was canceled on the Food-x!");
                PluginContext.Operations.AddWarningMessage($"ВНИМАНИЕ! Заказ {order.Number} был отменен на стороне Food-x!", "Food-x Plugin", null);
            }
            catch (EntityAlreadyInUseException)
            {
                PluginContext.Log.Error($"{nameof(EntityAlreadyInUseException)}. Error {nameof(MarkAsCanceled)} order. Try again...");

                Thread.Sleep(1000);

                MarkAsCanceled(order, null, fxOrder);
            }
            catch (EntityModifiedException)
            {
                PluginContext.Log.Error($"{nameof(EntityModifiedException)}. Error {nameof(MarkAsCanceled)} order. Try again...");

                Thread.Sleep(1000);

                MarkAsCanceled(order, null, fxOrder);
            }
        }

        /// <summary>
        /// Deletes local lines whose id is not among the service items. Printed lines are deleted
        /// with a reason and the first active removal type without writeoff and with the given
        /// name. Unprinted (Added) lines are deleted directly. It submits only when something was
        /// deleted, then keeps only service items with Guid ids. A lock or concurrent change makes
        /// it retry after one second.
        /// </summary>
        private static void RemoveOldItems(ref FxOrder fxOrder)
        {
            try
            {
                var editSession = PluginContext.Operations.CreateEditSession();
                var order = PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id));
                var currentItemsOrder = new List<IOrderRootItem>(order.Items.Where(i => !i.Deleted));
                // Service items without a Guid id are left out of the comparison, so they do not
                // protect any local line.
                var currentItemsFxOrder = new List<Item>(fxOrder.Items.Where(i => Guid.TryParse(i?.Id, out var result)));

                var updateOrder = false;
                foreach (var orderRootItem in currentItemsOrder)
                {
                    if (currentItemsFxOrder.FirstOrDefault(i => Guid.Parse(i.Id) == orderRootItem.Id) == null)
                    {
                        if (orderRootItem.Status != OrderItemStatus.Added)
                        {
                            editSession.DeletePrintedOrderItems("Позиция была удалена из заказа Food-x.", WriteoffOptions.WithoutWriteoff(PluginContext.Operations.GetActiveRemovalTypes().FirstOrDefault(i => i.WriteoffType == WriteoffType.None && i.Name == "Без списания")),
                                PluginContext.Operations.GetOrderById(order.Id), new List<IOrderRootItem> { orderRootItem });
                        }
                        else
                        {
                            editSession.DeleteOrderItem(PluginContext.Operations.GetOrderById(order.Id), orderRootItem);
                        }

                        updateOrder = true;
                    }
                }
                if (updateOrder)
                {
                    PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, editSession);
                }

                // Service items without a Guid id are dropped from the order here, after
                // AddNewItems has given every new item an id.
                fxOrder.Items = currentItemsFxOrder;
            }
            catch (EntityAlreadyInUseException)
            {
                PluginContext.Log.Error($"{nameof(EntityAlreadyInUseException)}. Error Remove items from order. Try again...");

                Thread.Sleep(1000);

                RemoveOldItems(ref fxOrder);
            }
            catch (EntityModifiedException)
            {
                PluginContext.Log.Error($"{nameof(EntityModifiedException)}. Error Remove items from order. Try again...");

                Thread.Sleep(1000);

                RemoveOldItems(ref fxOrder);
            }
        }

        /// <summary>
        /// Re-syncs lines that are unprinted or still in Added status with the matching service
        /// item. Compound lines are rebuilt. A plain line whose amount or price differs is deleted
        /// and re-added with the service's values, keeping its assigned modifiers at price 0.
        /// Example: a local amount of 2 against a service amount of 3 replaces the line with one of
        /// amount 3. Exceptions are not handled here.
        /// </summary>
        private static void UpdateActualItems(FxOrder fxOrder)
        {
            var session = PluginContext.Operations.CreateEditSession();
            var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

            var order = PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id));
            var guest = order.Guests.First();
            var currentItemsOrder = new List<IOrderProductItem>(order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted));
            var currentItemsFxOrder = new List<Item>(fxOrder.Items.Where(i => Guid.TryParse(i?.Id, out var result)));

            var updateOrder = false;

            foreach (var orderProductItem in currentItemsOrder.Where(i => !i.PrintTime.HasValue || i.Status == OrderItemStatus.Added))
            {
                var lastFxItem = currentItemsFxOrder.FirstOrDefault(i => Guid.Parse(i.Id) == orderProductItem.Id);

                if (lastFxItem != null)
                {
                    // A compound line is always deleted and rebuilt with the same product, size,
                    // amount and modifiers. updateOrder is set when a rebuilt compound line
                    // re-added a modifier, and a true set by an earlier line is kept.
                    if (orderProductItem is IOrderCompoundItem compoundItem)
                    {
                        session.DeleteOrderItem(PluginContext.Operations.GetOrderById(order.Id), orderProductItem);
                        updateOrder = UpdateCompoundItem(order, priceCategory, guest, compoundItem, session) || updateOrder;
                    }
                    else if (lastFxItem.Amount != orderProductItem.Amount || lastFxItem.Price != orderProductItem.Price)
                    {
                        // The deletion and the re-add are in one session and reach the order in a
                        // single submit at the end.
                        session.DeleteOrderItem(PluginContext.Operations.GetOrderById(order.Id), orderProductItem);

                        var product = orderProductItem.Product;

                        var productStub = session.AddOrderProductItem(amount: lastFxItem.Amount,
                                                                      product: product,
                                                                      order: PluginContext.Operations.GetOrderById(order.Id),
                                                                      guest: orderProductItem.Guest,
                                                                      size: orderProductItem.Size,
                                                                      course: OrderItemCourse.Unknown,
                                                                      price: lastFxItem?.Price);

                        if (orderProductItem.AssignedModifiers.Any())
                        {
                            foreach (var assignedModifier in orderProductItem.AssignedModifiers)
                            {
                                // The (int) cast truncates modifier amounts, so 1.5 becomes 1.
                                session.AddOrderModifierItem((int)assignedModifier.Amount, assignedModifier.Product, assignedModifier.ProductGroup, 
                                                             order,
                                                             productStub,
                                                             null,
                                                             0);
                            }
                        }
                            
                        updateOrder = true;
                    } 
                }
            }

            if (updateOrder)
                PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, session);
        }

        /// <summary>
        /// Adds service items with no Id to the local order under its first guest. Plain products
        /// get automatically chosen modifiers, and templated ones become compound lines. It submits
        /// once and then writes the new local line ids back into the service items. A matching
        /// failure throws to the caller. Only EntityAlreadyInUseException is retried, after a
        /// one-second pause.
        /// </summary>
        private static void AddNewItems(ref FxOrder fxOrder)
        {
            try
            {
                var session = PluginContext.Operations.CreateEditSession();
                var order = PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id));
                var currentProducts = PluginContext.Operations.GetActiveProducts();
                // A new item whose product is not among the active ones can't be added: it is
                // dropped, so the other new items still are.
                fxOrder.Items.RemoveAll(i => i.Id == null && !(Guid.TryParse(i.ProductId, out var id) && currentProducts.Any(p => p.Id == id)));
                var updateOrder = false;

                foreach (var item in fxOrder.Items.Where(i => i.Id == null))
                {
                    var priceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;
                    // The RemoveAll above kept only items with no Id whose ProductId is a Guid of
                    // an active product, so this lookup finds a product.
                    var product = currentProducts.FirstOrDefault(i => i.Id == Guid.Parse(item.ProductId));
                    var size = product?.Scale?.DefaultSize;
                    var templateCompoundItem = product?.Template;
                    var order_guest = order.Guests.First();

                    if (templateCompoundItem == null)
                    {
                        var productStub = session.AddOrderProductItem(amount: item.Amount,
                                                                      product: product,
                                                                      order: PluginContext.Operations.GetOrderById(Guid.Parse(fxOrder.Id)),
                                                                      guest: order_guest,
                                                                      size: size,
                                                                      course: OrderItemCourse.Unknown,
                                                                      price: item?.Price);
                        
                        // Unlike AddProductsToOrder, the price is passed unrounded, and a zero
                        // price is not replaced by null.
                        FillOrderItemModifiers(new ProductItem(product.Id, size?.Id, item.Amount, null, null, null, item?.Price), session, order, productStub, priceCategory);
                    }
                    else
                    {
                        AddedCompoundItem(product, templateCompoundItem, order_guest, order, priceCategory, session, item);
                    }

                    updateOrder = true;
                }

                if (!updateOrder)
                    return;

                // The session holds only additions here, so it is submitted only when at least one
                // item was added.
                PluginContext.Operations.SubmitChanges(TalderoPlugin.Credentials, session);

                order = PluginContext.Operations.GetOrderById(order.Id);

                var currentItems = new List<Item>(fxOrder.Items);
                var updatedItems = new List<Item>();
                
                foreach (var item in currentItems)
                {
                    // After submit, each service item is given the id of a local line. An item
                    // that already has an Id matches by that id. A new item matches the first line
                    // with the same product, and for compound lines the same primary component,
                    // whose id no service item holds yet.
                    var orderItem = order.Items.OfType<IOrderProductItem>().FirstOrDefault(i => i.Id.ToString() == item.Id || string.IsNullOrEmpty(item.Id) && i.Product.Id.ToString() == item.ProductId && !currentItems.Any(c => c.Id == i.Id.ToString()));
                    var orderItemCompound = order.Items.OfType<IOrderCompoundItem>().FirstOrDefault(i => i.Id.ToString() == item.Id || string.IsNullOrEmpty(item.Id) && i.PrimaryComponent.Product.Id.ToString() == item.ProductId && !currentItems.Any(c => c.Id == i.Id.ToString()));

                    // A service item left without a matching local line throws, ending
                    // CheckUpdatesOrders for this call with the order still queued.
                    if (orderItem == null && orderItemCompound == null)
                        throw new Exception($"Failed added product to order {order.Number}.");

                    item.Id = orderItem?.Id.ToString() ?? orderItemCompound.Id.ToString();
                    updatedItems.Add(item);
                }

                // Items keep their original order, now each with a local line id, so
                // RemoveOldItems and UpdateActualItems can match them.
                fxOrder.Items = new List<Item>(updatedItems);
            }
            catch (EntityAlreadyInUseException)
            {
                PluginContext.Log.Error($"{nameof(EntityAlreadyInUseException)}. Error add new item to order. Try again...");

                Thread.Sleep(1000);

                AddNewItems(ref fxOrder);
            }
        }

        #endregion
    }
}
