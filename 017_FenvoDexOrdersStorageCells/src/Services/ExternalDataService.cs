/*
 * Stores a CellsInfo object as JSON in an order's external data under a key read from
 * configuration, using the Resto Front API operation service. Each method checks settings, reads
 * the key, falls back to PluginContext.Operations when no service is passed, and runs up to five
 * attempts. On EntityModifiedException or EntityAlreadyInUseException it waits 1.5 seconds,
 * reloads the order by id and retries, throwing ExternalDataException after the last attempt. Any
 * other exception is wrapped at once. AddOrUpdate calls Contains and then Remove before writing,
 * so a stored value is replaced. AddOrUpdate and Remove return the order re-read from the service.
 */
using FenvoDex.OrdersStorageCells.Data.DTO.Orders;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Exceptions;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace FenvoDex.OrdersStorageCells.Services;

internal class ExternalDataService : IExternalDataService
{
    private readonly ILog _log;
    private readonly IConfigService _configService;
    /// <summary>
    /// With 5, attempts 1 to 4 each wait 1500 ms before retrying, so a call can block for about 6
    /// seconds before the fifth failure throws.
    /// </summary>
    private readonly int _maxAttempts = 5;
    /// <summary>
    /// Fetched once when the service is constructed and passed only to the add and delete calls;
    /// the reads run without credentials.
    /// </summary>
    private readonly ICredentials _credentials = PluginContext.Operations.GetDefaultCredentials();

    public ExternalDataService(ILog log, IConfigService configService)
    {
        _log = log;
        _configService = configService;
    }

    public IOrder AddOrUpdate(IOrder order, CellsInfo data, IOperationService os = null)
    {
        _configService.CheckSettings();

        var attempt = 1;
        var key = _configService.Get().ExternalDataKey;
        os ??= PluginContext.Operations;

        while (attempt <= _maxAttempts)
        {
            try
            {
                // Each nested call runs its own retry loop, and Remove hands back a reloaded order
                // that the write then uses. An ExternalDataException from these calls lands in the
                // general catch below and is wrapped again.
                order = Contains(order, os) ? Remove(order, os) : order;
                var value = JsonSerializer.Serialize(data);
                os.AddOrderExternalData(key, value, true, order, _credentials);
                _log.Info($"External data added to order #{order.Number} ({order.Id}):\"{value}\"");
                break;
            }
            catch (Exception ex) when (ex is EntityModifiedException or EntityAlreadyInUseException)
            {
                if (attempt == _maxAttempts)
                {
                    _log.Error("Failed add or update external data.", ex);
                    throw new ExternalDataException($"Failed rewrite external data after {_maxAttempts} retries.");
                }

                _log.Error($"Retry rewrite external data. Attempts: {attempt}.");
                Task.Delay(1500).Wait();
                attempt++;
                // Reloading gives the next attempt the current revision of the order; retrying
                // with the stale object would likely hit the same conflict.
                order = os.GetOrderById(order.Id);
            }
            catch (Exception ex)
            {
                // Errors other than the two conflict types are not retried; the original type and
                // message are kept only in the new message text.
                throw new ExternalDataException($"Failed rewrite external data for order #{order.Number} ({order.Id}). Reason: \"{ex.GetType()}. {ex.Message}\"");
            }
        }

        // The order is re-read after success so the caller holds the revision that includes the
        // new data.
        return os.GetOrderById(order.Id);
    }

    public bool Contains(IOrder order, IOperationService os = null)
    {
        _configService.CheckSettings();

        var attempt = 1;
        var key = _configService.Get().ExternalDataKey;
        var value = string.Empty;
        os ??= PluginContext.Operations;

        while (attempt <= _maxAttempts)
        {
            try
            {
                value = os.TryGetOrderExternalDataByKey(order, key);
                break;
            }
            catch (Exception ex) when (ex is EntityModifiedException or EntityAlreadyInUseException)
            {
                if (attempt == _maxAttempts)
                {
                    _log.Error("Failed receiving external data.", ex);
                    throw new ExternalDataException($"Failed receiving external data after {_maxAttempts} retries.");
                }

                _log.Error($"Retry receiving external data. Attempts: {attempt}.");
                Task.Delay(1500).Wait();
                attempt++;
                order = os.GetOrderById(order.Id);
            }
            catch (Exception ex)
            {
                throw new ExternalDataException($"Failed receiving external data from order #{order.Number} ({order.Id}). Reason: \"{ex.GetType()}. {ex.Message}\"");
            }
        }

        // Null and empty both count as "no data stored".
        return !string.IsNullOrEmpty(value);
    }

    public IOrder Remove(IOrder order, IOperationService os = null)
    {
        _configService.CheckSettings();

        var attempt = 1;
        var key = _configService.Get().ExternalDataKey;
        os ??= PluginContext.Operations;

        while (attempt <= _maxAttempts)
        {
            try
            {
                // Deletion is attempted without first checking that a value exists under the key.
                os.DeleteOrderExternalData(key, order, _credentials);
                _log.Info($"External data deleted from order #{order.Number} ({order.Id}).");
                break;
            }
            catch (Exception ex) when (ex is EntityModifiedException or EntityAlreadyInUseException)
            {
                if (attempt == _maxAttempts)
                {
                    _log.Error("Failed remove external data.", ex);
                    throw new ExternalDataException($"Failed remove external data after {_maxAttempts} retries.");
                }

                _log.Error($"Retry remove external data. Attempts: {attempt}.");
                Task.Delay(1500).Wait();
                attempt++;
                order = os.GetOrderById(order.Id);
            }
            catch (Exception ex)
            {
                throw new ExternalDataException($"Failed remove external data from order #{order.Number} ({order.Id}). Reason: \"{ex.GetType()}. {ex.Message}\"");
            }
        }

        // Returns the freshly loaded order so later changes are made against the revision without
        // the data.
        return os.GetOrderById(order.Id);
    }

    public bool TryGet(IOrder order, out CellsInfo data, IOperationService os = null)
    {
        _configService.CheckSettings();

        var attempt = 1;
        var key = _configService.Get().ExternalDataKey;
        // When nothing is stored under the key, data stays this empty CellsInfo instead of null.
        data = new CellsInfo { Cells = new List<Cell>() };
        os ??= PluginContext.Operations;

        while (attempt <= _maxAttempts)
        {
            try
            {
                var value = os.TryGetOrderExternalDataByKey(order, key);
                // Only a non-empty stored string is deserialized; otherwise the default above is
                // kept.
                data = !string.IsNullOrEmpty(value) ? JsonSerializer.Deserialize<CellsInfo>(value) : data;
                break;
            }
            catch (Exception ex) when (ex is EntityModifiedException or EntityAlreadyInUseException)
            {
                if (attempt == _maxAttempts)
                {
                    _log.Error("Failed receiving external data.", ex);
                    throw new ExternalDataException($"Failed receiving external data after {_maxAttempts} retries.");
                }

                _log.Error($"Retry receiving external data. Attempts: {attempt}.");
                Task.Delay(1500).Wait();
                attempt++;
                order = os.GetOrderById(order.Id);
            }
            catch (Exception ex)
            {
                throw new ExternalDataException($"Failed receiving external data from order #{order.Number} ({order.Id}). Reason: \"{ex.GetType()}. {ex.Message}\"");
            }
        }

        // True only when at least one cell was read. A stored record whose Cells list is empty
        // still sets data but returns false.
        return data.Cells.Count > 0;
    }
}
