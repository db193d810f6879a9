using System;

namespace ObriRel.WebArrivals.Interfaces;

/// <summary>
/// The plugins-menu buttons; disposing removes them.
/// </summary>
public interface IPluginButtons : IDisposable
{
}
