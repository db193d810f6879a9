// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
using System;

namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Core;

/// <summary>Writes the order's cell onto the order before its cheque prints.</summary>
internal interface IChequeTracker : IDisposable
{
}
