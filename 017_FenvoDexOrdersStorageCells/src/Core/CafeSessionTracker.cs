/*
 * Keeps the local cell database in step with cafe sessions. On construction it subscribes to
 * session opening and closing, then checks the state once. An empty database needs nothing, an
 * open session triggers a rebuild of free cell indexes, and all sessions closed wipes the stored
 * data. Both session events clear the database, but only when every session is closed or every one
 * is open.
 */
using System;
using System.Reactive.Disposables;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace FenvoDex.OrdersStorageCells.Core;

internal class CafeSessionTracker : ICafeSessionTracker
{
    private readonly CompositeDisposable _subscriptions;
    private readonly ISqlLiteService _sqlLiteService;
    private readonly ICellsService _cellService;

    public CafeSessionTracker(ISqlLiteService sqlLiteService, ICellsService cellService)
    {
        _sqlLiteService = sqlLiteService;
        _cellService = cellService;

        _subscriptions =
        [
            PluginContext.Notifications.CafeSessionOpening.Subscribe(OnCafeSessionOpening),
            PluginContext.Notifications.CafeSessionClosing.Subscribe(OnCafeSessionClosing)
        ];

        // Runs after the subscriptions exist, so the startup state is handled even if no session
        // event follows.
        CheckCafeSessions();
    }

    private void CheckCafeSessions()
    {
        if (_sqlLiteService.GetAll().Count == 0)
        {
            return;
        }

        if (!PluginContext.Operations.IsAllCafeSessionsClosed())
        {
            _cellService.UpdateFreeCellsIndexes();
            return;
        }

        _sqlLiteService.RemoveAll();
    }

    private void OnCafeSessionClosing((IReceiptPrinter receiptPrinter, IViewManager viewManager) tuple)
    {
        ClearCells();
    }

    private void OnCafeSessionOpening((IReceiptPrinter receiptPrinter, IViewManager viewManager) tuple)
    {
        ClearCells();
    }

    private void ClearCells()
    {
        // In a mixed state, with some sessions open and some closed, the stored cells are kept.
        if (!PluginContext.Operations.IsAllCafeSessionsClosed() &&
            !PluginContext.Operations.IsAllCafeSessionsOpen())
        {
            return;
        }

        _sqlLiteService.RemoveAll();
    }

    public void Dispose()
    {
        _subscriptions?.Dispose();
    }
}
