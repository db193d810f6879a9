// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
using FenvoDex.OrdersStorageCells.Data.DTO.Orders;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Services;

internal interface IExternalDataService
{
    IOrder AddOrUpdate(IOrder order, CellsInfo data, IOperationService os = null);
    bool Contains(IOrder order, IOperationService os = null);
    IOrder Remove(IOrder order, IOperationService os = null);
    bool TryGet(IOrder order, out CellsInfo data, IOperationService os = null);
}
