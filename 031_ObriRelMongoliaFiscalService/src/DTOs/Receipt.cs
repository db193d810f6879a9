/*
 * Builds one receipt for a single tax type from that group's product and compound lines. Each line
 * gets the tax product code cached for its item Id. Totals are then filled from the lines and the
 * merchant TIN from settings. Serialized with the shared options, it leaves out Id when null.
 */
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using ObriRel.MongoliaFiscalService.Enums;
using ObriRel.MongoliaFiscalService.Mappers;
using ObriRel.MongoliaFiscalService.Models;
using ObriRel.MongoliaFiscalService.Properties;

namespace ObriRel.MongoliaFiscalService.DTOs
{
    public class Receipt
    {
        public Receipt() { }

        public Receipt(TaxType taxType, List<ProductCacheItem> productCacheItems, List<IOrderProductItem> orderProductItems, List<IOrderCompoundItem> orderCompoundItems)
        {
            // Keyed by cached item Id, so duplicate Ids make ToDictionary throw.
            var lookup = productCacheItems.ToDictionary(x => x.Id);

            Items = new List<Item>();

            foreach (var product in orderProductItems)
            {
                // On a miss, cachedProduct stays null and the item gets a null code.
                lookup.TryGetValue(product.Id, out var cachedProduct);

                Items.Add(new Item(product, cachedProduct?.TaxProductCode));
            }

            foreach (var compound in orderCompoundItems)
            {
                lookup.TryGetValue(compound.Id, out var cachedCompound);

                Items.Add(new Item(compound, cachedCompound?.TaxProductCode));
            }

            TaxType = taxType.ToString();
            MerchantTin = Settings.Default.MerchantTin;
            // Totals add up the lines' rounded VAT and whole-unit amounts, so they can differ from
            // the order's sum by the dropped fractions.
            TotalVAT = Items.Sum(i => i.TotalVAT);
            TotalAmount = Items.Sum(i => i.TotalAmount);
        }

        public int TotalAmount { get; set; }
        public string TaxType { get; set; }
        public string MerchantTin { get; set; }
        public object CustomerTin { get; set; }
        public decimal TotalVAT { get; set; }
        public int TotalCityTax { get; set; }
        public object InvoiceId { get; set; }
        public string BankAccountNo { get; set; }
        public string BankAccountId { get; set; }
        public string IBan { get; set; }
        public List<Item> Items { get; set; }

        /// <summary>
        /// A null Id is not written, so a new receipt is sent without one.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Id { get; set; }
    }
}
