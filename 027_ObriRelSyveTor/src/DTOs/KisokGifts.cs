/*
 * Pairs an item id and a product id with a sent flag.
 */
using System;

namespace ObriRel.SyveTor.DTOs
{
    internal class KisokGifts
    {
        public Guid ItemId { get; set; }

        public Guid ProductId { get; set; }

        public bool IsSendedToKiosk { get; set; }
    }
}
