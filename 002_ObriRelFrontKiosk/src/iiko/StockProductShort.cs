/*
 * Holds a product's id and whether it may be sold.
 */
using System;

namespace ObriRel.Front.Kiosk.iiko
{
    sealed class StockProductShort
    {
        public Guid Id { get; set; }

        public bool AllowedForSale { get; set; }
    }
}
