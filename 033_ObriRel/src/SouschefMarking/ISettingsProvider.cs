/*
 * Exposes the configured kitchen item processing status and the list of order origin names to
 * process.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Kitchen;

namespace ObriRel.SouschefMarking
{
    public interface ISettingsProvider
    {
        KitchenOrderItemProcessingStatus KitchenOrderItemProcessingStatus { get; }

        List<string> ProcessedOrderOriginNames { get; }
    }
}
