// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
using System;

namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Core;

/// <summary>Frees the stored cells when the cafe sessions change.</summary>
internal interface ICafeSessionTracker : IDisposable
{
}
