/*
 * Serves the plugin's common external operation that returns extra text to print for an order: the
 * storage cell and cabinet number assigned to it. RegisterExternalOperations points the external
 * operations library at the DI container and opens a client under the service name that
 * ButtonOperations looks up. ServiceFactory registers this class as the
 * ICommonOperationsProcessor, so the library reaches this same singleton. Every failure leaves as
 * an ExternalOperationException with code 2041, and Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.Component.KioskExternalOperations;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using FenvoDex.OrdersStorageCells.Data.DTO.Config;
using FenvoDex.OrdersStorageCells.Data.DTO.Orders;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Exceptions;
using FenvoDex.OrdersStorageCells.Properties;
using Resto.Front.Api;

namespace FenvoDex.OrdersStorageCells.Core;

internal class ExternalOperationsProvider : ICommonOperationsProcessor, IDisposable
{
    /// <summary>
    /// The single code used for every failure this provider reports, whether from validation or
    /// from an unexpected exception.
    /// </summary>
    private const short ExternalOperationExecutionErrorCode = 2041;

    private readonly ILog _log;
    private readonly ICellsService _cellsService;
    private readonly IConfigService _configService;

    private ExternalOperationsClient _externalOperationsClient;

    public ExternalOperationsProvider(ILog log, ICellsService cellsService, IConfigService configService)
    {
        _log = log;
        _cellsService = cellsService;
        _configService = configService;
    }

    public void RegisterExternalOperations()
    {
        // Must run after ServiceFactory.Initialize has built the container; otherwise instance
        // creation through GetService throws InvalidOperationException.
        ExternalOperationInstanceFactory.CreateInstance = ServiceFactory.GetService;

        _externalOperationsClient =
            new ExternalOperationsClient("OrdersStorageCellsPlugin", ExternalServicePluginType.Common);
    }

    public List<AdditionalPrintInfoResponse> AdditionalPrintInformationOperation(Guid orderId)
    {
        try
        {
            var result = new List<AdditionalPrintInfoResponse>();

            // Checks run in this order: empty id, unknown order, no items, wrong origin, then the
            // cell write. Each failure wraps a plain exception that describes the cause.
            if (orderId.Equals(Guid.Empty))
            {
                var ae = new ArgumentException($"Field \"{nameof(orderId)}\" can't be equal \"{Guid.Empty}\".",
                    nameof(orderId));

                throw new ExternalOperationException(ExternalOperationExecutionErrorCode, ae);
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId);

            var pluginSettings = _configService.Get();

            if (order is null)
            {
                var ne = new NullReferenceException($"Order with id \"{orderId}\" not found.");

                throw new ExternalOperationException(ExternalOperationExecutionErrorCode, ne);
            }

            if (order.Items == null || order.Items.Count == 0)
            {
                var ne = new NullReferenceException("Order items not found.");

                throw new ExternalOperationException(ExternalOperationExecutionErrorCode, ne);
            }

            // Plain string inequality, so a null origin fails unless the configured name is also
            // null.
            if (order.OriginName != pluginSettings.KioskOrdersOriginName)
            {
                var ae = new ArgumentException($"Incorecct order origin name for order #{order.Number} ({orderId}).");

                throw new ExternalOperationException(ExternalOperationExecutionErrorCode, ae);
            }

            // TryWriteCellInfoToDb yields the entity holding the order's cells. Only its first
            // cell is reported, so a successful call returns exactly one entry.
            if (!_cellsService.TryWriteCellInfoToDb(order, out OrderDataEntity orderDataEntity))
            {
                var oe =
                    new OrderDataEntityNotFoundException(
                        $"Order data entity not found for order #{order.Number} ({orderId}).");

                throw new ExternalOperationException(ExternalOperationExecutionErrorCode, oe);
            }

            var cell = orderDataEntity.CellsInfo.Cells.First();

            var apir = new AdditionalPrintInfoResponse(
                string.Format(Resources.CellInfoWithCellAndCabinetNumbers, cell.Number,
                    cell.CabinetNumber),
                AdditionalPrintDataType.Text);

            result.Add(apir);

            return result;
        }
        catch (ExternalOperationException ex)
        {
            _log.Error($"Error sendind additional print info for order with id \"{orderId}\".", ex);
            throw;
        }
        catch (ExternalDataException ex)
        {
            _log.Error($"External data error when trying sending additional print info for order with id \"{orderId}\".",
                ex);

            throw new ExternalOperationException(ExternalOperationExecutionErrorCode, ex);
        }
        catch (Exception ex)
        {
            _log.Error($"Unknown error when trying sending additional print info for order with id \"{orderId}\".", ex);

            throw new ExternalOperationException(ExternalOperationExecutionErrorCode, ex);
        }
    }

    public void Dispose()
    {
        _externalOperationsClient?.Dispose();
    }
}
