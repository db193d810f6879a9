/*
 * Gives a status URL and an external order number for a front-end order; implementations are
 * disposable, so their owner must dispose them.
 */
using System;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.WebArrivals.Interfaces;

public interface IOrdersExternalNumberHandler : IDisposable
{
    string GenerateOrderStatusUrl(IOrder order);
    string TryGetExternalOrderNumber(IOrder order);
}
