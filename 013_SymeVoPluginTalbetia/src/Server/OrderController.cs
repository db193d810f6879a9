/*
 * Web API actions called into this terminal from outside. Both actions first require an apikey
 * header whose first value equals the configured key, and answer 401 otherwise. close pays each
 * listed order in full with the payment type named in the body and reports per-order failures to
 * staff. bindOrderToCounterparty stores a row that OnOrderClosedWithPaynemt later reads and
 * deletes.
 */
using System;
using System.Linq;
using SymeVo.Plugin.Talbetia.DAL.Models;
using SymeVo.Plugin.Talbetia.Server.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;

namespace SymeVo.Plugin.Talbetia.Server
{
    [System.Web.Http.Route("[order]")]
    public class OrderController : System.Web.Http.ApiController
    {
        //Register pickuped order with payments
        [System.Web.Http.ActionName("close")]
        [System.Web.Http.HttpPost]
        public System.Web.Http.IHttpActionResult CloseOrder([System.Web.Http.FromBody] CloseOrderReq closeOrderReq)
        {
            // The whole body is logged before the key check, so rejected requests are logged too.
            PluginContext.Log.Info($"CloseOrder hook body: {JsonConvert.SerializeObject(closeOrderReq)}");
            //check headers
            if (Request.Headers.TryGetValues("apikey", out var headerValueStr))
            {
                var headervalue = headerValueStr.FirstOrDefault();
                if (Properties.Config.Default.apikey != headervalue)
                {
                    PluginContext.Log.Info($"Unauthorized returned");
                    return Unauthorized();
                }
            }
            else
            {
                PluginContext.Log.Info($"Unauthorized returned");
                return Unauthorized();
            }
            // Authenticates with the configured PIN before the body is checked; these credentials
            // carry out every payment step below.
            var nonOperCred = Resto.Front.Api.PluginContext.Operations.AuthenticateByPin(Properties.Config.Default.IikoUserPin);
            // A missing data block or orders list gives 400; an empty list passes and returns 200
            // with nothing paid.
            if (closeOrderReq?.Data?.Orders == null)
            {
                PluginContext.Log.Info($"BadRequest returned");
                return BadRequest();
            }
            IPaymentType paymentType = null;
            bool isPrepay = false;
            // A null or unlisted payment type, or a configured default that is null, leaves
            // paymentType null.
            switch (closeOrderReq?.Data?.PaymentType)
            {
                case PaymentType.Cash:
                    paymentType = TalbetiaPlugin.DefaultCashPaymentType;
                    break;
                case PaymentType.NonCash:
                    paymentType = TalbetiaPlugin.DefaultNonCashPaymentType;
                    break;
                case PaymentType.Prerpay:
                    paymentType = TalbetiaPlugin.DefaultPrepayPaymentType;
                    isPrepay = true;
                    break;
                case PaymentType.Other:
                    paymentType = TalbetiaPlugin.DefaultOtherPaymentType;
                    break;
            }
            if (paymentType == null)
            {
                PluginContext.Log.Error($"paymentType is null");
                PluginContext.Operations.AddErrorMessage($"SymeVo.Plugin.Talbetia: Ошибка при закрытии заказов, так как тип оплаты не найден", "SymeVo.Plugin.Talbetia");
                // Answers 200 even here; the failure shows only as a staff error message and in
                // the log.
                return Ok();
            }

            foreach (var orderReq in closeOrderReq?.Data?.Orders)
            {
                // Guid.Parse and GetOrderById run inside the try, so a bad id is shown to staff
                // and later orders are still paid.
                Resto.Front.Api.Data.Orders.IOrder order = null;
                try
                {
                    order = PluginContext.Operations.GetOrderById(Guid.Parse(orderReq.OrderId));
                    if (isPrepay)
                    {
                        // Snapshot of the ids present before the prepay item is added, so that the
                        // new item can be picked out afterwards.
                        var existingPaymentIds = order.Payments.Select(p => p.Id).ToList();
                        // The full ResultSum is added as an externally fiscalized item, then the
                        // order is fetched again so that its Payments include it.
                        PluginContext.Operations.AddExternalFiscalizedPaymentItem(order.ResultSum, null, paymentType, order, nonOperCred);
                        PluginContext.Log.Info($"paymentType with name {paymentType.Name}" + $" and id {paymentType.Id} added to " + $"order with number {order.Number} and id {order.Id}");
                        order = PluginContext.Operations.GetOrderById(Guid.Parse(orderReq.OrderId));
                        // Picks the prepay item just added, the one not present before.
                        PluginContext.Operations.ProcessPrepay(order, order.Payments.FirstOrDefault(p => !existingPaymentIds.Contains(p.Id)), nonOperCred);
                        PluginContext.Log.Info("Prepayment processed");
                    }
                    else
                    {
                        // Other payment types add an ordinary payment item for the full ResultSum.
                        PluginContext.Operations.AddPaymentItem(order.ResultSum, null, paymentType, order, nonOperCred);
                        PluginContext.Log.Info($"paymentType with name {paymentType.Name}" + $" and id {paymentType.Id} added to " + $"order with number {order.Number} and id {order.Id}");
                    }
                    // Fetched again so that PayOrder sees the order with the item just added.
                    order = PluginContext.Operations.GetOrderById(Guid.Parse(orderReq.OrderId));
                    PluginContext.Operations.PayOrder(order, true, nonOperCred);
                    PluginContext.Log.Info($"order with number {order.Number} and id {order.Id} paid");
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error($"{e}");
                    // Names the order by number when it was fetched, otherwise by the raw id from
                    // the body, as when Guid.Parse fails.
                    PluginContext.Operations.AddErrorMessage($"SymeVo.Plugin.Talbetia: Ошибка при закрытии заказа номер {(order != null ? order.Number.ToString() : orderReq.OrderId)}. Требуется закрыть вручную!", "SymeVo.Plugin.Talbetia");
                }

            }
            return Ok();
        }

        [System.Web.Http.ActionName("bindOrderToCounterparty")]
        [System.Web.Http.HttpGet]
        public System.Web.Http.IHttpActionResult BindOrderToCounterparty([System.Web.Http.FromUri] System.Guid orderId, [System.Web.Http.FromUri] string counterpartyId)
        {
            if (Request.Headers.TryGetValues("apikey", out var headerValueStr))
            {
                var headervalue = headerValueStr.FirstOrDefault();
                if (Properties.Config.Default.apikey != headervalue)
                {
                    PluginContext.Log.Info($"Unauthorized returned");
                    return Unauthorized();
                }
            }
            else
            {
                PluginContext.Log.Info($"Unauthorized returned");
                return Unauthorized();
            }
            // There is no duplicate check: each call adds a row, and the close handler uses the
            // first row for the order and deletes them all.
            TalbetiaPlugin.DbContext.OrderToCounterparty.Add(new OrderToCounterparty
            {
                OrderId = orderId,
                CounterpartyId = counterpartyId,
            });

            TalbetiaPlugin.DbContext.SaveChanges();
            return Ok();
        }
    }
}
