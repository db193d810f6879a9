using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// Members of OrderRpcService its parts use and no part declares.
    /// </summary>
    public partial class OrderRpcService
    {
        /// <summary>
        /// Ends the kiosk's order: checks the payments cover it (when paid on the kiosk), frees the
        /// connection's user session, then (paid on the kiosk) edits, prints and closes the order on a
        /// thread of its own, and answers the number and what the kiosk prints with it.
        /// </summary>
        [JsonRpcMethod("finalize")]
        public OrderInfoResponse Finalize(string locatorNum, string userSession, bool paidOnKiosk)
        {
            try
            {
                if (!UserSessionDictionary.TryGetValue(userSession, out var sessionData) || !sessionData.ContainsKey(OrderId))
                {
                    throw new JsonRpcException(-27000, "Finalize Exception.", "Failed to get order cache.");
                }

                var order = PluginContext.Operations.GetOrderById(Guid.Parse(sessionData[OrderId].ToString()));
                if (paidOnKiosk && !_processingPaymentOrders.Contains(order.Id)
                                && (order.Payments == null || order.Payments.Count == 0 || order.ResultSum != order.Payments.Sum(x => x.Sum)))
                {
                    throw new JsonRpcException(-27000, "Finalize Exception.",
                        $"The amount of payments is not equal to the amount of the order. [{order.ResultSum} != {order.Payments?.Sum(x => x.Sum)}]");
                }

                var orderNumber = RandomExternalOrderNumbers.TryGetValue(order.Id, out var externalNumber) ? externalNumber : order.Number.ToString();
                externalNumber ??= string.Empty;
                _log.Info($"Finalizing order #{orderNumber} with id '{order.Id}'");
                FenvoDexPlugin.AutoDeleteStuckOrdersCache.Delete(order.Id);

                var connectionId = (Guid)JsonRpcContext.Current().Value;
                WsHandler.ConnectedClientsCache.GetValueOrDefault(connectionId)?.SetUserSessionId(null);

                if (paidOnKiosk)
                {
                    var finalOrder = order;
                    new Thread(() => EditOrder(locatorNum, finalOrder, externalNumber)).Start();
                }

                var additionalInfo = FenvoDexPlugin.ExternalOperationsKioskService.GetAdditionalPrintInfoExternal(order.Id).Cast<object>().ToList();
                var codeInfo = ToiletService.GetToiletCode();
                if (codeInfo != null)
                {
                    additionalInfo.Add(codeInfo.AdditionalInfo);
                }

                return new OrderInfoResponse(orderNumber, FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.PrintOrderNumber), additionalInfo);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                _log.Error("Finalize failed", e);
                throw new JsonRpcException(-32603, e.Message, null);
            }
        }

        public void Dispose()
        {
            _refreshActiveProductsTimer?.Dispose();
        }

        /// <summary>A kiosk payment: the payment system key and the sum in minor units.</summary>
        public class Payment
        {
            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("amount")]
            public int Amount { get; set; }

            [JsonProperty("transactionData")]
            public Dictionary<string, object> TransactionData { get; set; }
        }

        /// <summary>What a basket line stands for in the order: a plain product, a dish of a combo.</summary>
        private enum ProductsType
        {
            Product,
            Dish,
            Combo
        }

        /// <summary>The kiosk's order types (eat in, take away) as found on the till.</summary>
        internal class KioskOrderTypes
        {
            internal IOrderType insideOrderType { get; set; }
            internal IOrderType takeawayOrderType { get; set; }
        }

        /// <summary>The kiosk's tables (eat in, take away) as found on the till.</summary>
        internal class KioskTables
        {
            internal ITable insideTable { get; set; }
            internal ITable takeawayTable { get; set; }
        }
    }
}
