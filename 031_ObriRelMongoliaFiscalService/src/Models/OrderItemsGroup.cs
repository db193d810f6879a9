using System.Collections.Generic;
using ObriRel.MongoliaFiscalService.Enums;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.MongoliaFiscalService.Models
{
    /// <summary>
    /// Items of one order that share a tax type, since each group becomes one separate receipt.
    /// </summary>
    public class OrderItemsGroup
    {
        /// <summary>
        /// Empty groups are skipped when receipts are built, so no receipt with zero items is sent.
        /// Modifiers alone leave a group empty: a receipt lists products and compounds, whose sums
        /// include their modifiers.
        /// </summary>
        public bool Any() => Products.Count > 0 || Compounds.Count > 0;

        public List<IOrderProductItem> Products { get; set; } = new List<IOrderProductItem>();

        public List<IOrderCompoundItem> Compounds { get; set; } = new List<IOrderCompoundItem>();

        public List<IOrderModifierItem> ModifierItems { get; set; } = new List<IOrderModifierItem>();

        public TaxType TaxType { get; set; }
    }
}
