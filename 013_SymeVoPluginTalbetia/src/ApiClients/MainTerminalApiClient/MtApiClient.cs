/*
 * Sends a GET to the configured MainTerminalUri at order/bindOrderToCounterparty, passing an order
 * id, a counterparty id and the apikey header, so that the receiving BindOrderToCounterparty
 * action stores the link. The URL and headers are logged with the key masked. Any failure is
 * reported to staff as an error message and is not rethrown.
 */
using System;
using System.Net;
using Resto.Front.Api;

namespace SymeVo.Plugin.Talbetia.ApiClients.MainTerminalApiClient
{
    public class MtApiClient
    {
        public void BindOrderToCounterparty(Guid orderId, string counterpartyId)
        {
            try
            {
                var httpReq = (HttpWebRequest) WebRequest.Create(new Uri(SymeVo.Plugin.Talbetia.Properties.Config.Default.MainTerminalUri + "/"
                    + $"order/bindOrderToCounterparty?orderId={orderId}" + $"&counterpartyId={counterpartyId}"));
                httpReq.Method = "GET";
                // Timeout is in milliseconds, so 30000 is 30 seconds.
                httpReq.Timeout = 30000;

                //set headers
                httpReq.Headers.Add("apikey", Properties.Config.Default.apikey);

                PluginContext.Log.Info("Sent " + httpReq.Method + " request to url: " +
                                       $"\n{httpReq.RequestUri}");


                PluginContext.Log.Info("Headers:");
                foreach (string headerKey in httpReq.Headers.AllKeys)
                {
                    PluginContext.Log.Info(headerKey + ": " + (headerKey == "apikey" ? "***" : httpReq.Headers[headerKey]));
                }

                // GetResponse throws WebException for non-success statuses, such as a 401 for a
                // rejected key, so those reach the first catch.
                using (var httpWebResponse = (HttpWebResponse)httpReq.GetResponse())
                {
                    PluginContext.Log.Info($"Response code: {httpWebResponse.StatusCode}");
                }
            }
            catch (WebException e)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось передать заказ на главную кассу, обратитесь в техническую поддержку", TalbetiaPlugin.PluginName);
                PluginContext.Log.Error($"{e}");
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось передать заказ на главную кассу, обратитесь в техническую поддержку", TalbetiaPlugin.PluginName);
                PluginContext.Log.Error($"{e}");
                // Only non-web errors also shut the plugin down.
                Resto.Front.Api.PluginContext.Shutdown();
            }
        }
    }
}
