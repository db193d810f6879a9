/*
 * Splits an order's live items into four tax groups for a fiscal receipt: zero-rate VAT, VAT-free,
 * no VAT and VAT-able. GetVatType collects the non-deleted product and compound items and their
 * modifiers once, then passes the same three lists to each private group builder. Each builder
 * keeps only the items that match its test on tax category and tax percent. A compound is judged
 * only by its primary component. The VAT-free category name is read once from settings when the
 * filter is built, and every builder uses it.
 */
using System.Collections.Generic;
using System.Linq;
using ObriRel.MongoliaFiscalService.Enums;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Models;
using ObriRel.MongoliaFiscalService.Properties;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class OrderItemsFilter : IOrderItemsFilter
    {
        /// <summary>
        /// Marks an item as VAT-free when its category name equals this value; the comparison is
        /// ordinal and case-sensitive.
        /// </summary>
        private readonly string _vatFreeName;
        public OrderItemsFilter()
        {
            _vatFreeName = Settings.Default.VatFreeName;
        }

        /// <summary>
        /// Takes items that have a category, whose category is not the VAT-free one and whose tax
        /// percent is 0. For example, an item at 0% in an ordinary category lands here, and the
        /// same item at 10% goes to GetVatAble.
        /// </summary>
        private OrderItemsGroup GetVatZero(IEnumerable<IOrderProductItem> products,
            IEnumerable<IOrderCompoundItem> compounds, IEnumerable<IOrderModifierItem> modifierItems)
        {
            return new OrderItemsGroup
            {
                Products = products.Where(i => i.TaxPercent == 0 && i.Product.TaxCategory != null && i.Product.TaxCategory.Name != _vatFreeName).ToList(),
                Compounds = compounds.Where(i => i.PrimaryComponent.TaxPercent == 0 && i.PrimaryComponent.Product.TaxCategory != null && i.PrimaryComponent.Product.TaxCategory.Name != _vatFreeName).ToList(),
                ModifierItems = modifierItems.Where(i => i.TaxPercent == 0 && i.Product.TaxCategory != null && i.Product.TaxCategory.Name != _vatFreeName).ToList(),
                TaxType = TaxType.VAT_ZERO
            };
        }

        /// <summary>
        /// The ?. operator turns a missing category into a null name. If the setting itself is
        /// null, items without a category match here as well as in GetNoVat.
        /// </summary>
        private OrderItemsGroup GetVatFree(IEnumerable<IOrderProductItem> products,
            IEnumerable<IOrderCompoundItem> compounds, IEnumerable<IOrderModifierItem> modifierItems)
        {
            return new OrderItemsGroup
            {
                Products = products.Where(i => i.Product.TaxCategory?.Name == _vatFreeName).ToList(),
                Compounds = compounds.Where(i => i.PrimaryComponent.Product.TaxCategory?.Name == _vatFreeName).ToList(),
                ModifierItems = modifierItems.Where(i => i.Product.TaxCategory?.Name == _vatFreeName).ToList(),
                TaxType = TaxType.VAT_FREE
            };
        }

        /// <summary>
        /// Takes items with no tax category at all, whatever their tax percent.
        /// </summary>
        private OrderItemsGroup GetNoVat(IEnumerable<IOrderProductItem> products,
            IEnumerable<IOrderCompoundItem> compounds, IEnumerable<IOrderModifierItem> modifierItems)
        {
            return new OrderItemsGroup
            {
                Products = products.Where(i => i.Product.TaxCategory == null).ToList(),
                Compounds = compounds.Where(i => i.PrimaryComponent.Product.TaxCategory == null).ToList(),
                ModifierItems = modifierItems.Where(i => i.Product.TaxCategory == null).ToList(),
                TaxType = TaxType.NO_VAT
            };
        }

        /// <summary>
        /// Takes the categorized, non-VAT-free items that GetVatZero leaves out: any non-zero
        /// percent, positive or negative, counts as VAT-able.
        /// </summary>
        private OrderItemsGroup GetVatAble(IEnumerable<IOrderProductItem> products,
            IEnumerable<IOrderCompoundItem> compounds, IEnumerable<IOrderModifierItem> modifierItems)
        {
            return new OrderItemsGroup
            {
                Products = products.Where(i => i.Product.TaxCategory != null && i.Product.TaxCategory.Name != _vatFreeName && i.TaxPercent != 0).ToList(),
                Compounds = compounds.Where(i => i.PrimaryComponent.Product.TaxCategory != null && i.PrimaryComponent.Product.TaxCategory.Name != _vatFreeName && i.PrimaryComponent.TaxPercent != 0).ToList(),
                ModifierItems = modifierItems.Where(i => i.Product.TaxCategory != null && i.Product.TaxCategory.Name != _vatFreeName && i.TaxPercent != 0).ToList(),
                TaxType = TaxType.VAT_ABLE
            };
        }

        /// <summary>
        /// Returns the groups in a fixed order: zero, free, none, able. A group whose lists are all
        /// empty is still returned.
        /// </summary>
        public List<OrderItemsGroup> GetVatType(IOrder order)
        {
            var products = order.Items.Where(i => !i.Deleted).OfType<IOrderProductItem>().ToList();
            var compounds = order.Items.Where(i => !i.Deleted).OfType<IOrderCompoundItem>().ToList();

            // Takes modifiers from the products' AssignedModifiers and the compounds'
            // CommonModifiers. Each modifier is grouped by its own tax data, not by its parent's.
            var modifierItems = products?.SelectMany(i => i.AssignedModifiers).ToList() ?? new List<IOrderModifierItem>();
            modifierItems.AddRange(compounds?.SelectMany(i => i.CommonModifiers) ?? new List<IOrderModifierItem>());

            return new List<OrderItemsGroup>
            {
                GetVatZero(products, compounds, modifierItems),
                GetVatFree(products, compounds, modifierItems),
                GetNoVat(products, compounds, modifierItems),
                GetVatAble(products, compounds, modifierItems)
            };
        }
    }
}
