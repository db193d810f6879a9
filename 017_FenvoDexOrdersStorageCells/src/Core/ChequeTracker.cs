/*
 * Hooks the host's before-cheque notification. For non-empty orders whose origin name equals the
 * configured kiosk origin, it asks the cells service to write cell information into the order's
 * external data through the supplied operation service. Any failure is logged and turned into an
 * OperationCanceledException carrying a localized message with the order number and id.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;

namespace FenvoDex.OrdersStorageCells.Core;

internal class ChequeTracker : IChequeTracker
{
    private readonly CompositeDisposable _subscriptions;
    private readonly ILog _log;
    private readonly IConfigService _configService;
    private readonly ICellsService _cellsService;

    public ChequeTracker(ILog log,
        IConfigService configService,
        ICellsService cellsService)
    {
        _log = log;
        _configService = configService;
        _cellsService = cellsService;

        _subscriptions =
        [
            PluginContext.Notifications.BeforeDoCheque.Subscribe(BeforeDoCheque)
        ];
    }

    private void BeforeDoCheque(
        (IOrder order, IReadOnlyCollection<IPaymentItem> payments, IOperationService oper,
            IViewManager viewManager) tuple)
    {
        try
        {
            var order = tuple.order;

            var pluginSettings = _configService.Get();

            // Equals on strings is ordinal, so a name differing only in case counts as a different
            // origin and the order passes through untouched.
            if (string.IsNullOrEmpty(tuple.order.OriginName) ||
                !tuple.order.OriginName.Equals(pluginSettings.KioskOrdersOriginName))
            {
                return;
            }

            if (order.Items == null || order.Items.Count == 0)
            {
                return;
            }

            _cellsService.TryWriteCellInfoToExternalData(order, tuple.oper);
        }
        catch (Exception ex)
        {
            _log.Error(
                $"Failed writing data about cell for order #{tuple.order.Number} ({tuple.order.Id}).", ex);

            // The original exception is only logged; the host receives the cancellation with the
            // localized text instead.
            throw new OperationCanceledException(
                string.Format(Resources.FailedWritingDataCellWithOrderNumId, tuple.order.Number, tuple.order.Id));
        }
    }

    public void Dispose()
    {
        _subscriptions?.Dispose();
    }
}
