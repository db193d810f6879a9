/*
 * What is kept per sent receipt: its Id and Date for a return, customer fields, and the tax
 * product code per order item.
 */
using System.Collections.Generic;
using ObriRel.MongoliaFiscalService.Models;

namespace ObriRel.MongoliaFiscalService.Mappers
{
    public class ReceiptProductsCache
    {
        public string Id { get; set; }

        public string Date { get; set; }

        public string CustomerTin { get; set; }

        public string ConsumerNo { get; set; }

        public string Type { get; set; }
        /// <summary>
        /// Starts as an empty list, so filtering never meets null unless a caller sets it.
        /// </summary>
        public List<ProductCacheItem> ProductCacheItems { get; set; } = new List<ProductCacheItem>();
    }
}
