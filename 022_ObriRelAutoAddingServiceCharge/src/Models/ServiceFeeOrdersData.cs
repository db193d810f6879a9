/*
 * Holds service fee state as nested dictionaries: orders keyed by Guid, each with a last-update
 * time, result sum, item count and items keyed by Guid.
 */
using System;
using System.Collections.Generic;

namespace ObriRel.AutoAddingServiceCharge.Models
{
    public class ServiceFeeOrdersData
    {
        public Dictionary<Guid, OrderData> Orders { get; set; } = new Dictionary<Guid, OrderData>();
    }

    public class OrderItemData
    {
        public Guid ServiceFeeId { get; set; }
        public decimal ServiceFeeAmount { get; set; }
        public decimal ItemPriceTotal { get; set; }
        public Guid GuestId { get; set; }
    }

    public class OrderData
    {
        public DateTime LastUpdated { get; set; }
        public decimal ResultSum { get; set; }
        public decimal ItemsCount { get; set; }
        /// <summary>
        /// Starts empty, like Orders, so a new order can take items at once.
        /// </summary>
        public Dictionary<Guid, OrderItemData> Items { get; set; } = new Dictionary<Guid, OrderItemData>();
    }
}
