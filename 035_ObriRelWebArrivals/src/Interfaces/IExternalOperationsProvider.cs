using System;

namespace ObriRel.WebArrivals.Interfaces;

/// <summary>
/// The external operations the plugin offers to other plugins (the kiosk); disposing unregisters them.
/// </summary>
public interface IExternalOperationsProvider : IDisposable
{
}
