/*
 * Turns one order line, either a plain product or a compound, into a fiscal receipt item. The item
 * carries name, codes, unit, quantity, whole-unit amounts and VAT rounded to cents. GetProductInfo
 * supplies the product data. GetTaxAmount supplies the VAT and reads from settings whether prices
 * include VAT.
 */
using ObriRel.MongoliaFiscalService.Properties;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;

namespace ObriRel.MongoliaFiscalService.DTOs
{
    public class Item
    {
        public Item()
        {

        }

        /// <summary>
        /// Any other kind of order item sets only BarCodeType and TaxProductCode. taxProductCode is
        /// null when no cached code was found.
        /// </summary>
        public Item(IOrderRootItem orderRootItem, string taxProductCode)
        {
            if (orderRootItem is IOrderProductItem productItem)
            {
                GetProductInfo(productItem.Product);

                // A fractional amount such as 1.5 kg is sent as it is.
                Qty = productItem.Amount;

                TotalCityTax = 0;

                // VAT is computed from ResultSum, as is TotalAmount.
                TotalVAT = GetTaxAmount(productItem.ResultSum, productItem.TaxPercent.GetValueOrDefault());

                // The int cast drops the fraction, so 12.7 becomes 12.
                TotalAmount = (int)productItem.ResultSum;
            }
            else if (orderRootItem is IOrderCompoundItem compoundItem)
            {

                // A compound takes its name, unit price and VAT rate from its primary component;
                // its VAT and sum are those of the whole item, both halves and modifiers included.
                GetProductInfo(compoundItem.PrimaryComponent.Product);

                TotalVAT = GetTaxAmount(compoundItem.ResultSum, compoundItem.PrimaryComponent.TaxPercent.GetValueOrDefault());

                Qty = compoundItem.Amount;

                TotalAmount = (int)compoundItem.ResultSum;
            }

            BarCodeType = "UNDEFINED";

            TaxProductCode = taxProductCode;
        }

        /// <summary>
        /// With VAT included, a cost of 110 at 10% gives 110*10/110 = 10. Otherwise it gives
        /// 10*110/100 = 11. The result is rounded to two places with midpoints going away from
        /// zero, so 0.125 becomes 0.13.
        /// </summary>
        private decimal GetTaxAmount(decimal cost, decimal taxPercent)
        {
            var taxAmount = Settings.Default.IsVatIncludedInPrice
                ? cost * taxPercent / (100 + taxPercent)
                : taxPercent * cost / 100;

            return Math.Round(taxAmount, 2, MidpointRounding.AwayFromZero);
        }

        public string Name { get; set; }
        public string BarCode { get; set; }
        public string BarCodeType { get; set; }
        public string ClassificationCode { get; set; }
        public string TaxProductCode { get; set; }
        public string MeasureUnit { get; set; }
        public decimal Qty { get; set; }
        public int UnitPrice { get; set; }
        public decimal TotalVAT { get; set; }
        public int TotalCityTax { get; set; }
        public int TotalAmount { get; set; }

        /// <summary>
        /// The barcode takes the product number and the classification code takes its foreign name.
        /// The price is cut to whole units, as the totals are.
        /// </summary>
        private void GetProductInfo(IProduct product)
        {
            Name = product.Name;
            BarCode = product.Number;
            ClassificationCode = product.ForeignName;
            MeasureUnit = product.MeasuringUnitName;
            UnitPrice = (int)product.Price;
        }
    }
}
