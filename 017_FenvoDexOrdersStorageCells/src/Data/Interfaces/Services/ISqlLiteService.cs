// Written from its callers and implementers: the interfaces of the Data.Interfaces namespaces are in no file of the first commit.
using System;
using System.Collections.Generic;
using FenvoDex.OrdersStorageCells.Data.DTO.Orders;

namespace FenvoDex.OrdersStorageCells.Data.Interfaces.Services;

internal interface ISqlLiteService
{
    void AddOrUpdate(OrderDataEntity entity);
    bool Contains(Guid orderId);
    List<OrderDataEntity> GetAll();
    OrderDataEntity GetById(Guid orderId);
    void Remove(Guid orderId);
    void RemoveAll();
    bool TryGet(Guid orderId, out OrderDataEntity entity);
}
