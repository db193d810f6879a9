// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
using System;

namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Core;

/// <summary>The staff menu in the plugins list.</summary>
internal interface IButtonOperations : IDisposable
{
}
