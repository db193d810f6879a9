using System;

namespace ObriRel.WebArrivals.Interfaces;

/// <summary>
/// Resends failed reports in the background; disposing stops it.
/// </summary>
public interface IFailedRequestsQueue : IDisposable
{
}
