/*
 * Writes an object as JSON into an order's external data under a given key, retrying while the
 * order is in use. WriteExternalData runs the retry loop, and the other method wraps it so that
 * any failure is logged through the plugin log and then rethrown.
 */
using System;
using System.Threading.Tasks;
using ObriRel.Loyalty.Briraria.Brilenor.Core;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    public sealed class ExternalDataHelper : IExternalDataHelper
    {
        private readonly IPluginLogger _logger;

        public ExternalDataHelper(IPluginLogger logger)
        {
            _logger = logger;
        }
        public async Task TryWriteExternalDataWithoutOperationServiceContext<TData>(IOrder order, TData writeObject, string key)
        {
            try
            {
                await WriteExternalData(order, writeObject, key);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType().Name} in TryWriteExternalDataWithoutOperationServiceContext", ex);

                // Rethrows after logging, so callers still see the exception despite the method
                // name.
                throw;
            }
        }

        public async Task WriteExternalData<TData>(IOrder order, TData writeObject, string key)
        {
            var isWriteSuccessful = false;

            while (!isWriteSuccessful)
            {
                try
                {
                    // Re-reads the order on every attempt, so each retry works on its current
                    // state instead of the instance passed in.
                    order = PluginContext.Operations.GetOrderById(order.Id);

                    PluginContext.Operations.AddOrderExternalData(key,
                        JsonConvert.SerializeObject(writeObject), false,
                        order,
                        PluginContext.Operations.GetDefaultCredentials());

                    _logger.Info($"External data: {JsonConvert.SerializeObject(writeObject)} with " +
                                 $"key: {key} was successfully written");

                    isWriteSuccessful = true;
                }
                catch (EntityAlreadyInUseException)
                {
                    // Only the order-in-use error is retried, once a second with no attempt limit;
                    // any other exception ends the loop and propagates.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }
        }
    }
}
