// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
using System;
using FenvoDex.OrdersStorageCells.Data.DTO.Orders;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Services;

internal interface ICellsService
{
    (Cell, DateTime?) GetFreeCellInfo();
    void UpdateFreeCellsIndexes();
    bool TryWriteCellInfoToExternalData(IOrder order, IOperationService os = null);
    bool TryWriteCellInfoToDb(IOrder order, out OrderDataEntity orderDataEntity);
}
