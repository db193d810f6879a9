/*
 * Stores per-order plugin data as JSON in the order's external data. This data is a QR creation
 * response and a payment status response, kept under the single key AlfaSBPPluginKey that all
 * three methods share. Reading, saving and deleting each look up the order by id first. Each of
 * them logs and swallows any exception, so callers never see a failure, and reading signals one by
 * returning null.
 */
using System;
using System.Text.Json;
using ObriRel.AlfaSBP.Configuration;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace ObriRel.AlfaSBP.Services;

/// <summary>
/// Сервис для работы с внешними данными заказа
/// </summary>
public class OrderExternalDataService : IOrderExternalDataService
{
    private readonly ILog _logger;
    /// <summary>
    /// Credentials are taken once when the service is built, so PluginContext must already be
    /// available at construction; save and delete reuse them.
    /// </summary>
    private readonly ICredentials _credentials = PluginContext.Operations.GetDefaultCredentials();

    /// <summary>
    /// Объект сервиса
    /// </summary>
    /// <param name="loggger"></param>
    public OrderExternalDataService(ILog loggger)
    {
        _logger = loggger;
    }
    
    /// <inheritdoc />
    public OrderExternalData TryGetExternalData(Guid orderId)
    {
        try
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            var stringExternalData =  PluginContext.Operations.TryGetOrderExternalDataByKey(order, "AlfaSBPPluginKey");
            // A missing or empty value yields null, the same result as a failed lookup or
            // malformed JSON.
            return string.IsNullOrEmpty(stringExternalData) ? 
                null : 
                JsonSerializer.Deserialize<OrderExternalData>(stringExternalData);
        }
        catch (Exception e)
        {
            _logger.Error($"Failed to deserialize external data for order {orderId}: {e}");
            return null;
        }
    }

    /// <inheritdoc />
    public void TrySaveExternalData(OrderExternalData externalData, Guid orderId)
    {
        try
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            var serializeObject = JsonSerializer.Serialize(externalData);
            PluginContext.Operations.AddOrderExternalData("AlfaSBPPluginKey", 
                serializeObject, 
                false,  
                order,
                _credentials);
            
            if (PluginSettingsHelper.FullLog)
                _logger.Info("Successfully saved external data");
        }
        catch (Exception e)
        {
            // Failures here are logged at Info level, unlike read failures, and the method returns
            // normally.
            _logger.Info($"Failed to save external data for order {orderId}: {e}");
        }
    }

    /// <inheritdoc />
    public void TryDeleteExternalData(Guid orderId)
    {
        try
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            PluginContext.Operations.DeleteOrderExternalData("AlfaSBPPluginKey", order, _credentials);
            if(PluginSettingsHelper.FullLog)
                _logger.Info("External data successfully removed.");
        }
        catch (Exception e)
        {
            _logger.Info($"Failed to delete external data for order {orderId}: {e}");
        }
    }
}
