/*
 * A set of order ids that can be added, checked and emptied, with no single-item removal.
 */
using System;

namespace ObriRel.WebArrivals.Interfaces;

public interface IExternalNumberChangedOrdersCache
{
    void Add(Guid orderId);

    bool Contains(Guid orderId);
    
    void Clear();
}
