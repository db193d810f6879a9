/*
 * Keeps front orders and the Sydafen service's order list in step, in both directions.
 * SydafenOrdersFromApi caches the service's view, and SydafenDbOrders keeps a local store of
 * linked orders plus changes waiting to be applied to the front. CheckBillOrder,
 * AddDiscountBeforeBillOrder and CheckStatusfAfterServicePrint take a single front order and its
 * operation objects. CreateNewOrders, CheckAndUpdateOrders, SendOldOrders and CheckCurrentOrders
 * walk whole lists. After a successful send, the matching cache entry is replaced with the
 * service's reply. Changes that CheckCurrentOrders queues in the store are later applied to the
 * front by CheckAndUpdateOrders.
 */
using SymeVo.Sydafen.Enums;
using SymeVo.Sydafen.Properties;
using SymeVo.Taldero.Helpers;
using SymeVo.Sydafen.DB;
using SymeVo.Sydafen.DTOs;
using SymeVo.Sydafen.Extensions;
using SymeVo.Sydafen.Helpers;
using SymeVo.Sydafen.Observers;
using SymeVo.Sydafen.Timers;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SymeVo.Sydafen.Handlers
{
    /// <summary>
    /// Coordinates order traffic between the front and the Sydafen service. All state is static
    /// and shared, and OrderProcessing acts as a cooperative busy flag that most public methods set
    /// and clear around their work.
    /// </summary>
    public class SydafenOrderHandler
    {
        /// <summary>
        /// Filled once from the service when the type is initialized, and replaced wholesale by
        /// UpdateListOrders. An entry whose Id parses as a Guid is linked to the front order with
        /// that id. An entry without such an Id is still waiting to be created on the front.
        /// </summary>
        public static List<SydafenOrder> SydafenOrdersFromApi = SydafenPlugin.ApiClient.GetSydafenOrders();
        public static List<Guid> WaitingSendUpdateOrders = new List<Guid>();
        public static List<SydafenOrder> WaitingCreateOrders = new List<SydafenOrder>();
        /// <summary>
        /// Only this class can set the flag. Callers elsewhere see it through ProcessIsFree.
        /// </summary>
        public static bool OrderProcessing { get; private set; } = false;

        /// <summary>
        /// Waits for both the timer's update flag and OrderProcessing to clear, polling every 500
        /// ms and blocking the calling thread meanwhile.
        /// </summary>
        public static bool ProcessIsFree
        {
            get
            {
                int attemps = 0;
                while (SydafenTimer.UpdateSydafenOrdersProcessing || OrderProcessing)
                {
                    // The counter reaches 11 after eleven sleeps, so the wait gives up after about
                    // 5.5 seconds and reports busy.
                    if (attemps > 10)
                    {
                        return false;
                    }
                    attemps++;
                    Thread.Sleep(500);
                }
                return true;
            }
        }

        /// <summary>
        /// Runs before the payment screen opens. The navigation goes ahead only if this returns
        /// normally.
        /// </summary>
        public static void CheckBillOrder((IOrder order, IPointOfSale pointOfSale, IOperationService operation, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) tuple)
        {
            try
            {
                // Remove comes before Add so the time stored for this id is replaced instead of
                // being added a second time.
                OrderObserver.LastChanges.Remove(tuple.order.Id);
                OrderObserver.LastChanges.Add(tuple.order.Id, DateTime.Now);
                // Only orders carrying the plugin's external-data key are checked. If such an
                // order has no printed bill yet, the operator is told to print the pre-check so
                // the discount can be worked out.
                if (!tuple.order.BillTime.HasValue && !string.IsNullOrEmpty(tuple.order.TryGetOrderExternalDataByKey(SydafenPlugin.ExternalDataKey)))
                {
                    tuple.viewManager.ShowOkPopup(SydafenPlugin.Sender, "Необходимо распечатать пречек перед переходом на экран оплаты. Так плагин сможет рассчитать необходимую скидку для заказа.");
                    throw new OperationCanceledException();
                }
            }
            catch (OperationCanceledException)
            {
                // Both the deliberate cancel and any unexpected error leave as
                // OperationCanceledException, so a failure here also blocks the payment screen.
                throw new OperationCanceledException();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got error in CheckBillOrder. {tuple.order.Number} ({tuple.order.Id}). Exception:\n{ex}");
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Applies the card-based flexible discount before the bill is printed. Orders created from
        /// Sydafen take the DiscountHelper path instead. Every path that sets OrderProcessing must
        /// clear it, or ProcessIsFree reports busy until it times out.
        /// </summary>
        public static void AddDiscountBeforeBillOrder(IOrder order, IOperationService os, SydafenCardInfo cardInfo, string cardNumber, bool isRounding = false)
        {
            try
            {
                SydafenOrder mbTmpSydafenOrder = null;
                // The external data read here decides the path. A missing or non-Sydafen marker
                // falls through to the card-discount logic below.
                OrderExternalData extData = OrderExternalData.JsonDeserializer(order.TryGetOrderExternalDataByKey(global::SymeVo.Sydafen.SydafenPlugin.ExternalDataKey));

                // Orders that came from Sydafen return here before the busy check. The nested
                // SendUpdateByOrder does its own busy check and sets the flag.
                if (extData != null && extData.IsSydafenOrder)
                {
                    // The discount helper returns the Sydafen order through its out parameter. The
                    // order is re-read before sending so the update carries the changed discount.
                    if (DiscountHelper.TryUpdateDiscount(order, os, out mbTmpSydafenOrder, false))
                    {
                        SendUpdateByOrder(os.GetOrderById(order.Id), mbTmpSydafenOrder);
                    }
                    return;
                }
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage($"Не удалось проверить и добавить скидку в заказ {order.Number} с гостем Sydafen.\n" + StringHelper.GetReasonTextForOrderHandler(), SydafenPlugin.Sender);
                    return;
                }

                OrderProcessing = true;
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start AddDiscountToBillOrder");
                }

                // The deletion is only queued in this edit session. It takes effect together with
                // the new discount at SubmitChanges, and is dropped if the method returns before
                // that.
                var editSession = os.CreateEditSession();
                var discount = os.GetDiscountTypeById(Settings.Default.FlexibleDiscountId);
                // Only a discount of the configured flexible type is removed. Other discounts on
                // the order stay.
                var appDisc = order.Discounts.FirstOrDefault(x => x.DiscountType.Id == discount.Id);
                if (appDisc != null)
                {
                    editSession.DeleteDiscount(appDisc, order);
                }

                order = os.GetOrderById(order.Id);
                // OfType keeps product items only. Deleted lines are left out, so the service
                // prices just the live lines.
                var products = order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).Select(x => new Product
                {
                    Id = x.Product.Id.ToString(),
                    Title = x.Product.Name,
                    Count = x.Amount,
                    Cost = x.Cost
                }).ToList();

                // FullSum is sent as the base sum, and the service answers with the total and the
                // discount it allows.
                PaymentDiscount paymentDiscount = new PaymentDiscount 
                {
                    CardNumber = cardNumber,
                    Sum = order.FullSum,
                    Product = products
                };
                // Only DISCOUNT and BONUS_DISCOUNT cards lead to a discount. Any other card type
                // clears the flag and leaves the order untouched.
                if (cardInfo.Type != "DISCOUNT" && cardInfo.Type != "BONUS_DISCOUNT")
                {
                    OrderProcessing = false;
                    return;
                }

                PaymentResponse paymentResponse = cardInfo.Type == "DISCOUNT" ? SydafenPlugin.ApiClient.GetPaymentByCard(paymentDiscount, "DISCOUNT") : SydafenPlugin.ApiClient.GetPaymentByCard(paymentDiscount, "BONUS_DISCOUNT");
                PluginContext.Log.Info($"Get result sum from Sydafen. Total sum: {paymentResponse.TotalSum}. Discount is: {Math.Abs(paymentResponse.DiscountSum)}, Бонусы для списания: {paymentResponse.BonusesToSpent}");
                // Nothing is applied when the front total already equals the service total, or the
                // service grants no discount. For example, ResultSum 900 against TotalSum 900
                // stops here.
                if (order.ResultSum == paymentResponse.TotalSum || paymentResponse.DiscountSum == 0)
                {
                    OrderProcessing = false;
                    return;
                }

                PluginContext.Log.Info("There is no discount now. Try to apply it");
                OrderObserver.LastChanges.Remove(order.Id);
                OrderObserver.LastChanges.Add(order.Id, DateTime.Now);
                // The service's discount sum is used as a positive amount. A reply of -100 becomes
                // a flexible discount of 100.
                editSession.AddFlexibleSumDiscount(Math.Abs(paymentResponse.DiscountSum), discount, order);
                os.SubmitChanges(SydafenPlugin.Credentials, editSession);
                order = os.GetOrderById(order.Id);
                PluginContext.Log.Info($"Sum was changed to {order.ResultSum}");
                // The notice quotes the card's discount percent, not the sum that was actually
                // applied.
                os.AddNotificationMessage($"На заказ {order.Number} назначена скидка в размере {cardInfo.Loyalty.DiscountPercent}%", SydafenPlugin.Sender, TimeSpan.FromSeconds(15));
                // Orders unknown to the service (ones not present in SydafenOrdersFromApi) are
                // not reported back.
                var isNew = SydafenOrdersFromApi.FirstOrDefault(i => i.Id == order.Id.ToString()) == null;
                if (isNew)
                {
                    OrderProcessing = false;
                    return;
                }
                // The order is read again after the submit so the SydafenOrder built from it
                // carries the new sums.
                order = PluginContext.Operations.GetOrderById(order.Id);
                var tmpSydafenOrder = new SydafenOrder(order);
                tmpSydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(tmpSydafenOrder);
                if (tmpSydafenOrder != null)
                {
                    SydafenDbOrders.AddOrUpdate(tmpSydafenOrder);
                    // Remove relies on SydafenOrder equality to find the old entry. Add then
                    // stores the server's copy.
                    SydafenOrdersFromApi.Remove(tmpSydafenOrder);
                    SydafenOrdersFromApi.Add(tmpSydafenOrder);
                }
                OrderProcessing = false;
            }
            catch (Exception ex) when (ex is ArgumentOutOfRangeException argumentOutOfRangeException && argumentOutOfRangeException.Message.Contains("doesn't fit for the currency settings"))
            {
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Error("Error added discount.", ex);
                }
                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber, true);
            }
            catch (EntityAlreadyInUseException)
            {
                // On a lock conflict the method waits one second and calls itself again with the
                // same arguments.
                PluginContext.Log.Error($"{nameof(EntityAlreadyInUseException)}. Error added discount to order {order.Number} ({order.Id}).. Try again...");
                Thread.Sleep(1000);
                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber);
            }
            catch (EntityModifiedException)
            {
                // A concurrent modification is handled the same way as a lock: wait one second,
                // then call again.
                PluginContext.Log.Error($"{nameof(EntityModifiedException)}. Error added discount to order {order.Number} ({order.Id}).. Try again...");
                Thread.Sleep(1000);
                AddDiscountBeforeBillOrder(order, os, cardInfo, cardNumber);
            }
            catch (Exception ex)
            {
                // Any other error clears the busy flag and shows the operator the same failure
                // message as the busy case.
                OrderProcessing = false;
                PluginContext.Log.Error($"Error added discount to order {order.Number} ({order.Id}).", ex);
                PluginContext.Operations.AddErrorMessage($"Не удалось проверить и добавить скидку в заказ {order.Number} с гостем Sydafen.\n" + StringHelper.GetReasonTextForOrderHandler(), SydafenPlugin.Sender);
            }
        }

        /// <summary>
        /// Reports final states to the service for stored orders whose front orders have finished,
        /// been deleted or disappeared.
        /// </summary>
        public static void SendOldOrders()
        {
            try
            {
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage("Не удалось проверить и отправить информацию по заказам в Sydafen.\n" + StringHelper.GetReasonTextForOrderHandler(), SydafenPlugin.Sender);
                    return;
                }
                OrderProcessing = true;

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start SendOldOrders");
                }
                var sendOrders = new List<SydafenOrder>();
                // A null result from the store is treated as an empty list.
                foreach (var sydafenOrderFromDb in SydafenDbOrders.GetAllSydafenOrders() ?? new List<SydafenOrder>())
                {
                    // Stored entries whose Id is not a Guid are skipped and stay in the store.
                    if (Guid.TryParse(sydafenOrderFromDb?.Id, out var orderGuid))
                    {
                        var order = PluginContext.Operations.TryGetOrderById(orderGuid);
                        // Entries the service no longer lists are dropped from the store without
                        // being sent.
                        if (SydafenOrdersFromApi.FirstOrDefault(sydafenOrder => sydafenOrder?.Id == sydafenOrderFromDb.Id) == null)
                        {
                            SydafenDbOrders.Remove(sydafenOrderFromDb);
                        }
                        else if (order == null)
                        {
                            // A front order that no longer exists is reported as canceled, with no
                            // payment.
                            sendOrders.Add(new SydafenOrder(sydafenOrderFromDb)
                            {
                                Status = SydafenOrderStatus.Canceled.DisplayName(),
                                PaymentType = SydafenPaymentType.NoPay.DisplayName(),
                                PayStatus = SydafenPaymentStatus.NotPaid.DisplayName()
                            });
                        }
                        else if (order.OrderType.OrderServiceType == OrderServiceTypes.DeliveryByCourier 
                            && order.Status != OrderStatus.New && order.Status != OrderStatus.Bill)
                        {
                            sendOrders.Add(new SydafenOrder(sydafenOrderFromDb)
                            {
                                Status = order.Status == OrderStatus.Deleted ? SydafenOrderStatus.Canceled.DisplayName() : SydafenOrderStatus.Finished.DisplayName(),
                                PaymentType = order.Status == OrderStatus.Deleted ? SydafenPaymentType.NoPay.DisplayName() : SydafenPaymentType.AfterPay.DisplayName(),
                                PayStatus = order.Status == OrderStatus.Deleted ? SydafenPaymentStatus.NotPaid.DisplayName() : SydafenPaymentStatus.PaidByClient.DisplayName()
                            });
                        }
                        else if (order is IDeliveryOrder deliveryOrder)
                        {
                            // Other delivery orders are reported only once Cancelled or Closed. A
                            // Closed order keeps its stored payment type, or AfterPay if that is
                            // null. Orders matching no case stay in the store for a later run.
                            if (deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled ||
                                deliveryOrder.DeliveryStatus == DeliveryStatus.Closed)
                            {
                                sendOrders.Add(new SydafenOrder(sydafenOrderFromDb)
                                {
                                    Status = deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled ? SydafenOrderStatus.Canceled.DisplayName() : SydafenOrderStatus.Finished.DisplayName(),
                                    PaymentType = deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled ? SydafenPaymentType.NoPay.DisplayName() : (sydafenOrderFromDb.PaymentType ?? SydafenPaymentType.AfterPay.DisplayName()),
                                    PayStatus = deliveryOrder.DeliveryStatus == DeliveryStatus.Cancelled ? SydafenPaymentStatus.NotPaid.DisplayName() : SydafenPaymentStatus.PaidByClient.DisplayName()
                                });
                            }
                        }
                    }
                }
                // The reply is not checked. Each collected order is removed from the store once
                // its send call returns.
                foreach (var sydafenOrder in sendOrders)
                {
                    SydafenPlugin.ApiClient.SendUpdateByOrder(sydafenOrder);
                    SydafenDbOrders.Remove(sydafenOrder);
                }
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Stop SendOldOrders");
                }
                OrderProcessing = false;
            }
            catch (Exception ex)
            {
                OrderProcessing = false;
                PluginContext.Log.Error("Error send old orders.", ex);
            }
        }

        /// <summary>
        /// Sends the current state of the front order to Sydafen, unless the cached copy already
        /// matches.
        /// </summary>
        public static void SendUpdateByOrder(IOrder order, SydafenOrder sydafenOrder)
        {
            try
            {
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage($"Не удалось отправить обновления по заказу {order.Number} в Sydafen.\n" + StringHelper.GetReasonTextForOrderHandler(), SydafenPlugin.Sender);
                    return;
                }
                OrderProcessing = true;

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start SendUpdateByOrder");
                }
                // The cache entry is found by front id or by server id, whichever matches first.
                var tmpSydafenOrder = SydafenOrdersFromApi.FirstOrDefault(o => o?.Id == sydafenOrder?.Id || o.IdServer == sydafenOrder?.IdServer);

                var orderIsEqual = tmpSydafenOrder != null && tmpSydafenOrder.Equals(sydafenOrder);

                // A Created update for an order the cache already holds as Accepted is logged as
                // outdated and dropped. CheckStatusfAfterServicePrint is the code that moves
                // cached orders to Accepted.
                if (orderIsEqual && tmpSydafenOrder.Status == SydafenOrderStatus.Accepted.DisplayName() && sydafenOrder.Status == SydafenOrderStatus.Created.DisplayName())
                {
                    PluginContext.Log.Info($"Outdated by Sydafen order status update for order {order.Number} (id: {order.Id}) in iiko.");
                    PluginContext.Log.Info("Stop SendUpdateByOrder");
                    OrderProcessing = false;
                    return;
                }

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("\nCurrent SydafenOrder:" + JsonConvert.SerializeObject(tmpSydafenOrder) + "\nSydafenOrder:" + JsonConvert.SerializeObject(sydafenOrder) + $"\nResult:{orderIsEqual}");
                }
                if (orderIsEqual)
                {
                    PluginContext.Log.Info("Stop SendUpdateByOrder");
                    OrderProcessing = false;
                    return;
                }
                // Merges the live front order into the Sydafen copy before sending. Only a
                // successful reply updates the store and the cache.
                var newSydafenOrder = new SydafenOrder(order, sydafenOrder);
                newSydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newSydafenOrder);
                if (newSydafenOrder != null)
                {
                    SydafenDbOrders.AddOrUpdate(newSydafenOrder);
                    // Removing a null tmpSydafenOrder is a no-op, so a first-time send just
                    // appends.
                    SydafenOrdersFromApi.Remove(tmpSydafenOrder);
                    SydafenOrdersFromApi.Add(newSydafenOrder);
                }
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Stop SendUpdateByOrder");
                }
                OrderProcessing = false;
            }
            catch (Exception ex)
            {
                OrderProcessing = false;
                PluginContext.Log.Error($"Error send update for order {order.Number} (id: {order.Id}).", ex);
            }
        }

        /// <summary>
        /// Pulls a fresh list from the service and creates front orders for entries not yet linked.
        /// It then copies linked cache entries into the local store. Unlike the send methods, it
        /// does not use the busy flag.
        /// </summary>
        public static void CreateNewOrders()
        {
            try
            {
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start CreateNewOrders");
                }

                // An entry counts as new when its Id is null or not a Guid, meaning no front order
                // is linked yet. It must also pass OrderHelper.OrderCanBeCreate.
                var newSydafenOrders = SydafenPlugin.ApiClient.GetSydafenOrders()
                    .Where(i => i.Id == null || !Guid.TryParse(i.Id, out _))
                    .Where(OrderHelper.OrderCanBeCreate)
                    .ToList();
                // These are front orders with plugin external data, in New or Bill status, that
                // have no linked cache entry. Only their count is used, in the log below.
                var liveIikoOrders = new List<IOrder>(
                    PluginContext.Operations.GetOrders(false, false)
                        .Where(o =>
                        {
                            if (!string.IsNullOrEmpty(o.TryGetOrderExternalDataByKey(SymeVo.Sydafen.SydafenPlugin.ExternalDataKey)))
                                if (o.Status == OrderStatus.Bill || o.Status == OrderStatus.New)
                                    return SydafenOrdersFromApi.FirstOrDefault(sydafenO => Guid.TryParse(sydafenO?.Id, out Guid iDSydafen) && iDSydafen == o.Id) == null;
                            return false;
                        }).ToList());

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"New sydafen orders count: {newSydafenOrders.Count}");
                }

                foreach (SydafenOrder newSydafenOrder in newSydafenOrders)
                {
                    // orderTemp refers to the same object, so the empty ExternalData list set here
                    // is what CreateOrder receives.
                    var orderTemp = newSydafenOrder;
                    if (orderTemp.ExternalData == null)
                    {
                        orderTemp.ExternalData = new List<ExternalData>();
                    }
                    // CreateOrder logs its own failures and returns null, so one bad order does
                    // not stop the loop. The return value is not used here.
                    CreateOrder(newSydafenOrder);
                }

                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"New iiko orders count with Sydafen guest: {liveIikoOrders.Count}");
                }

                // Linked cache entries missing from the local store are added to it.
                foreach (SydafenOrder sydafenOrder in SydafenOrdersFromApi.Where(i => i.Id != null && Guid.TryParse(i.Id, out _) && !SydafenDbOrders.Contains(i)))
                {
                    SydafenDbOrders.AddOrUpdate(sydafenOrder);
                }


                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Stop CreateNewOrders");
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error create new orders.", ex);
            }
        }

        /// <summary>
        /// Builds a front order from a service order and sends the linked result back. It returns
        /// the new front order, or null after logging any failure.
        /// </summary>
        public static Resto.Front.Api.Data.Orders.IOrder CreateOrder(SydafenOrder sydafenOrder)
        {
            try
            {
                var session = PluginContext.Operations.CreateEditSession();
                var products = PluginContext.Operations.GetActiveProducts();
                var iikoProducts = new List<IProduct>();
                var notFoundProducts = new List<Guid>();
                // Items whose ProductId is not a Guid are filtered out here and ignored silently.
                foreach (var product in (sydafenOrder.Items ?? new List<Item>()).Where(p => Guid.TryParse(p.ProductId, out _)))
                {
                    if (!Guid.TryParse(product.ProductId, out var productId))
                    {
                        throw new Exception($"Unknow type product (failed parse to GUID) in Sydafen order with id {sydafenOrder.IdServer}. Info about product:\n{JsonConvert.SerializeObject(product, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented })}");
                    }
                    var iikoProduct = products.FirstOrDefault(p => p.Id.Equals(productId));
                    if (iikoProduct == null)
                    {
                        notFoundProducts.Add(productId);
                        continue;
                    }
                    iikoProducts.Add(iikoProduct);
                }

                // Every remaining item must match an active product. With three items and one
                // unknown, no order is created and the message reports 1 not found. With no usable
                // items at all, the second exception applies.
                if (notFoundProducts.Count > 0)
                {
                    throw new Exception($"{notFoundProducts.Count} products not found for Sydafen order with id {sydafenOrder.IdServer}. Order not created.");
                }
                else if (iikoProducts.Count == 0)
                {
                    throw new Exception($"Products for Sydafen order with id {sydafenOrder.IdServer} not found. Order not created.");
                }

                // An order with no address, or an empty address, becomes a common order. Any
                // non-empty address makes it a delivery order.
                bool isCommonOrder = sydafenOrder.SydafenAddress == null || string.IsNullOrEmpty(sydafenOrder.SydafenAddress.Address);
                // The helpers receive the product list and the service order by reference. A null
                // result from either helper is turned into an exception.
                Resto.Front.Api.Data.Orders.IOrder order = isCommonOrder
                    ? (OrderHelper.CreateCommonOrder(session, ref iikoProducts, ref sydafenOrder, false) ?? throw new Exception("Failed create common order."))
                    : (OrderHelper.CreateDeliveryOrder(session, ref iikoProducts, ref sydafenOrder, false) ?? throw new Exception("Failed create delivery order."));
                var finalSydafenOrder = new SydafenOrder(order, sydafenOrder);
                PluginContext.Log.Info($"{(isCommonOrder ? "Common" : "Delivery")} order {order.Number} (id: {order.Id}) created.");
                // A null reply throws. The catch then returns null even though the front order
                // already exists.
                var newSydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(finalSydafenOrder) ?? throw new Exception("Error sending order to Sydafen.");
                // Entries with the same server id are removed first, so the cache holds one copy:
                // the service's reply.
                SydafenOrdersFromApi.RemoveAll(o => o.IdServer == newSydafenOrder.IdServer);
                SydafenOrdersFromApi.Add(newSydafenOrder);
                return order;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error create order.", ex);
                return null;
            }
        }

        /// <summary>
        /// Applies changes that are waiting in the local store to front orders. Each change is
        /// dropped, applied, or left waiting for the next run.
        /// </summary>
        public static void CheckAndUpdateOrders()
        {
            try
            {
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start CheckUpdatesOrders.");
                }
                // One edit session is shared by the loop and passed to MarkAsCanceled for every
                // canceled change.
                var session = PluginContext.Operations.CreateEditSession();
                List<SydafenOrder> changes = new List<SydafenOrder>(SydafenDbOrders.GetAllWaitingUpdateOrders());
                if (changes.Count == 0)
                {
                    if (Settings.Default.FullLog)
                    {
                        PluginContext.Log.Info($"Stop CheckUpdatesOrders.");
                    }
                    return;
                }
                foreach (var change in changes)
                {
                    var sydafenOrder = SydafenOrdersFromApi.FirstOrDefault(o => o.IdServer == change.IdServer);
                    // A change that already equals the cached copy needs no work and leaves the
                    // waiting list.
                    if (sydafenOrder != null && sydafenOrder.Equals(change))
                    {
                        SydafenDbOrders.RemoveWaitingUpdateOrder(change);
                        continue;
                    } 
                    // A change with no Guid Id cannot be tied to a front order, so it is
                    // discarded.
                    if (!Guid.TryParse(change?.Id, out var iikoOrderId))
                    {
                        SydafenDbOrders.RemoveWaitingUpdateOrder(change);
                        continue;
                    }
                    var newSydafenOrder = new SydafenOrder(change);
                    // As in the other editing paths, the id's LastChanges entry is refreshed
                    // before the order is touched.
                    OrderObserver.LastChanges.Remove(iikoOrderId);
                    OrderObserver.LastChanges.Add(iikoOrderId, DateTime.Now);
                    var order = PluginContext.Operations.TryGetOrderById(Guid.Parse(newSydafenOrder.Id));
                    // A missing front order is reported as canceled, with a NotFoundOrder note
                    // holding both ids. If the service gives no reply, the local copy is used
                    // instead.
                    if (order == null)
                    {
                        newSydafenOrder.Status = SydafenOrderStatus.Canceled.DisplayName();
                        newSydafenOrder.ExternalData.Add(new ExternalData("NotFoundOrder", $"idServer:{change.IdServer}\niikoOrderId:{change.Id}"));
                        newSydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newSydafenOrder) ?? newSydafenOrder;
                        SydafenOrdersFromApi.RemoveAll(i => i.Id == change.Id);
                        SydafenDbOrders.RemoveWaitingUpdateOrder(change);
                        continue;
                    }

                    // Products are synced only while the front order is still New and the change
                    // is still Created.
                    if (order.Status == OrderStatus.New)
                    {
                        if (change.Status == SydafenOrderStatus.Created.DisplayName())
                        {
                            ProductHelper.AddNewProducts(ref newSydafenOrder);
                            ProductHelper.RemoveOldProducts(ref newSydafenOrder);
                            ProductHelper.UpdateProducts(newSydafenOrder);
                        }
                    }

                    // A canceled change goes to MarkAsCanceled. Otherwise payment runs only if
                    // TryAddDiscount returns true. When it returns false, the change stays waiting
                    // for the next run.
                    if (change.Status == SydafenOrderStatus.Canceled.DisplayName())
                    {
                        MarkAsCanceled(order, session, change);
                    }
                    else if (TryAddDiscount(ref newSydafenOrder) && TryAddPayment(ref newSydafenOrder))
                    {
                        newSydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(newSydafenOrder);
                        SydafenOrdersFromApi.RemoveAll(i => i.Id == newSydafenOrder.Id);
                        SydafenOrdersFromApi.Add(newSydafenOrder);
                        SydafenDbOrders.RemoveWaitingUpdateOrder(change);
                        PluginContext.Operations.AddWarningMessage($"Заказ {order.Number} был обновлен.", SydafenPlugin.Sender);
                    }
                }
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Stop CheckUpdatesOrders.");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error send update order.", ex);
            }
        }

        /// <summary>
        /// Returns false only when a positive discount cannot be applied because the order is not
        /// New, even after any bill has been cancelled. Every other case returns true, including
        /// when there is nothing to do.
        /// </summary>
        private static bool TryAddDiscount(ref SydafenOrder sydafenOrder)
        {
            if (!Guid.TryParse(sydafenOrder.Id, out var orderId))
            {
                return true;
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order == null || order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted) return true;

            if (sydafenOrder.DiscountSum == 0) return true;

            var discountType = PluginContext.Operations.GetDiscountTypeById(Settings.Default.FlexibleDiscountId);
            var restaurant = PluginContext.Operations.GetHostRestaurant();

            // The sum is rounded to whole units when the restaurant rounds order sums down,
            // otherwise to two decimals. For example, 123.456 becomes 123 or 123.46.
            decimal resultSum = restaurant.IsRoundingDownOrderSum
                ? decimal.Round(sydafenOrder.DiscountSum, 0)
                : decimal.Round(sydafenOrder.DiscountSum, 2);
            // If a discount of the flexible type with this exact rounded sum is already applied,
            // nothing changes.
            if (order.AppliedDiscounts.Any(d => d.Discount.DiscountType.Id == discountType.Id && d.DiscountSum == resultSum))
            {
                return true;
            }
            // A printed bill is cancelled before a positive discount is added, and the order is
            // re-read to see its new status.
            if (sydafenOrder.DiscountSum > 0 && order.Status == OrderStatus.Bill)
            {
                DiscountHelper.CancelBill(order);
                order = PluginContext.Operations.GetOrderById(orderId);
            }

            if (sydafenOrder.DiscountSum > 0 && order.Status != OrderStatus.New)
            {
                PluginContext.Log.Warn($"Incorrect order status \"{order.Status}\". Discount will not be added to order #{order.Number}({order.Id}).");
                PluginContext.Operations.AddErrorMessage($"Не удается добавить скидку в заказ №{order.Number} (стол {order.Tables.First().Number}). Отмените пречек и выйдите из заказа.", SydafenPlugin.Sender);
                return false;
            }
            // The helper may change sydafenOrder through the reference. Its own result is not
            // checked.
            DiscountHelper.TryAddDiscount(ref sydafenOrder, order, false);
            return true;
        }

        private static bool TryAddPayment(ref SydafenOrder sydafenOrder)
        {
            if (!Guid.TryParse(sydafenOrder.Id, out var orderId))
            {
                return true;
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId);
            if (order == null ||
                order.Status == OrderStatus.Closed ||
                order.Status == OrderStatus.Deleted) return true;

            // There is nothing to pay when both the result sum and the bonus sum are zero.
            if (sydafenOrder.ResultSum == 0 && sydafenOrder.BonusSum == 0)
            {
                return true;
            }

            // This method always returns true, so a payment never holds a change back in the
            // waiting list.
            PaymentHelper.TryAddPayment(ref sydafenOrder, PluginContext.Operations.TryGetOrderById(orderId), false);
            return true;
        }

        /// <summary>
        /// Marks a front order as canceled by the service: it cancels a printed bill, renames the
        /// first guest with a cancel suffix, then drops the order from the cache and the waiting
        /// store.
        /// </summary>
        private static void MarkAsCanceled(IOrder order, IEditSession editSession, SydafenOrder sydafenOrder)
        {
            try
            {
                order = PluginContext.Operations.GetOrderById(order.Id);
                // A printed bill is cancelled first. The order is then re-read so the rename
                // applies to its current state.
                if (order.BillTime.HasValue)
                {
                    PluginContext.Operations.CancelBill(SydafenPlugin.Credentials, order);
                }
                order = PluginContext.Operations.GetOrderById(order.Id);
                if (editSession == null)
                {
                    editSession = PluginContext.Operations.CreateEditSession();
                }
                editSession.RenameOrderGuest(order.Guests.First().Id, order.Guests.First().Name + "(ЗАКАЗ ОТМЕНЕН)", order);
                PluginContext.Operations.SubmitChanges(SydafenPlugin.Credentials, editSession);
                SydafenOrdersFromApi.RemoveAll(i => i.Id == sydafenOrder.Id);
                SydafenDbOrders.RemoveWaitingUpdateOrder(sydafenOrder);
                PluginContext.Log.Warn($"Order {order.Number} ({order.Id}) with id server {sydafenOrder.IdServer} was canceled on the Sydafen!");
                PluginContext.Operations.AddWarningMessage($"ВНИМАНИЕ! Заказ {order.Number} был отменен на стороне Sydafen!", SydafenPlugin.Sender);
            }
            catch (EntityAlreadyInUseException)
            {
                PluginContext.Log.Error("EntityAlreadyInUseException. Error MarkAsCanceled order. Try again...");
                Thread.Sleep(1000);
                // Passing null makes the retry create a fresh edit session instead of reusing the
                // one from the failed submit. Other exceptions reach CheckAndUpdateOrders' catch
                // and end its whole loop.
                MarkAsCanceled(order, null, sydafenOrder);
            }
            catch (EntityModifiedException)
            {
                PluginContext.Log.Error("EntityModifiedException. Error MarkAsCanceled order. Try again...");
                Thread.Sleep(1000);
                MarkAsCanceled(order, null, sydafenOrder);
            }
        }

        /// <summary>
        /// After a service print, a linked order still marked Created in the cache, and with items,
        /// is moved to Accepted and sent to the service.
        /// </summary>
        public static void CheckStatusfAfterServicePrint((IOrder order, IOperationService operation, IViewManager viewManager) tuple)
        {
            try
            {
                if (!ProcessIsFree)
                {
                    PluginContext.Operations.AddErrorMessage($"Не удалось отправить обновления по заказу {tuple.order.Number} в Sydafen.\n" + StringHelper.GetReasonTextForOrderHandler(), SydafenPlugin.Sender);
                    return;
                }
                OrderProcessing = true;
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Start CheckStatusfAfterServicePrint");
                }
                var sydafenOrder = SydafenOrdersFromApi.FirstOrDefault(i => Guid.TryParse(i.Id, out var iikoOrderId) && iikoOrderId == tuple.order.Id && i.Status == SydafenOrderStatus.Created.DisplayName());
                if (sydafenOrder != null && tuple.order.Items != null && tuple.order.Items.Count != 0)
                {
                    // The cached object is changed before the send, so it keeps Accepted even when
                    // the reply is null.
                    sydafenOrder.Status = SydafenOrderStatus.Accepted.DisplayName();
                    SydafenOrder changedSydafenOrder = new SydafenOrder(tuple.order, sydafenOrder);
                    changedSydafenOrder = SydafenPlugin.ApiClient.SendUpdateByOrder(changedSydafenOrder);
                    if (changedSydafenOrder != null)
                    {
                        SydafenDbOrders.AddOrUpdate(changedSydafenOrder);
                        SydafenOrdersFromApi.Remove(sydafenOrder);
                        SydafenOrdersFromApi.Add(changedSydafenOrder);
                    }
                }
                if (Settings.Default.FullLog)
                {
                    PluginContext.Log.Info("Stop CheckStatusfAfterServicePrint");
                }
                OrderProcessing = false;
            }
            catch (Exception ex)
            {
                OrderProcessing = false;
                PluginContext.Log.Error($"Error update status by order {tuple.order.Number} ({tuple.order.Id}).", ex);
                PluginContext.Operations.AddErrorMessage($"Ошибка, при попытке обновить статус заказа №{tuple.order.Number} в Sydafen.", SydafenPlugin.Sender);
            }
        }
        /// <summary>
        /// Compares each New or Bill front order with its cached service copy and queues a
        /// differing copy as a waiting update. It does not use the busy flag.
        /// </summary>
        public static void CheckCurrentOrders()
        {
            foreach (IOrder order in PluginContext.Operations.GetOrders(false, false).Where(o => o.Status == OrderStatus.Bill || o.Status == OrderStatus.New))
            {
                SydafenOrder sydafenOrder = SydafenOrdersFromApi.FirstOrDefault(o => Guid.TryParse(o.Id, out var iikoId) && iikoId == order.Id);
                if (sydafenOrder == null) continue;
                List<IOrderProductItem> products = order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted).ToList();
                // The order passes when all three hold: every service item Id is a non-empty Guid,
                // the line counts match, and every live front product line has a service item with
                // the same Id. With three front lines and two service items, the count check fails
                // and the order goes on to the comparison.
                var check1 = sydafenOrder.Items.All(sydafenItem => Guid.TryParse(sydafenItem.Id, out Guid guidProduct) && guidProduct != Guid.Empty);
                var check2 = sydafenOrder.Items.Count == products.Count;
                var check3 = products.All(productItem => sydafenOrder.Items.Any(sydafenItem => Guid.TryParse(sydafenItem.Id, out var iikoProductId) && iikoProductId == productItem.Id));
                if (check1 && check2 && check3) continue;
                // The merged copy is queued only if it differs from the cached one.
                // CheckAndUpdateOrders later applies it or drops it.
                var roughSydafenOrder = new SydafenOrder(order, sydafenOrder);
                if (!roughSydafenOrder.Equals(sydafenOrder))
                {
                    SydafenDbOrders.AddOrUpdateWaitingUpdateOrder(roughSydafenOrder);
                }
            }
        }

        internal static void UpdateListOrders()
        {
            // The field gets a new list. Code already holding the old list keeps reading the old
            // entries.
            SydafenOrdersFromApi = new List<SydafenOrder>(SydafenPlugin.ApiClient.GetSydafenOrders());
        }
    }
}
