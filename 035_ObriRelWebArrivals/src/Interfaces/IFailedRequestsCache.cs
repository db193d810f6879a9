/*
 * Holds KitchenOrderChangedRequest objects that are added, taken out one at a time with TryTake,
 * counted or cleared.
 */
using ObriRel.WebArrivals.Dtos;

namespace ObriRel.WebArrivals.Interfaces;

public interface IFailedRequestsCache
{
    void Add(KitchenOrderChangedRequest request);

    bool TryTake(out KitchenOrderChangedRequest request);

    void Clear();

    int Count { get; }
}
