using System;

namespace ObriRel.WebArrivals.Interfaces;

/// <summary>
/// Reports kitchen statuses of orders to the service; disposing ends the subscriptions.
/// </summary>
public interface IKitchenOrdersHandler : IDisposable
{
}
