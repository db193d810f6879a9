// Stand-in host (see README, stubs): a product's tax category (HostData's product "TaxCategoryId", one
// of "TaxCategories"), and the tax percent of the order items made of the product (its category's VAT
// percent; none without a category).
using System;
using System.Linq;

namespace Resto.Front.Api.Host
{
    public partial class Product
    {
        public Guid? TaxCategoryId { get; set; }
        [Newtonsoft.Json.JsonIgnore] public TaxCategory TaxCategoryInfo { get; set; }
        internal decimal? TaxPercent => TaxCategoryInfo?.VatPercent;
    }

    public partial class HostData
    {
        /// <summary>Called by LinkHostData.</summary>
        internal void LinkTaxCategories()
        {
            foreach (var product in Products)
                product.TaxCategoryInfo = TaxCategories.FirstOrDefault(c => c.Id == product.TaxCategoryId);
        }
    }
}
