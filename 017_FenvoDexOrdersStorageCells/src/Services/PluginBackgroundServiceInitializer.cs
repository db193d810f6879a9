/*
 * Starts plugin background work: Initialize asks the injected ExternalOperationsProvider to
 * register its external operations, and nothing else runs here.
 */
using FenvoDex.OrdersStorageCells.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;

using System.Reactive.Disposables;

namespace FenvoDex.OrdersStorageCells.Services;

internal class PluginBackgroundServiceInitializer : IPluginBackgroundServiceInitializer
{
    private readonly ExternalOperationsProvider _externalOperationsProvider;

    public PluginBackgroundServiceInitializer(
        IConfigService configService,
        ICafeSessionTracker cafeSessionTracker,
        IChequeTracker chequeTracker,
        ExternalOperationsProvider externalOperationsProvider)
    {
        _externalOperationsProvider = externalOperationsProvider;
    }

    /// <summary>
    /// Registration waits for this call rather than happening at construction, so the host controls
    /// when it starts.
    /// </summary>
    public void Initialize()
    {
        _externalOperationsProvider.RegisterExternalOperations();
    }
}
