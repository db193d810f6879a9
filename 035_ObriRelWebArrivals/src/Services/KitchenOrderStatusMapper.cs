/*
 * Reduces the processing states of a kitchen order's items to one order-level status. It first
 * maps each item state, then tests the mapped list from the most finished outcome to the least,
 * and a null or empty list counts as New.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRel.WebArrivals.Core;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api.Data.Kitchen;

namespace ObriRel.WebArrivals.Services
{
    public class KitchenOrderStatusMapper : IKitchenOrderStatusMapper
    {
        public KitchenOrderStatus MapToKitchenOrderStatus(IEnumerable<IKitchenOrderCookingItem> items)
        {
            if (items == null || !items.Any()) return KitchenOrderStatus.New;

            var fromItemsList = items.Select(i => MapFromItemProcessingStatus(i.ProcessingStatus)).ToList();

            // The order of these tests matters. Processed with Served fails the first check and
            // gives CookingCompleted at the second. Idle with Processing2 gives CookingStarted.
            // Idle with Processed gives New, since nothing is cooking and not everything is
            // finished.
            if (fromItemsList.All(s => s == KitchenOrderStatus.Done)) return KitchenOrderStatus.Done;

            if (fromItemsList.All(s => s == KitchenOrderStatus.CookingCompleted || s == KitchenOrderStatus.Done))
                return KitchenOrderStatus.CookingCompleted;

            if (fromItemsList.Any(s => s == KitchenOrderStatus.CookingStarted))
                return KitchenOrderStatus.CookingStarted;

            return KitchenOrderStatus.New;
        }

        private KitchenOrderStatus MapFromItemProcessingStatus(
            KitchenOrderItemProcessingStatus itemStatus)
        {
            switch (itemStatus)
            {
                case KitchenOrderItemProcessingStatus.Idle:
                    return KitchenOrderStatus.New;

                case KitchenOrderItemProcessingStatus.Processing1:
                case KitchenOrderItemProcessingStatus.Processing2:
                case KitchenOrderItemProcessingStatus.Processing3:
                case KitchenOrderItemProcessingStatus.Processing4:
                    return KitchenOrderStatus.CookingStarted;

                case KitchenOrderItemProcessingStatus.Processed:
                    return KitchenOrderStatus.CookingCompleted;

                case KitchenOrderItemProcessingStatus.Served:
                    return KitchenOrderStatus.Done;

                default:
                    // An unlisted item state throws, so mapping fails for the whole order and the
                    // exception reaches the caller.
                    throw new ArgumentOutOfRangeException(nameof(itemStatus), itemStatus, "Unknown processing status");
            }
        }
    }
}
