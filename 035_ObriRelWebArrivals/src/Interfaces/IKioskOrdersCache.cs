/*
 * A set of order ids with adding, lookup, single removal and full clearing.
 */
using System;

namespace ObriRel.WebArrivals.Interfaces;

public interface IKioskOrdersCache
{
    void Add(Guid orderId);

    bool Contains(Guid orderId);

    void Remove(Guid orderId);

    void Clear();
}
