/*
 * Cached tax data for one order item, keyed by its Id. TaxType holds the enum name.
 */
using System;

namespace ObriRel.MongoliaFiscalService.Models
{
    public class ProductCacheItem
    {
        public Guid Id { get; set; }

        public string TaxType { get; set; }

        public string TaxProductCode { get; set; }
    }
}
