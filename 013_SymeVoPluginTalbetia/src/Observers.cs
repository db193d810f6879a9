/*
 * Static handlers for front-office events that tie guest bracelets to orders and keep an external
 * API in step with those orders. A card slide looks up the guest's token, stores it in the order's
 * external data under UserToken and records the scan. Leaving an order screen sends that order as
 * new or edited, and on the first send binds it to a counterparty. Deleting an order requests a
 * return, and closing a paid order consumes its counterparty binding and reports the close. The
 * handlers share the plugin's DbContext, the UserToken key and orderIdFromPreviousScreen.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text.RegularExpressions;
using SymeVo.Plugin.Talbetia.ApiClient.Models;
using SymeVo.Plugin.Talbetia.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace SymeVo.Plugin.Talbetia
{
    public static class Observers
    {
        /// <summary>
        /// Id of the order on the screen last seen by SaveCardChangeScreenSubscriber, or null when
        /// that screen had no order; each call reads it and then overwrites it.
        /// </summary>
        public static Guid? orderIdFromPreviousScreen = null;

        /// <summary>
        /// External data key under which the card handler stores the guest token and from which the
        /// screen handler reads it back.
        /// </summary>
        public static string UserToken = "UserToken";

        /// <summary>
        /// Returns true once the token and the scan row are stored, and false if anything throws. A
        /// missing token still counts as success, with the base user stored instead.
        /// </summary>
        public static bool OnOrderEditCardSlided((CardInputDialogResult, IOrder, IOperationService, IViewManager) arg)
        {
            CardInputDialogResult i = arg.Item1;
            IOrder o = arg.Item2;
            IOperationService ser = arg.Item3;
            IViewManager vm = arg.Item4;

            var pattern = Config.Default.RegexToReplaceToEmptyString;
            var replacementtoempty = "";
            // Removes every match of the configured pattern, then ';' from both ends and '?' from
            // the end; if the pattern matches nothing, ";12345?" becomes "12345".
            var bracletToSend = Regex.Replace(i.FullCardTrack, pattern, replacementtoempty).Trim(';').TrimEnd('?');
            try
            {
                PluginContext.Log.Info($"scanned bracelet: {Newtonsoft.Json.JsonConvert.SerializeObject(i)}");

                // Reading Result blocks until the lookup finishes; a null task leaves both values
                // null, which takes the fallback branch.
                var task = TalbetiaPlugin.ApiClient.GetIikoBarClient(bracletToSend);
                var errorComment = task?.Result.Data?.ErrorComment;
                string userToken = task?.Result.Data?.UserToken;
                // With no token the base user is written instead, and the popup shows the server's
                // error comment or, when there is none, a no-connection notice.
                if (string.IsNullOrEmpty(userToken))
                {
                    userToken = Config.Default.BaseUser;
                    if (!string.IsNullOrEmpty(errorComment))
                    {
                        vm.ShowErrorPopup(errorComment, "OK");
                    }
                    else
                    {
                        vm.ShowErrorPopup("Нет связи. Заказ будет загружен в очередь", "OK");
                    }
                }
                else
                {
                    vm.ShowOkPopup("SymeVo.Plugin.Talbetia", "Браслет гостя привязан к заказу");
                }

                ICredentials cm = ser.GetDefaultCredentials();
                ser.AddOrderExternalData(UserToken, userToken, false, o, cm);
                PluginContext.Log.Info($"Order number {o.Number}. Usertoken is written to the ExternalData: {userToken}");
                // Each slide adds a row, so one order can have several; the not-scanned warning
                // only checks that at least one exists.
                TalbetiaPlugin.DbContext.ScannedCards.Add(new DAL.Models.ScannedCard()
                {
                    OrderId = o.Id,
                    BracletTrack = bracletToSend,
                    ScanDateLocal = DateTime.Now,
                });
                TalbetiaPlugin.DbContext.SaveChanges();

                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                return false;
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited by its caller, so failures, including those
        /// after the await, are only logged here.
        /// </summary>
        public static async void OnOrderDeletedWithoutPaynemt(EntityChangedEventArgs<IOrder> obj)
        {
            var order = obj.Entity;
            try
            {
                await TalbetiaPlugin.ApiClient.IikoBarReturnOrder(
                    new IikoBarReturnOrderReq
                    {
                        ClubId = Config.Default.club_id,
                        Counterpartyid = Config.Default.counterparty_id,
                        OrderExternalNumber = order.Id.ToString()
                    });
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }

        }

        public static async void OnOrderClosedWithPaynemt(EntityChangedEventArgs<IOrder> obj)
        {
            var order = obj.Entity;
            try
            {
                // Takes the first stored binding, then deletes every binding for the order before
                // calling out, so the rows are gone whether or not the close request succeeds.
                var closedOrderCounterpartyId = TalbetiaPlugin.DbContext.OrderToCounterparty.Where(o => o.OrderId == order.Id).FirstOrDefault();
                var orders = TalbetiaPlugin.DbContext.OrderToCounterparty.Where(o => o.OrderId == order.Id).ToList();
                TalbetiaPlugin.DbContext.OrderToCounterparty.RemoveRange(orders);
                TalbetiaPlugin.DbContext.SaveChanges();
                // An order with no binding row, one the bind endpoint never received, is only
                // logged.
                if (closedOrderCounterpartyId?.CounterpartyId != null)
                {
                    //closing order in IIKO
                    await TalbetiaPlugin.ApiClient.IikoBarOrderClosed(
                        new IikoBarOrderClosedReq
                        {
                            ClubId = Config.Default.club_id,
                            CounterpartyId = closedOrderCounterpartyId.CounterpartyId.ToString(),
                            OrderExternalNumber = order.Id.ToString(),
                            IikoClosed = true,
                        });
                }
                else
                {
                    PluginContext.Log.Info($"Order with number {order.Number} and id {order.Id}" + " counterpartyId is null");
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Non-main terminal: when the cashier leaves an order's screen, the order goes to 1C on the
        /// guest's token (the base user's when no bracelet was bound), unless it is the same as the
        /// request last sent for it; the first send also binds it to this counterparty on the main
        /// terminal.
        /// </summary>
        public static void SaveCardChangeScreenSubscriber(IScreen screen)
        {
            // The new screen's order id is saved before any return, so the next change compares
            // against this screen whichever branch runs.
            var previousOrderId = orderIdFromPreviousScreen;
            orderIdFromPreviousScreen = (screen as IScreenWithOrder)?.Order?.Id;
            // Acts only on leaving an order for a different screen: A then A does nothing, while A
            // then B, or A then a screen without an order, processes A.
            if (previousOrderId == null || previousOrderId == orderIdFromPreviousScreen)
            {
                return;
            }

            try
            {
                var order = PluginContext.Operations.TryGetOrderById(previousOrderId.Value);
                if (order == null || (order.Status != OrderStatus.New && order.Status != OrderStatus.Bill))
                {
                    return;
                }

                var req = Converter.ConvertOrderToIikoBarCreateOrderReq(order);
                var sentBefore = TalbetiaPlugin.OrderToIikoBarCreateOrderReq.TryGetValue(order.Id, out var lastReq);
                // An already-sent order is resent only when its request differs from the stored
                // one by Equals; an unsent order is skipped while its OrderList is empty.
                if (sentBefore ? lastReq.Equals(req) : req.OrderList.Count == 0)
                {
                    return;
                }

                req.IsEdit = sentBefore;
                var userToken = PluginContext.Operations.TryGetOrderExternalDataByKey(order, UserToken);
                var resp = TalbetiaPlugin.ApiClient.IikoBarCreateOrder(req, string.IsNullOrEmpty(userToken) ? Config.Default.BaseUser : userToken).Result;
                PluginContext.Log.Info($"Order number {order.Number} sent to 1C: {resp.Result} {resp.Data} {resp.ErrorMessage}");
                // Stored whatever the response, so an unchanged order is not resent even if this
                // send was rejected.
                TalbetiaPlugin.OrderToIikoBarCreateOrderReq[order.Id] = req;
                if (!sentBefore)
                {
                    // Runs only on the first send, since later calls find the stored request.
                    new ApiClients.MainTerminalApiClient.MtApiClient().BindOrderToCounterparty(order.Id, Config.Default.counterparty_id);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        public static void CardNotScannedObserverChangeScreenSubscriber(IScreen screen)
        {
            try
            {
                if (screen is IScreenWithOrder)
                {
                    var operScreen = screen as IScreenWithOrder;
                    var order = operScreen.Order;
                    // Every switch to an order screen without a scan row shows the warning for 5
                    // seconds.
                    if (!TalbetiaPlugin.DbContext.ScannedCards.Where(o => o.OrderId == order.Id).Any())
                    {
                        PluginContext.Operations.AddErrorMessage("SymeVo.Plugin.Talbetia: Браслет не привязан к заказу!", "SymeVo.Plugin.Talbetia", TimeSpan.FromSeconds(5));
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }
    }
}
